/*
 * One saved server entry, observable so edits show in bound views; the port defaults to 9050.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace IxveVio.Client.Models.Settings;

/// <summary>
/// A saved server.
/// </summary>
public partial class Server : ObservableObject
{
    [ObservableProperty] private string _name = string.Empty;
    [ObservableProperty] private string _ip = string.Empty;
    [ObservableProperty] private int _port = 9050;
}
