using Microsoft.Maui;
using Microsoft.Maui.Hosting;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Markup;
using IxveVio.Maui.Models;
using IxveVio.Maui.Services;
using CommunityToolkit.Mvvm.Messaging;

// To learn more about WinUI, the WinUI project structure,
// and more about our project templates, see: http://aka.ms/winui-project-info.

namespace IxveVio.Maui.WinUI
{
    /// <summary>
    /// Provides application-specific behavior to supplement the default Application class.
    /// </summary>
    public partial class App : MauiWinUIApplication
    {
        private ServiceManager serviceManager;

        /// <summary>
        /// Initializes the singleton application object.
        /// </summary>
        public App()
        {
            InitializeComponent();
            // The messenger holds this app only weakly, and registering one message type twice for
            // the same recipient throws, so these registrations stay in the constructor.
            WeakReferenceMessenger.Default.Register<StartServiceMSG>(this, (r, m) =>
            {
                // Each start message builds a new ServiceManager and replaces any earlier
                // reference held here.
                serviceManager = new ServiceManager();
                serviceManager.StartService();
            });

            WeakReferenceMessenger.Default.Register<StopServiceMSG>(this, (r, m) =>
            {
                if (serviceManager != null)
                {
                    serviceManager.StopService();
                    serviceManager = null;
                }
            });
        }

        protected override MauiApp CreateMauiApp() => MauiProgram.CreateMauiApp();
    }
}
