using Avalonia.Headless;
using Avalonia.Logging;
using Avalonia.Threading;
using IxveVio.Client;
using IxveVio.Client.Services;
using IxveVio.Client.ViewModels;
using IxveVio.Client.Views;

namespace IxveVio.Tests;

/// <summary>
/// The desktop client's App on Avalonia's headless platform, with its settings in a folder of its
/// own, and the binding and resource errors it logs.
/// </summary>
public static class ClientApp
{
    public static readonly string ConfigFolder = Directory.CreateTempSubdirectory("ixvevio-client").FullName;
    public static readonly List<(string Message, object? Source)> Errors = [];
    private static readonly HeadlessUnitTestSession Session = Start();

    private static HeadlessUnitTestSession Start()
    {
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", ConfigFolder);
        var session = HeadlessUnitTestSession.StartNew(typeof(App));
        session.Dispatch(() => Logger.Sink = new ErrorSink(), CancellationToken.None).Wait();
        return session;
    }

    public static void Run(Action action) => Session.Dispatch(action, CancellationToken.None).GetAwaiter().GetResult();

    public static void Run(Func<Task> action) => Session.Dispatch(async () =>
    {
        await action();
        return true;
    }, CancellationToken.None).GetAwaiter().GetResult();

    /// <summary>
    /// (Tests of the one App, and of the static server Program, share the collection "Program".)
    /// A fresh start: no settings file, new services and main view model (on the UI thread).
    /// </summary>
    public static (AppServices Services, MainViewModel Main) StartFresh()
    {
        if (Directory.Exists(SettingsService.DefaultFolder)) Directory.Delete(SettingsService.DefaultFolder, true);
        return Restart();
    }

    /// <summary>
    /// The next start on the same settings file (on the UI thread).
    /// </summary>
    public static (AppServices Services, MainViewModel Main) Restart()
    {
        var services = new AppServices(new SettingsService(), new HotKeyService());
        return (services, new MainViewModel(services));
    }

    /// <summary>
    /// Shows the main view in a window and lets it lay out and bind.
    /// </summary>
    public static MainWindow Show(MainViewModel main)
    {
        var window = new MainWindow { DataContext = main };
        window.Show();
        Dispatcher.UIThread.RunJobs();
        return window;
    }

    private sealed class ErrorSink : ILogSink
    {
        public bool IsEnabled(LogEventLevel level, string area)
            => level >= LogEventLevel.Warning && area is LogArea.Binding or LogArea.Property or LogArea.Control;

        public void Log(LogEventLevel level, string area, object? source, string messageTemplate)
            => Log(level, area, source, messageTemplate, []);

        public void Log(LogEventLevel level, string area, object? source, string messageTemplate, params object?[] values)
        {
            lock (Errors) Errors.Add(($"{area}: {messageTemplate} {string.Join(", ", values)} ({source})", source));
        }
    }
}
