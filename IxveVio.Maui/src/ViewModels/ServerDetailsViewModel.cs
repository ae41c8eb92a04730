/*
 * Shows the selected server's info and starts a voice session for it. The constructor starts
 * RefreshAsync and keeps its task in Refreshing, so callers can await the first ping. A
 * short-lived client requests the info with a two-second timeout, and PingDetails becomes Offline
 * when none comes back. Connect hands Server to the VCService singleton, asks the host by message
 * to start the service, and opens Voice without waiting for the join.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using IxveVio.Maui.Models;
using IxveVio.Maui.Services;
using IxveVio.Network.Clients;

namespace IxveVio.Maui.ViewModels;

/// <summary>
/// The selected server's ping details; Connect starts the voice service and opens Voice.
/// </summary>
public partial class ServerDetailsViewModel : ObservableObject
{
    private readonly StorageService _storage = ServiceHelper.Get<StorageService>();

    [ObservableProperty] private string pingDetails = "Pinging...";

    public ServerDetailsViewModel()
    {
        // With no selection, the page shows a blank server on the default port.
        Server = _storage.SelectedServer ?? new ServerModel();
        Refreshing = RefreshAsync();
    }

    public ServerModel Server { get; }
    public SettingsModel Settings => _storage.Settings;

    /// <summary>
    /// The ping running since the page opened.
    /// </summary>
    public Task Refreshing { get; private set; }

    public async Task RefreshAsync()
    {
        using var client = new IxveVioNetworkClient();
        var info = await client.RequestInfoAsync(Server.IP, Server.Port, TimeSpan.FromSeconds(2));

        PingDetails = info is null
            ? "Offline"
            : $"{info.Name}\n{info.Description}\nConnected clients: {info.ConnectedClients}\nPositioning: {info.PositioningType}\nVersion: {info.Version}\nLatency: {info.Latency} ms";
    }

    [RelayCommand]
    private Task Connect()
    {
        // Server must be set before the message, because VCService.Start throws when no server was
        // chosen.
        ServiceHelper.Get<VCService>().Server = Server;
        WeakReferenceMessenger.Default.Send(new StartServiceMSG());
        return Shell.Current.GoToAsync(AppShell.VoiceRoute);
    }
}
