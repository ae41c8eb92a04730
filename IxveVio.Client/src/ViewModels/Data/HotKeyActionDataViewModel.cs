using CommunityToolkit.Mvvm.ComponentModel;
using IxveVio.Client.Models.Settings;

namespace IxveVio.Client.ViewModels.Data;

/// <summary>
/// A hotkey action with its keybind (the key's name, or the unbound text).
/// </summary>
public partial class HotKeyActionDataViewModel(HotKeyAction action, string keybind) : ObservableObject
{
    [ObservableProperty] private string _keybind = keybind;

    public HotKeyAction Action { get; } = action;
    public string Title => $"Settings.HotKey.{Action}";
}
