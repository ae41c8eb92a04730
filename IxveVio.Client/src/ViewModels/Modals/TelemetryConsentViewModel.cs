using CommunityToolkit.Mvvm.Input;
using IxveVio.Client.Services;

namespace IxveVio.Client.ViewModels.Modals;

/// <summary>
/// Asks once whether telemetry may be sent; the answer is saved.
/// </summary>
public partial class TelemetryConsentViewModel(AppServices services)
{
    [RelayCommand]
    private void Accept() => Answer(true);

    [RelayCommand]
    private void Decline() => Answer(false);

    private void Answer(bool consent)
    {
        services.Settings.Settings.TelemetryConsent = consent;
        services.Settings.Save();
        services.Navigation.CloseModal();
        if (consent) _ = services.Telemetry.SendStartAsync();
    }
}
