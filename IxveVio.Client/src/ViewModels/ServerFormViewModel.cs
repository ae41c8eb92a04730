using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using IxveVio.Client.Locales;
using IxveVio.Client.Models.Settings;
using IxveVio.Client.Services;
using IxveVio.Network.Clients;
using Message.Avalonia.Controls;

namespace IxveVio.Client.ViewModels;

/// <summary>
/// What the Add and Edit server pages share: the IP and port, their checks, and the server's name
/// read from the server itself (its address when it does not answer).
/// </summary>
public abstract partial class ServerFormViewModel(AppServices services, Server server) : ObservableObject
{
    protected readonly AppServices Services = services;

    [ObservableProperty] private decimal? _port = server.Port;
    [ObservableProperty] private bool _isBusy;

    public Server Server { get; } = server;

    [RelayCommand]
    private void GoBack() => Services.Navigation.GoBack();

    /// <summary>
    /// False, with a message, when the IP is empty or the port out of range.
    /// </summary>
    protected async Task<bool> CheckAndNameAsync()
    {
        if (string.IsNullOrWhiteSpace(Server.Ip))
        {
            MessageHost.Show(Localizer.Get("ServerForm.EmptyIp"));
            return false;
        }

        if (Port is not (>= 1 and <= 65535))
        {
            MessageHost.Show(Localizer.Get("ServerForm.InvalidPort"));
            return false;
        }

        IsBusy = true;
        try
        {
            Server.Ip = Server.Ip.Trim();
            Server.Port = (int)Port.Value;
            using var client = new IxveVioNetworkClient();
            var info = await client.RequestInfoAsync(Server.Ip, Server.Port, TimeSpan.FromSeconds(2));
            Server.Name = info?.Name ?? $"{Server.Ip}:{Server.Port}";
            return true;
        }
        finally
        {
            IsBusy = false;
        }
    }
}

public partial class AddServerViewModel(AppServices services) : ServerFormViewModel(services, new Server())
{
    [RelayCommand]
    private async Task AddServer()
    {
        if (!await CheckAndNameAsync()) return;
        Services.Settings.Settings.Servers.Add(Server);
        Services.Settings.Save();
        Services.Navigation.GoBack();
    }
}

/// <summary>
/// Edits a copy of the server, written back only when the changes pass the checks.
/// </summary>
public partial class EditServerViewModel(AppServices services, Server original)
    : ServerFormViewModel(services, new Server { Name = original.Name, Ip = original.Ip, Port = original.Port })
{
    [RelayCommand]
    private async Task EditServer()
    {
        if (!await CheckAndNameAsync()) return;
        original.Name = Server.Name;
        original.Ip = Server.Ip;
        original.Port = Server.Port;
        Services.Settings.Save();
        Services.Navigation.GoBack();
    }
}
