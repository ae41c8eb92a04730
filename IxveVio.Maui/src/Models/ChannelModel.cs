/*
 * Wraps a core Channel as an observable view model, copying its name and deriving a password flag,
 * while Joined starts false.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using IxveVio.Core;

namespace IxveVio.Maui.Models;

public partial class ChannelModel : ObservableObject
{
    [ObservableProperty] private string name = string.Empty;
    [ObservableProperty] private bool requiresPassword;
    [ObservableProperty] private bool joined;
    [ObservableProperty] private Channel channel;

    public ChannelModel(Channel channel)
    {
        this.channel = channel;
        Name = channel.Name;
        // A null, empty or whitespace-only password counts as no password.
        RequiresPassword = !string.IsNullOrWhiteSpace(channel.Password);
    }
}
