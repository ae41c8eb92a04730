// Stand-in for CommunityToolkit.Maui's NumericValidationBehavior (not served here): marks an
// Entry whose text is no number within MinimumValue..MaximumValue (with at most
// MaximumDecimalPlaces decimals) by giving it InvalidStyle.
using System.Globalization;
using Microsoft.Maui.Controls;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Behaviors", AssemblyName = "CommunityToolkit.Maui")]

namespace CommunityToolkit.Maui.Behaviors;

[Flags]
public enum ValidationFlags
{
    None = 0,
    ValidateOnValueChanged = 1
}

public class NumericValidationBehavior : Behavior<Entry>
{
    private Style? _validStyle;

    public ValidationFlags Flags { get; set; }
    public Style? InvalidStyle { get; set; }
    public double MinimumValue { get; set; } = double.NegativeInfinity;
    public double MaximumValue { get; set; } = double.PositiveInfinity;
    public int MaximumDecimalPlaces { get; set; } = int.MaxValue;

    /// <summary>
    /// Whether the entry's text passes.
    /// </summary>
    public bool IsValid { get; private set; } = true;

    public bool Validate(string? text)
    {
        if (!double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out var value)) return false;
        var separator = text!.IndexOf(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator, StringComparison.Ordinal);
        var decimals = separator < 0 ? 0 : text.Length - separator - 1;
        return value >= MinimumValue && value <= MaximumValue && decimals <= MaximumDecimalPlaces;
    }

    protected override void OnAttachedTo(Entry entry)
    {
        base.OnAttachedTo(entry);
        // The toolkit styles valid text with a ValidStyle property; this stub has none and
        // restores the entry's style from attach.
        _validStyle = entry.Style;
        entry.TextChanged += OnTextChanged;
    }

    protected override void OnDetachingFrom(Entry entry)
    {
        entry.TextChanged -= OnTextChanged;
        base.OnDetachingFrom(entry);
    }

    private void OnTextChanged(object? sender, TextChangedEventArgs e)
    {
        if (!Flags.HasFlag(ValidationFlags.ValidateOnValueChanged) || sender is not Entry entry) return;
        IsValid = Validate(e.NewTextValue);
        entry.Style = IsValid ? _validStyle : InvalidStyle;
    }
}
