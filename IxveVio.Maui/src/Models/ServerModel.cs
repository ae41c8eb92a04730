using CommunityToolkit.Mvvm.ComponentModel;

namespace IxveVio.Maui.Models;

/// <summary>
/// A saved server; Key is the number shown with it.
/// </summary>
public partial class ServerModel : ObservableObject
{
    [ObservableProperty] private string name = string.Empty;
    [ObservableProperty] private string iP = string.Empty;
    [ObservableProperty] private int port = 9050;
    [ObservableProperty] private short key;

    public ServerModel Copy() => new() { Name = Name, IP = IP, Port = Port, Key = Key };
}
