/*
 * Runs one voice session. The constructor builds the network client and a voice pipeline from a
 * copy of the audio settings. ConnectAsync joins the server, and only then starts the pipeline and
 * subscribes to settings changes and hotkeys; Disconnect removes those subscriptions. A disconnect
 * from the server stops the pipeline and records the reason. Status changes and hotkey actions
 * raise StatusChanged, possibly off the UI thread.
 */
using System.ComponentModel;
using IxveVio.Client.Models;
using IxveVio.Client.Models.Settings;
using IxveVio.Core.Network;
using IxveVio.Network.Audio;
using IxveVio.Network.Clients;

namespace IxveVio.Client.Services;

/// <summary>
/// Starts at Connecting and moves only through SetStatus.
/// </summary>
public enum EVoiceStatus
{
    Connecting,
    Connected,
    Disconnected
}

/// <summary>
/// A voice session: the network client, the voice pipeline on the chosen devices, the audio
/// settings as they change, and the hotkeys while it runs.
/// </summary>
public sealed class IxveVioService : IDisposable
{
    private readonly AppServices _services;
    private readonly AudioSettings _audio;

    public IxveVioService(AppServices services)
    {
        _services = services;
        _audio = services.Settings.Settings.AudioSettings;
        _audio.CopyTo(VoiceSettings);
        // Client and VoiceSettings are property initializers, so they already exist here, and
        // VoiceSettings already holds the copied values.
        Pipeline = new VoicePipeline(Client, VoiceSettings);
        Client.Disconnected += OnDisconnected;
    }

    public IxveVioNetworkClient Client { get; } = new();
    public VoiceSettings VoiceSettings { get; } = new();
    public VoicePipeline Pipeline { get; }
    public EVoiceStatus Status { get; private set; } = EVoiceStatus.Connecting;
    public string ServerDisplayName { get; private set; } = string.Empty;
    public Context.DisconnectedEventArgs? DisconnectReason { get; private set; }

    /// <summary>
    /// Status changed; raised on any thread.
    /// </summary>
    public event Action? StatusChanged;

    /// <summary>
    /// Joins the server; a server that does not answer ends in Disconnected with the reason.
    /// </summary>
    public async Task ConnectAsync(VoiceStartNavigationData data)
    {
        ServerDisplayName = data.ServerDisplayName;
        // Waits at most ten seconds. A false result leaves the pipeline unstarted and no handlers
        // attached.
        if (!await Client.ConnectAsync(data.Ip, data.Port, _services.Settings.Settings.PlayerName, TimeSpan.FromSeconds(10)))
        {
            SetStatus(EVoiceStatus.Disconnected);
            return;
        }

        // Removing a handler that was never added does nothing, so Disconnect works whether or not
        // this point was reached.
        _audio.PropertyChanged += OnAudioChanged;
        _services.HotKeys.ActionChanged += OnHotKey;
        try
        {
            // Preprocessors come from the ids chosen now. A device error is shown as a message,
            // and the session still reports Connected.
            Pipeline.Preprocessors.AddRange(Preprocessors.Create(_audio));
            Pipeline.Start();
        }
        catch (Exception e) when (e is InvalidOperationException or SoundFlow.Backends.MiniAudio.MiniaudioException)
        {
            Message.Avalonia.Controls.MessageHost.Show(e.Message);
        }

        SetStatus(EVoiceStatus.Connected);
    }

    public void Disconnect()
    {
        _audio.PropertyChanged -= OnAudioChanged;
        _services.HotKeys.ActionChanged -= OnHotKey;
        Pipeline.Stop();
        Client.Disconnect();
    }

    public void Dispose()
    {
        // Disconnects first, so handlers are gone and the pipeline is stopped before its resources
        // and the client are freed.
        Disconnect();
        Pipeline.Dispose();
        Client.Dispose();
    }

    private void OnDisconnected(object? sender, Context.DisconnectedEventArgs e)
    {
        DisconnectReason = e;
        Pipeline.Stop();
        SetStatus(EVoiceStatus.Disconnected);
    }

    /// <summary>
    /// Every audio property change copies all values again.
    /// </summary>
    private void OnAudioChanged(object? sender, PropertyChangedEventArgs e) => _audio.CopyTo(VoiceSettings);

    private void OnHotKey(HotKeyAction action, bool pressed)
    {
        switch (action)
        {
            // Mute and Deafen toggle on key down only; their key up still raises StatusChanged but
            // changes nothing else.
            case HotKeyAction.Mute when pressed:
                Client.ToggleMute();
                break;
            case HotKeyAction.Deafen when pressed:
                Client.ToggleDeafen();
                break;
            // Push-to-talk follows the key: it is held while the key is down.
            case HotKeyAction.PushToTalk:
                Pipeline.PushToTalkHeld = pressed;
                break;
        }

        StatusChanged?.Invoke();
    }

    private void SetStatus(EVoiceStatus status)
    {
        Status = status;
        StatusChanged?.Invoke();
    }
}
