namespace IxveVio.Client.Services;

/// <summary>
/// The services the view models share; the hotkeys follow the keybinds of the settings.
/// </summary>
public sealed class AppServices
{
    public AppServices(SettingsService settings, HotKeyService hotKeys)
    {
        Settings = settings;
        HotKeys = hotKeys;
        hotKeys.Bindings = () => settings.Settings.HotKeys;
        ServerHost = new ServerHost(settings.Folder);
        Telemetry = new TelemetryService(settings);
    }

    public SettingsService Settings { get; }
    public HotKeyService HotKeys { get; }
    public NavigationService Navigation { get; internal set; } = null!;
    public ThemeService Themes { get; } = new();
    public ServerHost ServerHost { get; }
    public TelemetryService Telemetry { get; }
}
