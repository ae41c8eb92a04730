using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.Input;
using IxveVio.Client.Models;
using IxveVio.Client.Models.Settings;
using IxveVio.Client.Services;

namespace IxveVio.Client.ViewModels;

/// <summary>
/// The Servers home page: the saved servers, each opened by a click, and Add.
/// </summary>
public partial class ServersViewModel(AppServices services)
{
    public ObservableCollection<Server> Servers => services.Settings.Settings.Servers;

    [RelayCommand]
    private void Add() => services.Navigation.Navigate(new AddServerViewModel(services));

    [RelayCommand]
    private void Open(Server server) => services.Navigation.Open(new SelectedServerNavigationData(server));
}
