using System.Globalization;
using System.Reflection;
using System.Text.Json;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Markup.Xaml;

namespace IxveVio.Client.Locales;

/// <summary>
/// The texts of the en-US locale file, by key.
/// </summary>
public static class Localizer
{
    private static readonly Dictionary<string, string> Texts = Load();

    public static bool TryGet(string key, out string text) => Texts.TryGetValue(key, out text!);

    /// <summary>
    /// The text of a key; anything that is no key (a device or server name) passes through.
    /// </summary>
    public static string Get(string key) => TryGet(key, out var text) ? text : key;

    private static Dictionary<string, string> Load()
    {
        using var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Locales.en-US.json")!;
        return JsonSerializer.Deserialize<Dictionary<string, string>>(stream)!;
    }
}

/// <summary>
/// {locales:Localize Key} gives the key's text; {locales:Localize {Binding Path}} gives the text
/// of the bound key (or the bound value itself when it is no key).
/// </summary>
public sealed class Localize(object key) : MarkupExtension
{
    public object Key { get; } = key;

    public override object ProvideValue(IServiceProvider serviceProvider)
    {
        switch (Key)
        {
            case CompiledBinding compiled:
                compiled.Converter = LocalizeOrPassthroughConverter.Instance;
                return compiled;
            case ReflectionBinding reflection:
                reflection.Converter = LocalizeOrPassthroughConverter.Instance;
                return reflection;
            default:
                return Localizer.Get(Key.ToString() ?? string.Empty);
        }
    }
}

public sealed class LocalizeOrPassthroughConverter : IValueConverter
{
    public static readonly LocalizeOrPassthroughConverter Instance = new();

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        => value is string key ? Localizer.Get(key) : value?.ToString();

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => BindingOperations.DoNothing;
}
