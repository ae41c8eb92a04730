using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using IxveVio.Core;
using IxveVio.Core.Enums;
using IxveVio.Core.Network;
using IxveVio.Network.Packets;
using IxveVio.Network.World;
using LiteNetLib;

namespace IxveVio.Network.Clients;

/// <summary>
/// What a server says of itself when asked without joining, with the round trip it took.
/// </summary>
public sealed record ServerInfo(
    string Name,
    string Description,
    string Version,
    EPositioningType PositioningType,
    int ConnectedClients,
    int Latency);

/// <summary>
/// The client side of the protocol: asks servers for their info, joins one with a player name,
/// follows the other entities and the server's view of this client. Events are raised on
/// LiteNetLib's own thread.
/// </summary>
public sealed class IxveVioNetworkClient : IDisposable
{
    private readonly EventBasedLiteNetListener _listener = new();
    private readonly LiteNetManager _manager;
    private readonly ConcurrentDictionary<IPEndPoint, TaskCompletionSource<ServerInfoPacket>> _infoRequests = new();
    private readonly ConcurrentDictionary<string, TaskCompletionSource<bool>> _joins = new();
    private readonly Lock _stateLock = new();
    private TaskCompletionSource<bool>? _handshake;
    private LiteNetPeer? _peer;

    public IxveVioNetworkClient()
    {
        _manager = new LiteNetManager(_listener)
        {
            UnconnectedMessagesEnabled = true,
            UnsyncedEvents = true,
            AutoRecycle = true
        };
        _listener.NetworkReceiveUnconnectedEvent += OnReceiveUnconnected;
        _listener.NetworkReceiveEvent += OnReceive;
        _listener.PeerDisconnectedEvent += OnPeerDisconnected;
    }

    public bool IsConnected { get; private set; }
    public Guid Id { get; private set; }
    public string ServerName { get; private set; } = string.Empty;
    public string ServerDescription { get; private set; } = string.Empty;
    public IReadOnlyList<Channel> Channels { get; private set; } = [];

    /// <summary>
    /// The title the server set for this client.
    /// </summary>
    public string Titles { get; private set; } = string.Empty;

    public bool Muted { get; private set; }
    public bool Deafened { get; private set; }
    public bool ServerMuted { get; private set; }
    public bool ServerDeafened { get; private set; }
    public bool Speaking { get; private set; }
    public uint WorldId { get; private set; }
    public Position3D Position { get; private set; }

    /// <summary>
    /// Voice is full up to MinDistance and falls to nothing at MaxDistance.
    /// </summary>
    public float MinDistance { get; private set; }

    public float MaxDistance { get; private set; }

    /// <summary>
    /// The other entities on the server, by id.
    /// </summary>
    public ConcurrentDictionary<Guid, IxveVioNetworkEntity> Entities { get; } = new();

    /// <summary>
    /// This client's own state, or the server's info, changed.
    /// </summary>
    public event EventHandler? StateChanged;

    public event EventHandler<IxveVioNetworkEntity>? EntityUpdated;
    public event EventHandler<IxveVioNetworkEntity>? EntityRemoved;
    public event EventHandler<Context.DisconnectedEventArgs>? Disconnected;

    /// <summary>
    /// An Opus frame of another entity (its id, the frame).
    /// </summary>
    public event Action<Guid, byte[]>? VoiceReceived;

    /// <summary>
    /// Asks a server for its info without joining; null when it does not answer in time (or its
    /// host name does not resolve).
    /// </summary>
    public async Task<ServerInfo?> RequestInfoAsync(string host, int port, TimeSpan timeout)
    {
        EnsureStarted();
        IPEndPoint endPoint;
        try
        {
            endPoint = NetUtils.MakeEndPoint(host, port);
        }
        catch (SocketException)
        {
            return null;
        }

        var request = _infoRequests.GetOrAdd(endPoint,
            _ => new TaskCompletionSource<ServerInfoPacket>(TaskCreationOptions.RunContinuationsAsynchronously));
        var watch = Stopwatch.StartNew();
        _manager.SendUnconnectedMessage(new InfoRequestPacket().ToWriter(), endPoint);
        try
        {
            var info = await request.Task.WaitAsync(timeout);
            return new ServerInfo(info.Name, info.Description, info.Version, info.PositioningType,
                info.ConnectedClients, (int)watch.ElapsedMilliseconds);
        }
        catch (TimeoutException)
        {
            _infoRequests.TryRemove(endPoint, out _);
            return null;
        }
    }

