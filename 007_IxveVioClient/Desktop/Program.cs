using Avalonia;
using IxveVio.Client.Services;

namespace IxveVio.Client.Desktop;

/// <summary>
/// The desktop start: the Avalonia app with the classic desktop lifetime and the desktop hotkeys.
/// </summary>
internal static class Program
{
    [STAThread]
    public static int Main(string[] args)
    {
        AppDomain.CurrentDomain.UnhandledException += (_, e) =>
            CrashLogs.Write(SettingsService.DefaultFolder, (Exception)e.ExceptionObject);
        App.HotKeyService = new HotKeyService();
        return BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);
    }

    public static AppBuilder BuildAvaloniaApp()
        => AppBuilder.Configure<App>()
            .UsePlatformDetect()
            .WithInterFont();
}
