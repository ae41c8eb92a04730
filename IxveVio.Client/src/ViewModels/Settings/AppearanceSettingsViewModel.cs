using CommunityToolkit.Mvvm.Input;
using IxveVio.Client.Models.Settings;
using IxveVio.Client.Services;

namespace IxveVio.Client.ViewModels.Settings;

/// <summary>
/// Theme and background image; the main view applies a change at once and saves it.
/// </summary>
public partial class AppearanceSettingsViewModel(AppServices services)
{
    public IReadOnlyList<ThemeDefinition> Themes => ThemeService.Themes;
    public IReadOnlyList<BackgroundImageDefinition> BackgroundImages => ThemeService.BackgroundImages;
    public AppearanceSettings AppearanceSettings { get; } = services.Settings.Settings.AppearanceSettings;

    [RelayCommand]
    private void GoBack() => services.Navigation.GoBack();
}
