/*
 * Lists one row per HotKeyAction with its saved key text, or the localized unbound text, and opens
 * the key capture modal for a row on request. The capture updates the same row object it receives.
 */
using CommunityToolkit.Mvvm.Input;
using IxveVio.Client.Locales;
using IxveVio.Client.Models;
using IxveVio.Client.Models.Settings;
using IxveVio.Client.Services;
using IxveVio.Client.ViewModels.Data;

namespace IxveVio.Client.ViewModels.Settings;

public partial class HotKeySettingsViewModel(AppServices services)
{
    /// <summary>
    /// Built once when the page is created, so the rows show the settings as they were then, plus
    /// any changes made through these rows.
    /// </summary>
    public IReadOnlyList<HotKeyActionDataViewModel> HotKeyActions { get; } = Enum.GetValues<HotKeyAction>()
        .Select(a => new HotKeyActionDataViewModel(a,
            services.Settings.Settings.HotKeys.GetValueOrDefault(a) ?? Localizer.Get("Settings.HotKey.Unbound")))
        .ToList();

    [RelayCommand]
    private void GoBack() => services.Navigation.GoBack();

    [RelayCommand]
    private void SetHotKey(HotKeyActionDataViewModel hotKey) => services.Navigation.Open(new HotKeyCaptureNavigationData(hotKey));
}
