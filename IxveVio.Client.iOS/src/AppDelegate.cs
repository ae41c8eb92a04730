/*
 * Starts the Avalonia App on iOS; its constructor sets App's hot-key service and sends each
 * unhandled app-domain exception to a crash log in the default settings folder.
 */
using Avalonia;
using Avalonia.iOS;
using Foundation;
using IxveVio.Client.Services;

namespace IxveVio.Client.iOS;

[Register("AppDelegate")]
public class AppDelegate : AvaloniaAppDelegate<App>
{
    public AppDelegate()
    {
        AppDomain.CurrentDomain.UnhandledException += CurrentDomainOnUnhandledException;
        App.HotKeyService = new NativeHotKeyService();
    }

    private static void CurrentDomainOnUnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
        CrashLogs.Write(SettingsService.DefaultFolder, (Exception)e.ExceptionObject);
    }
}
