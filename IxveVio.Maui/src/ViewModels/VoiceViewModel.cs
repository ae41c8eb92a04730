/*
 * Mirrors a connected client for the voice page. Client events are raised on its network thread
 * and dispatched to the UI thread, where they add, refresh or drop participants and refresh the
 * status and channels. Disconnect can come from the user or from the server, and _left makes its
 * teardown run once.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using IxveVio.Core.Network;
using IxveVio.Maui.Models;
using IxveVio.Maui.Services;
using IxveVio.Network.Clients;
using IxveVio.Network.World;

namespace IxveVio.Maui.ViewModels;

/// <summary>
/// The voice session of VCService: participants with their volume, the channels, this user's
/// mute and deafen, and the status; leaves when the session ends.
/// </summary>
public partial class VoiceViewModel : ObservableObject
{
    private readonly Page? _page;
    private readonly VCService _service = ServiceHelper.Get<VCService>();
    private readonly IxveVioNetworkClient _client;
    private readonly Timer _speakingTimer;
    private bool _left;

    [ObservableProperty] private bool isMuted;
    [ObservableProperty] private bool isDeafened;
    [ObservableProperty] private bool isSpeaking;
    [ObservableProperty] private bool showChannels;
    [ObservableProperty] private bool showParticipantVolume;
    [ObservableProperty] private string statusText = "Connecting...";
    [ObservableProperty] private ParticipantModel? selectedParticipant;

    /// <summary>
    /// Takes the client from VCService and passes no page, so a server disconnect only updates the
    /// status and does not navigate away.
    /// </summary>
    public VoiceViewModel() : this(null, ServiceHelper.Get<VCService>().VCClient!)
    {
    }

    public VoiceViewModel(Page? page, IxveVioNetworkClient client)
    {
        _page = page;
        _client = client;
        // The handlers are hooked before the existing entities are loaded. An entity seen by both
        // paths is refreshed rather than added again, because Update matches the same instance.
        client.EntityUpdated += (_, entity) => MainThread(() => Update(entity));
        client.EntityRemoved += (_, entity) => MainThread(() => Remove(entity));
        client.StateChanged += (_, _) => MainThread(Refresh);
        client.Disconnected += (_, e) => MainThread(() => OnDisconnected(e));
        // Polls the client's Speaking flag every 100 ms, starting after 100 ms, on a timer thread
        // rather than through the dispatcher.
        _speakingTimer = new Timer(_ => IsSpeaking = client.Speaking, null, 100, 100);
        foreach (var entity in client.Entities.Values) Update(entity);
        Refresh();
    }

    public ObservableCollection<ParticipantModel> Participants { get; } = [];
    public ObservableCollection<ChannelModel> Channels { get; } = [];

    /// <summary>
    /// Asks for a channel's password (the page's prompt unless a host sets another).
    /// </summary>
    public Func<ChannelModel, Task<string?>> AskPassword { get; set; }
        = channel => Application.Current!.Windows[0].Page!.DisplayPromptAsync(channel.Name, "Password");

    [RelayCommand]
    private void MuteUnmute() => _client.ToggleMute();

    [RelayCommand]
    private void DeafenUndeafen() => _client.ToggleDeafen();

    [RelayCommand]
    private void ShowHideChannels() => ShowChannels = !ShowChannels;

    [RelayCommand]
    private void ShowVolume(ParticipantModel participant)
    {
        SelectedParticipant = participant;
        ShowParticipantVolume = true;
    }

    [RelayCommand]
    private void HideVolume() => ShowParticipantVolume = false;

    [RelayCommand]
    private async Task JoinChannel(ChannelModel channel)
    {
        // A null from the prompt means it was cancelled, and then nothing is sent.
        var password = channel.RequiresPassword ? await AskPassword(channel) : null;
        if (channel.RequiresPassword && password is null) return;
        // False comes from a refusal or from no answer within 5 s; in both cases the channel flags
        // are left unchanged.
        if (!await _client.JoinChannelAsync(channel.Name, password, TimeSpan.FromSeconds(5)))
        {
            StatusText = $"Wrong password for {channel.Name}.";
            return;
        }

        // Marks only the chosen channel as joined, compared by reference, and clears the flag on
        // all the others.
        foreach (var other in Channels) other.Joined = other == channel;
    }

    /// <summary>
    /// Ends the session and leaves the page (once).
    /// </summary>
    [RelayCommand]
    private Task Disconnect()
    {
        if (_left) return Task.CompletedTask;
        _left = true;
        _speakingTimer.Dispose();
        WeakReferenceMessenger.Default.Send(new StopServiceMSG());
        return Shell.Current.GoToAsync("..");
    }

    private void OnDisconnected(Context.DisconnectedEventArgs e)
    {
        if (_left) return;
        // Uses the server's message, or the reason's enum name when the message is null or empty.
        StatusText = $"The server ended the connection: {(string.IsNullOrEmpty(e.Message) ? e.Reason.ToString() : e.Message)}";
        if (_page is not null) DisconnectCommand.Execute(null);
    }

    private void Refresh()
    {
        // Shows muted or deafened when either this user or the server set it.
        IsMuted = _client.Muted || _client.ServerMuted;
        IsDeafened = _client.Deafened || _client.ServerDeafened;
        // Until the handshake, the status stays "Connecting..." and the channel list is left
        // untouched.
        if (!_client.IsConnected) return;
        StatusText = string.IsNullOrEmpty(_client.Titles) ? $"Connected to {_client.ServerName}" : _client.Titles;
        // Rebuilds only when the client's channel sequence differs, so unchanged updates keep the
        // existing models.
        if (Channels.Select(c => c.Channel).SequenceEqual(_client.Channels)) return;
        Channels.Clear();
        foreach (var channel in _client.Channels) Channels.Add(new ChannelModel(channel));
    }

    private void Update(IxveVioNetworkEntity entity)
    {
        var existing = Participants.FirstOrDefault(p => p.Participant == entity);
        if (existing is null) Participants.Add(new ParticipantModel(entity, _service.Pipeline!));
        else existing.Refresh();
    }

    private void Remove(IxveVioNetworkEntity entity)
    {
        var existing = Participants.FirstOrDefault(p => p.Participant == entity);
        if (existing is not null) Participants.Remove(existing);
    }

    /// <summary>
    /// Queues the action on the UI dispatcher instead of running it on the caller's thread.
    /// </summary>
    private static void MainThread(Action action) => Application.Current!.Dispatcher.Dispatch(action);
}