    /// <summary>
    /// Joins a server; true once the server accepted the client and sent its handshake, false when
    /// the connection ended first (Disconnected tells why) or nothing answered in time.
    /// </summary>
    public async Task<bool> ConnectAsync(string host, int port, string name, TimeSpan timeout)
    {
        EnsureStarted();
        _handshake = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        _peer = _manager.Connect(host, port, new LoginPacket { Name = name }.ToWriter());
        try
        {
            return await _handshake.Task.WaitAsync(timeout);
        }
        catch (TimeoutException)
        {
            Disconnect();
            return false;
        }
    }

    public void SetMuted(bool muted)
    {
        Muted = muted;
        SendState();
    }

    public void SetDeafened(bool deafened)
    {
        Deafened = deafened;
        SendState();
    }

    public void SetSpeaking(bool speaking)
    {
        if (Speaking == speaking) return;
        Speaking = speaking;
        SendState();
    }

    public void SendVoice(byte[] frame)
        => _peer?.Send(new VoicePacket { Data = frame }.ToWriter(), DeliveryMethod.Sequenced);

    public void ToggleMute() => SetMuted(!Muted);

    public void ToggleDeafen() => SetDeafened(!Deafened);

    /// <summary>
    /// Asks to move into a channel's world; false when the server refused (a wrong password).
    /// </summary>
    public async Task<bool> JoinChannelAsync(string name, string? password, TimeSpan timeout)
    {
        var join = _joins.GetOrAdd(name,
            _ => new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously));
        Send(new JoinChannelPacket { Name = name, Password = password ?? string.Empty });
        try
        {
            return await join.Task.WaitAsync(timeout);
        }
        catch (TimeoutException)
        {
            _joins.TryRemove(name, out _);
            return false;
        }
    }

    public void Disconnect()
    {
        if (_peer is not null)
            _manager.DisconnectPeer(_peer);
    }

    /// <summary>
    /// Ends the connection quietly: the server is told, Disconnected is not raised.
    /// </summary>
    public void Dispose() => _manager.Stop(true);

    private void EnsureStarted()
    {
        if (!_manager.IsRunning)
            _manager.Start();
    }

    /// <summary>
    /// Reads the flags and sends them in one step: the UI thread (mute, deafen) and the audio
    /// thread (speaking) both call it, and the last packet sent must hold the latest flags.
    /// </summary>
    private void SendState()
    {
        lock (_stateLock) Send(new PlayerStatePacket { Muted = Muted, Deafened = Deafened, Speaking = Speaking });
    }

    private void Send(IxveVioPacket packet)
        => _peer?.Send(packet.ToWriter(), DeliveryMethod.ReliableOrdered);

    private void OnReceiveUnconnected(IPEndPoint endPoint, NetPacketReader reader, UnconnectedMessageType type)
    {
        if (IxveVioPacket.Read(reader) is ServerInfoPacket info && _infoRequests.TryRemove(endPoint, out var request))
            request.TrySetResult(info);
    }

    private void OnReceive(LiteNetPeer peer, NetPacketReader reader, DeliveryMethod deliveryMethod)
    {
        switch (IxveVioPacket.Read(reader))
        {
            case HandshakeResponsePacket handshake:
                Id = handshake.EntityId;
                MinDistance = handshake.MinDistance;
                MaxDistance = handshake.MaxDistance;
                Channels = handshake.Channels;
                ApplyInfo(handshake);
                IsConnected = true;
                _handshake?.TrySetResult(true);
                break;
            case EntityStatePacket state when state.Id == Id:
                ServerMuted = state.ServerMuted;
                ServerDeafened = state.ServerDeafened;
                WorldId = state.WorldId;
                Position = state.Position;
                StateChanged?.Invoke(this, EventArgs.Empty);
                break;
            case EntityStatePacket state:
                var entity = Entities.GetOrAdd(state.Id, id => new IxveVioNetworkEntity { Id = id });
                entity.Name = state.Name;
                entity.Muted = state.Muted;
                entity.Deafened = state.Deafened;
                entity.ServerMuted = state.ServerMuted;
                entity.ServerDeafened = state.ServerDeafened;
                entity.Speaking = state.Speaking;
                entity.Visible = state.Visible;
                entity.WorldId = state.WorldId;
                entity.Position = state.Position;
                entity.Rotation = state.Rotation;
                EntityUpdated?.Invoke(this, entity);
                break;
            case EntityRemovePacket remove:
                if (Entities.TryRemove(remove.Id, out var removed))
                    EntityRemoved?.Invoke(this, removed);
                break;
            case PlayerInfoPacket info:
                Titles = info.Titles;
                ServerMuted = info.Muted;
                ServerDeafened = info.Deafened;
                MinDistance = info.MinDistance;
                MaxDistance = info.MaxDistance;
                Position = info.Position;
                StateChanged?.Invoke(this, EventArgs.Empty);
                break;
            case InvokePlayerUnMutePacket:
                ServerMuted = false;
                StateChanged?.Invoke(this, EventArgs.Empty);
                break;
            case InvokePlayerUnDeafenPacket:
                ServerDeafened = false;
                ServerMuted = false;
                StateChanged?.Invoke(this, EventArgs.Empty);
                break;
            case JoinChannelResponsePacket response:
                if (_joins.TryRemove(response.Name, out var join))
                    join.TrySetResult(response.Success);
                break;
            case VoicePacket voice:
                VoiceReceived?.Invoke(voice.SenderId, voice.Data);
                break;
            case GenericCallbackMessage { Event: ECallbackMessageEvent.UpdateServerInfo }:
                _ = RefreshInfoAsync(peer);
                break;
        }
    }

    private async Task RefreshInfoAsync(IPEndPoint server)
    {
        var info = await RequestInfoAsync(server.Address.ToString(), server.Port, TimeSpan.FromSeconds(5));
        if (info is null) return;
        ServerName = info.Name;
        ServerDescription = info.Description;
        StateChanged?.Invoke(this, EventArgs.Empty);
    }

    private void ApplyInfo(ServerInfoPacket info)
    {
        ServerName = info.Name;
        ServerDescription = info.Description;
        StateChanged?.Invoke(this, EventArgs.Empty);
    }

    private void OnPeerDisconnected(LiteNetPeer peer, DisconnectInfo info)
    {
        if (peer != _peer) return;
        _peer = null;
        IsConnected = false;
        Entities.Clear();
        _handshake?.TrySetResult(false);
        var args = info.AdditionalData is { AvailableBytes: > 0 } data && IxveVioPacket.Read(data) is DisconnectPacket packet
            ? new Context.DisconnectedEventArgs(packet.Reason, packet.Message)
            : new Context.DisconnectedEventArgs(info.Reason switch
            {
                DisconnectReason.DisconnectPeerCalled => EDisconnectReason.Left,
                DisconnectReason.ConnectionRejected => EDisconnectReason.Rejected,
                DisconnectReason.ConnectionFailed or DisconnectReason.HostUnreachable or
                    DisconnectReason.NetworkUnreachable or DisconnectReason.UnknownHost => EDisconnectReason.Unreachable,
                _ => EDisconnectReason.ConnectionLost
            }, null);
        Disconnected?.Invoke(this, args);
    }
}
