/*
 * Opens as a modal that gives the hotkey service a one-time key handler. The next key becomes the
 * action's keybind, is stored in the settings under that action and saved, and the modal then
 * closes. Cancel clears the handler with null before closing.
 */
using CommunityToolkit.Mvvm.Input;
using IxveVio.Client.Services;
using IxveVio.Client.ViewModels.Data;

namespace IxveVio.Client.ViewModels.Modals;

/// <summary>
/// Waits for the next key; it becomes the action's keybind and is saved.
/// </summary>
public partial class HotKeyCaptureViewModel
{
    private readonly AppServices _services;

    public HotKeyCaptureViewModel(AppServices services, HotKeyActionDataViewModel hotKey)
    {
        _services = services;
        HotKey = hotKey;
        services.HotKeys.CaptureNextKey(key =>
        {
            hotKey.Keybind = key.ToString();
            // Stores the key's ToString text, the same text the row displays.
            services.Settings.Settings.HotKeys[hotKey.Action] = hotKey.Keybind;
            services.Settings.Save();
            services.Navigation.CloseModal();
        });
    }

    public HotKeyActionDataViewModel HotKey { get; }

    [RelayCommand]
    private void Cancel()
    {
        _services.HotKeys.CaptureNextKey(null);
        _services.Navigation.CloseModal();
    }
}
