/*
 * Lists the app's themes and background images and applies a chosen theme to the running Avalonia
 * application. Apply builds fresh resource dictionaries and styles from the theme's factories and
 * swaps them for the ones it added last time, which it keeps in its own fields, so repeated calls
 * replace themes rather than stack them. The first entry of each list is the fallback for an
 * unknown id.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using Avalonia.Styling;

namespace IxveVio.Client.Services;

/// <summary>
/// Factories rather than instances, so each Apply gets new objects that are not yet attached to the
/// app.
/// </summary>
public sealed record ThemeDefinition(
    Guid Id,
    string Title,
    ThemeVariant Variant,
    Func<ResourceDictionary> Colors,
    Func<ResourceDictionary> Resources,
    Func<Styles> Styles);

/// <summary>
/// Asset is an avares URI, or null for no background.
/// </summary>
public sealed record BackgroundImageDefinition(Guid Id, string Title, string? Asset);

/// <summary>
/// The five themes of Themes/ and the background images; applies a theme to the running app.
/// </summary>
public sealed class ThemeService
{
    public static readonly IReadOnlyList<ThemeDefinition> Themes =
    [
        new(ClientBranding.ZenralinThemeGuid, "Themes.Zenralin", ThemeVariant.Dark,
            () => new Themes.Zenralin.Colors(), () => new Themes.Zenralin.Resources(), () => new Themes.Zenralin.Styles()),
        new(ClientBranding.DarkThemeGuid, "Themes.Dark", ThemeVariant.Dark,
            () => new Themes.Dark.Colors(), () => new Themes.Dark.Resources(), () => new Themes.Dark.Styles()),
        new(ClientBranding.DarkGreenThemeGuid, "Themes.DarkGreen", ThemeVariant.Dark,
            () => new Themes.DarkGreen.Colors(), () => new Themes.DarkGreen.Resources(), () => new Themes.DarkGreen.Styles()),
        new(ClientBranding.DarkPurpleThemeGuid, "Themes.DarkPurple", ThemeVariant.Dark,
            () => new Themes.DarkPurple.Colors(), () => new Themes.DarkPurple.Resources(), () => new Themes.DarkPurple.Styles()),
        new(ClientBranding.LightThemeGuid, "Themes.Light", ThemeVariant.Light,
            () => new Themes.Light.Colors(), () => new Themes.Light.Resources(), () => new Themes.Light.Styles())
    ];

    public static readonly IReadOnlyList<BackgroundImageDefinition> BackgroundImages =
    [
        new(ClientBranding.ZenralinBackgroundGuid, "Backgrounds.Zenralin", "avares://IxveVio.Client/Assets/Backgrounds/zenralin.png"),
        new(ClientBranding.NoBackgroundGuid, "Backgrounds.None", null)
    ];

    /// <summary>
    /// What the last Apply added, kept so the next call removes exactly those.
    /// </summary>
    private readonly List<IResourceProvider> _resources = [];
    private Styles? _styles;

    /// <summary>
    /// The first theme until Apply runs.
    /// </summary>
    public ThemeDefinition Current { get; private set; } = Themes[0];

    /// <summary>
    /// Replaces the app's theme resources and styles; an unknown id takes the first theme.
    /// </summary>
    public void Apply(Guid themeId)
    {
        // Needs a running Application; calling Apply before one exists throws.
        var app = Application.Current!;
        Current = Themes.FirstOrDefault(t => t.Id == themeId) ?? Themes[0];
        // Removes the previous theme's dictionaries first, so none of its keys linger.
        foreach (var resource in _resources) app.Resources.MergedDictionaries.Remove(resource);
        _resources.Clear();
        _resources.Add(Current.Colors());
        _resources.Add(Current.Resources());
        foreach (var resource in _resources) app.Resources.MergedDictionaries.Add(resource);
        if (_styles is not null) app.Styles.Remove(_styles);
        _styles = Current.Styles();
        app.Styles.Add(_styles);
        // The theme variant follows the theme, so built-in controls use matching light or dark
        // styling.
        app.RequestedThemeVariant = Current.Variant;
    }

    public static Bitmap? LoadBackground(Guid id)
    {
        // An unknown id takes the first image; the None entry yields null, meaning no background.
        var asset = (BackgroundImages.FirstOrDefault(b => b.Id == id) ?? BackgroundImages[0]).Asset;
        // Opens the asset and decodes a new Bitmap on every call.
        return asset is null ? null : new Bitmap(AssetLoader.Open(new Uri(asset)));
    }
}
