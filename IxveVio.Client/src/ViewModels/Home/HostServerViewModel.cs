/*
 * Backs the Host Server page. It shows the server properties file as editable JSON text, and it
 * starts or stops the in-process server through the shared ServerHost. Edited text reaches the
 * disk only after it deserializes into the server's properties structure. Otherwise a message
 * appears and the binding re-reads the old text. The hosting flag follows ServerHost's Changed
 * event, posted to the UI thread, and is also set after each toggle.
 */
extern alias ServerProgram;

using System.Net.Sockets;
using System.Text.Json;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using IxveVio.Client.Locales;
using IxveVio.Client.Services;
using ServerProgram::IxveVio.Server.Runtime;
using Message.Avalonia.Controls;

namespace IxveVio.Client.ViewModels.Home;

/// <summary>
/// The Host Server page: the server's properties file as JSON text, and the server program run
/// in-process.
/// </summary>
public partial class HostServerViewModel : ObservableObject
{
    private readonly AppServices _services;
    private string _serverProperties;

    [ObservableProperty] private bool _isHosting;

    public HostServerViewModel(AppServices services)
    {
        _services = services;
        _serverProperties = services.ServerHost.ReadProperties();
        IsHosting = services.ServerHost.IsHosting;
        // Posting to the UI thread lets Changed be raised from any thread. The subscription also
        // keeps this view model referenced by ServerHost.
        services.ServerHost.Changed += () => Dispatcher.UIThread.Post(() => IsHosting = services.ServerHost.IsHosting);
    }

    /// <summary>
    /// Saved when it parses as server properties; refused with a message when it does not.
    /// </summary>
    public string ServerProperties
    {
        get => _serverProperties;
        set
        {
            try
            {
                // Deserializing the literal null gives null, and that case is handled the same way
                // as malformed JSON.
                if (JsonSerializer.Deserialize(value, ServerPropertiesStructureGenerationContext.Default.ServerPropertiesStructure) is null)
                    throw new JsonException();
            }
            catch (JsonException)
            {
                MessageHost.Show(Localizer.Get("HostServer.InvalidProperties"));
                // Raises the change without storing the value, so the bound editor reads back the
                // previous text and the rejected edit is undone.
                OnPropertyChanged();
                return;
            }

            // The file is written before the field is updated, so if the write throws, the shown
            // text stays as it was.
            File.WriteAllText(_services.ServerHost.PropertiesPath, value);
            SetProperty(ref _serverProperties, value);
        }
    }

    [RelayCommand]
    private async Task ToggleServer()
    {
        // Checks ServerHost itself rather than the IsHosting field, which can lag behind the
        // posted updates.
        if (_services.ServerHost.IsHosting)
        {
            await _services.ServerHost.Stop();
        }
        else
        {
            try
            {
                _services.ServerHost.Start();
            }
            catch (Exception e) when (e is InvalidOperationException or SocketException or FormatException)
            {
                // Only these three start failures are shown as messages. Any other exception
                // propagates out of the command.
                MessageHost.Show(e.Message);
            }
        }

        // Read back after either branch, so the flag matches ServerHost's state even when the
        // start failed.
        IsHosting = _services.ServerHost.IsHosting;
    }

    [RelayCommand]
    private void OpenConsole() => _services.Navigation.Navigate(new HostServerConsoleViewModel(_services));

    [RelayCommand]
    private void ReloadServerProperties()
    {
        // Skips the setter, so text re-read from disk is neither validated nor written back.
        _serverProperties = _services.ServerHost.ReadProperties();
        OnPropertyChanged(nameof(ServerProperties));
    }
}
