using CommunityToolkit.Mvvm.Messaging;
using IxveVio.Maui.Models;
using IxveVio.Maui.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Dispatching;

namespace IxveVio.Maui.Example;

/// <summary>
/// Does the platform's part for the MAUI app where there is no platform: the dispatcher, the
/// current application, its window with the Shell, and the voice service on StartServiceMSG and
/// StopServiceMSG (as the WinUI App does).
/// </summary>
public sealed class ExampleHost : IPlatformApplication
{
    private ServiceManager? _serviceManager;

    public ExampleHost(DeviceIdiom idiom)
    {
        DispatcherProvider.SetCurrent(new InlineDispatcherProvider());
        DependencyService.Register<IFontNamedSizeService, FontNamedSizes>();
        var mauiApp = MauiProgram.CreateMauiApp();
        Services = mauiApp.Services;
        IPlatformApplication.Current = this;
        App.Idiom = idiom;
        Application = Services.GetRequiredService<IApplication>();
        Window = (Window)Application.CreateWindow(null);
        WeakReferenceMessenger.Default.Reset();
        WeakReferenceMessenger.Default.Register<StartServiceMSG>(this, (_, _) =>
        {
            _serviceManager = new ServiceManager();
            _serviceManager.StartService();
        });
        WeakReferenceMessenger.Default.Register<StopServiceMSG>(this, (_, _) =>
        {
            _serviceManager?.StopService();
            _serviceManager = null;
        });
    }

    public IServiceProvider Services { get; }
    public IApplication Application { get; }
    public Window Window { get; }
    public Shell Shell => (Shell)Window.Page!;

    /// <summary>
    /// Opens a route (or a tab) and returns the page it shows.
    /// </summary>
    public async Task<Page> OpenAsync(string route)
    {
        await Shell.GoToAsync(route);
        // A tab's page is made by the platform when it shows the tab; here the host makes it.
        var page = Shell.CurrentPage ?? ((IShellContentController)Shell.CurrentItem.CurrentItem.CurrentItem).GetOrCreateContent();
        page.SendAppearing();
        return page;
    }

    /// <summary>
    /// The named font sizes a platform would give (Title, Small, ...), in points.
    /// </summary>
    private sealed class FontNamedSizes : IFontNamedSizeService
    {
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro or NamedSize.Caption => 10,
            NamedSize.Small => 12,
            NamedSize.Medium or NamedSize.Subtitle => 16,
            NamedSize.Large or NamedSize.Header => 20,
            NamedSize.Title => 24,
            _ => 14
        };
    }

    private sealed class InlineDispatcherProvider : IDispatcherProvider
    {
        private static readonly IDispatcher Dispatcher = new InlineDispatcher();

        public IDispatcher GetForCurrentThread() => Dispatcher;
    }

    /// <summary>
    /// Runs dispatched work at once on the calling thread.
    /// </summary>
    private sealed class InlineDispatcher : IDispatcher
    {
        public bool IsDispatchRequired => false;

        public bool Dispatch(Action action)
        {
            action();
            return true;
        }

        public bool DispatchDelayed(TimeSpan delay, Action action)
        {
            Task.Delay(delay).ContinueWith(_ => action());
            return true;
        }

        public IDispatcherTimer CreateTimer() => new Timer();

        private sealed class Timer : IDispatcherTimer
        {
            private System.Threading.Timer? _timer;

            public TimeSpan Interval { get; set; }
            public bool IsRepeating { get; set; } = true;
            public bool IsRunning => _timer is not null;
            public event EventHandler? Tick;

            public void Start()
            {
                _timer = new System.Threading.Timer(_ =>
                {
                    Tick?.Invoke(this, EventArgs.Empty);
                    if (!IsRepeating) Stop();
                }, null, Interval, IsRepeating ? Interval : Timeout.InfiniteTimeSpan);
            }

            public void Stop()
            {
                _timer?.Dispose();
                _timer = null;
            }
        }
    }
}
