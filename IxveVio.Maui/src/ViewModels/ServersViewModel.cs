/*
 * Lists the stored servers and opens the edit or details page for one. Each navigation first sets
 * the storage's shared SelectedServer, then goes to the route.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.Input;
using IxveVio.Maui.Models;
using IxveVio.Maui.Services;

namespace IxveVio.Maui.ViewModels;

/// <summary>
/// The saved servers: add, edit, delete and open one.
/// </summary>
public partial class ServersViewModel
{
    private readonly StorageService _storage = ServiceHelper.Get<StorageService>();

    /// <summary>
    /// This is the storage's own collection rather than a copy, so a removal here changes what Save
    /// writes.
    /// </summary>
    public ObservableCollection<ServerModel> Servers => _storage.Servers;

    [RelayCommand]
    private Task GoToAddServer()
    {
        // A null selection leaves no server chosen when the edit route opens.
        _storage.SelectedServer = null;
        return Shell.Current.GoToAsync(AppShell.EditServerRoute);
    }

    [RelayCommand]
    private Task GoToEditServer(ServerModel server)
    {
        _storage.SelectedServer = server;
        return Shell.Current.GoToAsync(AppShell.EditServerRoute);
    }

    [RelayCommand]
    private void DeleteServer(ServerModel server)
    {
        Servers.Remove(server);
        _storage.Save();
    }

    [RelayCommand]
    private Task GoToServer(ServerModel server)
    {
        _storage.SelectedServer = server;
        return Shell.Current.GoToAsync(AppShell.ServerDetailsRoute);
    }
}
