/*
 * Shows one saved server's live status and offers connect, edit and delete. OnShown starts a loop
 * that pings the server through one network client while navigation's current page is this view
 * model. Each round waits two seconds after its request finishes. Each ping fills the localized
 * status lines from the reply. With no reply, it clears them and disables Connect.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using IxveVio.Client.Locales;
using IxveVio.Client.Models;
using IxveVio.Client.Models.Settings;
using IxveVio.Client.Services;
using IxveVio.Network.Clients;

namespace IxveVio.Client.ViewModels;

/// <summary>
/// A saved server: its ping details, read again every two seconds while the page is shown.
/// </summary>
public partial class SelectedServerViewModel : ObservableObject, IShownPage
{
    public static readonly TimeSpan RefreshInterval = TimeSpan.FromSeconds(2);
    private readonly AppServices _services;
    /// <summary>
    /// Set for the whole life of the refresh loop, so repeated OnShown calls start only one loop.
    /// </summary>
    private bool _refreshing;

    [ObservableProperty] private string _statusInfo = Localizer.Get("SelectedServer.Pinging");
    [ObservableProperty] private string _motd = string.Empty;
    [ObservableProperty] private string _positioningType = string.Empty;
    [ObservableProperty] private string _connectedClients = string.Empty;
    [ObservableProperty] private string _version = string.Empty;
    [ObservableProperty] private string _latency = string.Empty;
    [ObservableProperty] private bool _canConnect;

    public SelectedServerViewModel(AppServices services, Server server)
    {
        _services = services;
        SelectedServer = server;
    }

    public Server SelectedServer { get; }
    public ClientSettings Settings => _services.Settings.Settings;

    public void OnShown()
    {
        if (!_refreshing) _ = RefreshWhileShownAsync();
    }

    public async Task RefreshAsync(IxveVioNetworkClient client)
    {
        // A null result counts as offline. Any reply counts as online and enables Connect.
        var info = await client.RequestInfoAsync(SelectedServer.Ip, SelectedServer.Port, TimeSpan.FromSeconds(2));

        CanConnect = info is not null;
        StatusInfo = Localizer.Get(info is null ? "SelectedServer.Offline" : "SelectedServer.Online");
        // The offline case clears every detail line, so nothing from an earlier reply stays on
        // screen.
        Motd = info is null ? string.Empty : string.Format(Localizer.Get("SelectedServer.Motd"), info.Description);
        PositioningType = info is null ? string.Empty : string.Format(Localizer.Get("SelectedServer.PositioningType"), info.PositioningType);
        ConnectedClients = info is null ? string.Empty : string.Format(Localizer.Get("SelectedServer.ConnectedClients"), info.ConnectedClients);
        Version = info is null ? string.Empty : string.Format(Localizer.Get("SelectedServer.Version"), info.Version);
        Latency = info is null ? string.Empty : string.Format(Localizer.Get("SelectedServer.Latency"), info.Latency);
    }

    private async Task RefreshWhileShownAsync()
    {
        _refreshing = true;
        using var client = new IxveVioNetworkClient();
        // Checked before each ping. After the page is left, the loop ends once the ping and delay
        // already in progress finish.
        while (_services.Navigation.Current == this)
        {
            await RefreshAsync(client);
            await Task.Delay(RefreshInterval);
        }

        // Cleared once the page is no longer current, so showing the page again starts a new loop.
        _refreshing = false;
    }

    [RelayCommand]
    private void GoBack() => _services.Navigation.GoBack();

    [RelayCommand]
    private void Connect()
        => _services.Navigation.Open(new VoiceStartNavigationData(SelectedServer.Ip, SelectedServer.Port, SelectedServer.Name));

    [RelayCommand]
    private void Edit() => _services.Navigation.Open(new EditServerNavigationData(SelectedServer));

    [RelayCommand]
    private void Delete()
    {
        // Removing the server from the observable list updates the Servers page. The list is then
        // saved and the page goes back.
        Settings.Servers.Remove(SelectedServer);
        _services.Settings.Save();
        _services.Navigation.GoBack();
    }
}
