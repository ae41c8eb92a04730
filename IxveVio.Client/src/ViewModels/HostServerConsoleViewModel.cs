/*
 * Shows the hosted server's whole log text, taken when the page opens and replaced with
 * ServerHost's Log each time its Changed event fires. Back returns to the previous page.
 */
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using IxveVio.Client.Services;

namespace IxveVio.Client.ViewModels;

/// <summary>
/// The hosted server's log lines as they come.
/// </summary>
public partial class HostServerConsoleViewModel : ObservableObject
{
    private readonly AppServices _services;

    [ObservableProperty] private string _consoleText;

    public HostServerConsoleViewModel(AppServices services)
    {
        _services = services;
        _consoleText = services.ServerHost.Log;
        // Replaces the whole text on each change instead of appending to it.
        services.ServerHost.Changed += () => Dispatcher.UIThread.Post(() => ConsoleText = services.ServerHost.Log);
    }

    [RelayCommand]
    private void Back() => _services.Navigation.GoBack();
}
