/*
 * Mirrors a voice session on screen. Client events (entity updated, entity removed, state changed)
 * and the session's status changes are posted to the UI thread, where Update and Remove keep
 * Entities matched to the network entities. Refresh copies the mute and deafen flags and builds
 * the status title and description. Speaking is not pushed by an event; a background-priority
 * timer polls it from the client. Disconnect stops that timer, disposes the session and goes back.
 */
using System.Collections.ObjectModel;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using IxveVio.Client.Models;
using IxveVio.Client.Services;
using IxveVio.Client.ViewModels.Data;
using IxveVio.Network.World;

namespace IxveVio.Client.ViewModels;

/// <summary>
/// The voice screen: the session's status, the other entities and this user's own state.
/// </summary>
public partial class VoiceViewModel : ObservableObject
{
    private readonly AppServices _services;
    private readonly IxveVioService _session;
    private readonly DispatcherTimer _speakingTimer;

    [ObservableProperty] private string _statusTitle = "Voice.Status.Connecting";
    [ObservableProperty] private string? _statusDescription;
    [ObservableProperty] private EntityDataViewModel? _selectedEntity;
    [ObservableProperty] private bool _muted;
    [ObservableProperty] private bool _deafened;
    [ObservableProperty] private bool _serverMuted;
    [ObservableProperty] private bool _serverDeafened;
    [ObservableProperty] private bool _speaking;

    public VoiceViewModel(AppServices services, IxveVioService session)
    {
        _services = services;
        _session = session;
        var client = session.Client;
        // Each handler posts its work to the UI thread, so Entities and the bound properties are
        // only changed there.
        client.EntityUpdated += (_, entity) => Dispatcher.UIThread.Post(() => Update(entity));
        client.EntityRemoved += (_, entity) => Dispatcher.UIThread.Post(() => Remove(entity));
        client.StateChanged += (_, _) => Dispatcher.UIThread.Post(Refresh);
        session.StatusChanged += () => Dispatcher.UIThread.Post(Refresh);
        // Reads client.Speaking every 100 ms; the speaking indicator can lag by up to one tick.
        _speakingTimer = new DispatcherTimer(TimeSpan.FromMilliseconds(100), DispatcherPriority.Background,
            (_, _) => Speaking = client.Speaking);
        _speakingTimer.Start();
        // Fills the status once up front, so the screen is correct before any event arrives.
        Refresh();
    }

    public ObservableCollection<EntityDataViewModel> Entities { get; } = [];
    public IxveVioService Session => _session;

    partial void OnSelectedEntityChanged(EntityDataViewModel? value)
    {
        // A cleared selection (null) opens nothing.
        if (value is not null) _services.Navigation.Open(new EntityDataSettingsNavigationData(value));
    }

    [RelayCommand]
    private void ToggleMute()
    {
        _session.Client.ToggleMute();
        // Refreshing right after the toggle updates the buttons without waiting for a StateChanged
        // event.
        Refresh();
    }

    [RelayCommand]
    private void ToggleDeafen()
    {
        _session.Client.ToggleDeafen();
        Refresh();
    }

    [RelayCommand]
    private void Disconnect()
    {
        // The timer is stopped before the session is disposed, so no further tick reads Speaking
        // from the disposed client.
        _speakingTimer.Stop();
        _session.Dispose();
        _services.Navigation.GoBack();
    }

    private void Refresh()
    {
        // For example, Connected with empty Titles gives the key Voice.Status.Connected, and
        // non-empty Titles are shown as they are. Disconnected with reason Kicked and no message
        // gives Voice.Reason.Kicked. Disconnected with no reason at all gives
        // Voice.Reason.Unreachable.
        var client = _session.Client;
        (Muted, Deafened, ServerMuted, ServerDeafened) = (client.Muted, client.Deafened, client.ServerMuted, client.ServerDeafened);
        (StatusTitle, StatusDescription) = _session.Status switch
        {
            EVoiceStatus.Connecting => ("Voice.Status.Connecting", _session.ServerDisplayName),
            EVoiceStatus.Connected => (string.IsNullOrEmpty(client.Titles) ? "Voice.Status.Connected" : client.Titles, client.ServerName),
            _ => ("Voice.Status.Disconnected", _session.DisconnectReason is { } reason
                ? string.IsNullOrEmpty(reason.Message) ? $"Voice.Reason.{reason.Reason}" : reason.Message
                : "Voice.Reason.Unreachable")
        };
        // Only the Disconnected status empties the list; while Connecting, the entities already
        // shown stay.
        if (_session.Status == EVoiceStatus.Disconnected) Entities.Clear();
    }

    private void Update(IxveVioNetworkEntity entity)
    {
        // The row is found with == by a linear search. An entity seen for the first time gets a
        // new row, and one already listed only refreshes its row.
        var existing = Entities.FirstOrDefault(e => e.Entity == entity);
        if (existing is null) Entities.Add(new EntityDataViewModel(entity, _session.Pipeline));
        else existing.Refresh();
    }

    private void Remove(IxveVioNetworkEntity entity)
    {
        var existing = Entities.FirstOrDefault(e => e.Entity == entity);
        // Removing an entity that has no row does nothing.
        if (existing is not null) Entities.Remove(existing);
    }
}
