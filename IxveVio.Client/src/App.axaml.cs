/*
 * Builds the shared services and the main view model once the framework is up, then places them in
 * a window on desktop or in a single view otherwise. The hotkey service comes from the static
 * property the start sets before the app runs; on desktop it watches the main window and is
 * disposed on exit.
 */
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using IxveVio.Client.Services;
using IxveVio.Client.ViewModels;
using IxveVio.Client.Views;

namespace IxveVio.Client;

public partial class App : Application
{
    /// <summary>
    /// The start's own hotkey service (the desktop one, or the iOS start's), registered before the
    /// app runs.
    /// </summary>
    public static HotKeyService HotKeyService { get; set; } = new();

    public AppServices? Services { get; private set; }

    public override void Initialize() => AvaloniaXamlLoader.Load(this);

    public override void OnFrameworkInitializationCompleted()
    {
        // Services exist only from here on, so the UI-thread crash handler reads the settings
        // folder from them.
        Services = new AppServices(new SettingsService(), HotKeyService);
        Dispatcher.UIThread.UnhandledException += (_, e) => CrashLogs.Write(Services.Settings.Folder, e.Exception);
        var main = new MainViewModel(Services);
        switch (ApplicationLifetime)
        {
            case IClassicDesktopStyleApplicationLifetime desktop:
                desktop.MainWindow = new MainWindow { DataContext = main };
                HotKeyService.Target = desktop.MainWindow;
                desktop.Exit += (_, _) => HotKeyService.Dispose();
                break;
            case ISingleViewApplicationLifetime single:
                single.MainView = new MainView { DataContext = main };
                break;
        }

        // Runs after Target is set, so the desktop handlers attach to the main window; with no
        // Target, the base Initialize attaches nothing.
        HotKeyService.Initialize();
        base.OnFrameworkInitializationCompleted();
    }
}
