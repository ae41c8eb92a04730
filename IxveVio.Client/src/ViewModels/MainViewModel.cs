using System.ComponentModel;
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using IxveVio.Client.Models.Settings;
using IxveVio.Client.Services;
using IxveVio.Client.ViewModels.Modals;

namespace IxveVio.Client.ViewModels;

/// <summary>
/// The main view: the page, the modal over it and the background, themed by the appearance
/// settings as soon as they change.
/// </summary>
public partial class MainViewModel : ObservableObject
{
    private readonly AppServices _services;
    private AppearanceSettings? _appearance;

    [ObservableProperty] private object? _content;
    [ObservableProperty] private object? _modalContent;
    [ObservableProperty] private bool _isModalOpen;
    [ObservableProperty] private Bitmap? _backgroundImagePath;

    public MainViewModel(AppServices services)
    {
        _services = services;
        services.Navigation = new NavigationService(this, services);
        services.Settings.Reset += Start;
        Start();
    }

    /// <summary>
    /// The telemetry this start sends (done at once without consent).
    /// </summary>
    public Task Telemetry { get; set; } = Task.CompletedTask;

    /// <summary>
    /// False while a modal waits for a choice (the backdrop does not close it).
    /// </summary>
    public bool CanDismissModal { get; set; } = true;

    public void PopModal()
    {
        if (CanDismissModal) _services.Navigation.CloseModal();
    }

    private void Start()
    {
        var settings = _services.Settings.Settings;
        if (_appearance is not null) _appearance.PropertyChanged -= OnAppearanceChanged;
        _appearance = settings.AppearanceSettings;
        _appearance.PropertyChanged += OnAppearanceChanged;
        ApplyAppearance();
        _services.Navigation.Home();
        if (settings.TelemetryConsent is null)
            _services.Navigation.PushModal(new TelemetryConsentViewModel(_services), false);
        else
            Telemetry = _services.Telemetry.SendStartAsync();
    }

    private void OnAppearanceChanged(object? sender, PropertyChangedEventArgs e)
    {
        ApplyAppearance();
        _services.Settings.Save();
    }

    private void ApplyAppearance()
    {
        _services.Themes.Apply(_appearance!.SelectedTheme);
        BackgroundImagePath = ThemeService.LoadBackground(_appearance.SelectedBackgroundImage);
    }
}
