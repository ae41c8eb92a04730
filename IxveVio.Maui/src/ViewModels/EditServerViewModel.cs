using CommunityToolkit.Mvvm.Input;
using IxveVio.Maui.Models;
using IxveVio.Maui.Services;

namespace IxveVio.Maui.ViewModels;

/// <summary>
/// Edits a copy of the selected server (a new one when none is selected); Save keeps it.
/// </summary>
public partial class EditServerViewModel
{
    private readonly StorageService _storage = ServiceHelper.Get<StorageService>();

    public EditServerViewModel()
    {
        UnsavedServer = _storage.SelectedServer?.Copy() ?? new ServerModel();
    }

    public ServerModel UnsavedServer { get; }

    [RelayCommand]
    private Task SaveServer()
    {
        if (_storage.SelectedServer is { } server)
        {
            (server.Name, server.IP, server.Port, server.Key) = (UnsavedServer.Name, UnsavedServer.IP, UnsavedServer.Port, UnsavedServer.Key);
        }
        else
        {
            _storage.Servers.Add(UnsavedServer);
        }

        _storage.Save();
        return Shell.Current.GoToAsync("..");
    }
}
