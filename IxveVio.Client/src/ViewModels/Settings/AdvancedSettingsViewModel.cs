using CommunityToolkit.Mvvm.Input;
using IxveVio.Client.Services;

namespace IxveVio.Client.ViewModels.Settings;

public partial class AdvancedSettingsViewModel(AppServices services)
{
    [RelayCommand]
    private void GoBack() => services.Navigation.GoBack();

    [RelayCommand]
    private static void TriggerGc()
    {
        GC.Collect();
        GC.WaitForPendingFinalizers();
    }

    /// <summary>
    /// Ends the program the way an unexpected error does, crash log included.
    /// </summary>
    [RelayCommand]
    private static void Crash() => throw new InvalidOperationException("Crash requested in the advanced settings.");

    [RelayCommand]
    private void ResetAllSettings() => services.Settings.ResetAll();
}
