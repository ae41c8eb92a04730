namespace IxveVio.Client.Services;

/// <summary>
/// The services the view models share.
/// </summary>
public sealed class AppServices(SettingsService settings, HotKeyService hotKeys)
{
    public SettingsService Settings { get; } = settings;
    public HotKeyService HotKeys { get; } = hotKeys;
    public NavigationService Navigation { get; internal set; } = null!;
    public ThemeService Themes { get; } = new();
    public ServerHost ServerHost { get; } = new(settings.Folder);
    public TelemetryService Telemetry { get; } = new(settings);
}
