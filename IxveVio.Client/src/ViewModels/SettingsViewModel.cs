/*
 * Each command builds a fresh page view model from the shared AppServices and hands it to
 * navigation, so a page's state starts over every time it is opened.
 */
using CommunityToolkit.Mvvm.Input;
using IxveVio.Client.Services;
using IxveVio.Client.ViewModels.Settings;

namespace IxveVio.Client.ViewModels;

/// <summary>
/// The Settings home page: one button for each settings page.
/// </summary>
public partial class SettingsViewModel(AppServices services)
{
    [RelayCommand]
    private void OpenInput() => services.Navigation.Navigate(new InputSettingsViewModel(services));

    /// <summary>
    /// Building this page lists the output devices, so that work repeats on every open.
    /// </summary>
    [RelayCommand]
    private void OpenOutput() => services.Navigation.Navigate(new OutputSettingsViewModel(services));

    [RelayCommand]
    private void OpenHotKeys() => services.Navigation.Navigate(new HotKeySettingsViewModel(services));

    [RelayCommand]
    private void OpenAppearance() => services.Navigation.Navigate(new AppearanceSettingsViewModel(services));

    [RelayCommand]
    private void OpenAdvanced() => services.Navigation.Navigate(new AdvancedSettingsViewModel(services));
}
