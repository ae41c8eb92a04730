/*
 * Checks the client and server network layer over a loopback server. It covers info requests,
 * clients seeing one another, flags set by the server, visibility by distance and world, kicks,
 * channel passwords and rejected logins. Each test connects real clients and waits for state to
 * arrive instead of reading it at once, because updates travel as packets.
 */
using IxveVio.Core;
using IxveVio.Core.Enums;
using IxveVio.Core.Network;
using IxveVio.Network.Clients;
using IxveVio.Network.Packets;
using IxveVio.Network.Servers;
using LiteNetLib;
using static IxveVio.Tests.Loopback;

namespace IxveVio.Tests;

public class NetworkTests
{
    [Fact]
    public async Task InfoRequestGetsNameDescriptionAndOverrides()
    {
        using var loop = new Loopback(new ServerPropertiesStructure { Name = "Alpha", Description = "First" });
        using var asker = new IxveVioNetworkClient();
        // The info request works without logging in, so the server reports 0 connected clients.
        var info = await asker.RequestInfoAsync("127.0.0.1", loop.Port, Wait);
        Assert.NotNull(info);
        Assert.Equal(("Alpha", "First", 0), (info.Name, info.Description, info.ConnectedClients));

        // The overrides replace the name and description from the properties for any later info
        // requests.
        loop.Server.NameRequest.SetOverride("Beta");
        loop.Server.DescriptionRequest.SetOverride("Second");
        info = await asker.RequestInfoAsync("127.0.0.1", loop.Port, Wait);
        Assert.Equal(("Beta", "Second"), (info!.Name, info.Description));
    }

    [Fact]
    public async Task InfoRequestToSilentPortGivesNull()
    {
        using var asker = new IxveVioNetworkClient();
        // No server listens on port 9 here, so after the 300 ms timeout the request yields null
        // rather than throwing.
        Assert.Null(await asker.RequestInfoAsync("127.0.0.1", 9, TimeSpan.FromMilliseconds(300)));
    }

    [Fact]
    public async Task ClientsSeeEachOtherAndLeaving()
    {
        using var loop = new Loopback();
        var a = await loop.ConnectAsync("Alice");
        var b = await loop.ConnectAsync("Bob");
        await Until(() => a.Entities.Values.Any(e => e.Name == "Bob" && e.Visible), "A to see B");
        await Until(() => b.Entities.Values.Any(e => e.Name == "Alice" && e.Visible), "B to see A");

        // A mute set on the client travels through the server to Bob's copy of Alice.
        a.SetMuted(true);
        await Until(() => b.Entities[a.Id].Muted, "B to see A muted");

        // The TaskCompletionSource captures the Disconnected event so its reason can be awaited
        // with a timeout. A voluntary disconnect reports Left.
        var left = new TaskCompletionSource<Context.DisconnectedEventArgs>();
        a.Disconnected += (_, e) => left.TrySetResult(e);
        a.Disconnect();
        Assert.Equal(EDisconnectReason.Left, (await left.Task.WaitAsync(Wait)).Reason);
        // Bob drops his entry for Alice entirely when she leaves, rather than only hiding it.
        await Until(() => b.Entities.IsEmpty, "A to disappear for B");
    }

    [Fact]
    public async Task ServerFlagsReachBothClientsAndUnPacketsClearThem()
    {
        using var loop = new Loopback();
        var a = await loop.ConnectAsync("Alice");
        var b = await loop.ConnectAsync("Bob");
        // aOnServer is the server's object for Alice. Flags set on it must reach Alice herself and
        // Bob's view of her.
        var aOnServer = loop.ServerSide(a);

        aOnServer.SetMuted(true);
        aOnServer.SetDeafened(true);
        await Until(() => a.ServerMuted && a.ServerDeafened, "A's own flags");
        await Until(() => b.Entities.TryGetValue(a.Id, out var e) && e.ServerMuted && e.ServerDeafened, "B to see A's flags");

        // As the unmute and undeafen commands do it.
        aOnServer.Muted = false;
        // The Muted assignment changes the server's copy, and the wait below checks that the
        // packet clears ServerMuted for both Alice and Bob.
        aOnServer.Send(new InvokePlayerUnMutePacket(), DeliveryMethod.ReliableOrdered);
        await Until(() => !a.ServerMuted && !b.Entities[a.Id].ServerMuted, "the mute to clear");
        aOnServer.Deafened = false;
        aOnServer.Send(new InvokePlayerUnDeafenPacket(), DeliveryMethod.ReliableOrdered);
        await Until(() => !a.ServerDeafened && !b.Entities[a.Id].ServerDeafened, "the deafen to clear");
    }

    [Fact]
    public async Task DistanceAndWorldDecideVisibility()
    {
        // With a range of 10, a distance of 20 is out of reach and 5 is within it.
        using var loop = new Loopback(new ServerPropertiesStructure { DefaultMaxDistance = 10 });
        var a = await loop.ConnectAsync("Alice");
        var b = await loop.ConnectAsync("Bob");
        var bOnServer = loop.ServerSide(b);
        await Until(() => a.Entities.TryGetValue(b.Id, out var e) && e.Visible, "B visible");

        bOnServer.Position.Position = new Position3D(20, 0, 0);
        // Each move is followed by InvokeInternalPositionUpdate, which sends the result that the
        // waits then check on the clients.
        bOnServer.InvokeInternalPositionUpdate();
        await Until(() => !a.Entities[b.Id].Visible && !b.Entities[a.Id].Visible, "B out of range");

        bOnServer.Position.Position = new Position3D(5, 0, 0);
        bOnServer.InvokeInternalPositionUpdate();
        await Until(() => a.Entities[b.Id].Visible, "B back in range");

        bOnServer.Position.WorldId = 7;
        bOnServer.InvokeInternalPositionUpdate();
        // Another world hides Bob even at distance 5, while Alice still learns his WorldId.
        await Until(() => !a.Entities[b.Id].Visible && a.Entities[b.Id].WorldId == 7, "B in another world");
    }

    [Fact]
    public async Task KickDisconnectsWithTheReason()
    {
        using var loop = new Loopback();
        var a = await loop.ConnectAsync("Alice");
        var disconnected = new TaskCompletionSource<Context.DisconnectedEventArgs>();
        a.Disconnected += (_, e) => disconnected.TrySetResult(e);

        // A kick from the server side delivers both the reason and the message. The client is then
        // disconnected and the server removes it.
        loop.ServerSide(a).Disconnect(EDisconnectReason.Kicked, "too loud");
        var args = await disconnected.Task.WaitAsync(Wait);
        Assert.Equal((EDisconnectReason.Kicked, "too loud"), (args.Reason, args.Message));
        Assert.False(a.IsConnected);
        await Until(() => loop.Server.ClientManager.Clients.IsEmpty, "the server to drop A");
    }

    [Fact]
    public async Task ChannelJoinChecksThePassword()
    {
        var properties = new ServerPropertiesStructure
        {
            Worlds = [new() { Id = 0, Name = "Lobby" }, new() { Id = 3, Name = "Secret", Password = "pw" }]
        };
        using var loop = new Loopback(properties);
        var a = await loop.ConnectAsync("Alice");
        // Channels follow the worlds list in order. The Secret entry carries "*" rather than its
        // real password.
        Assert.Equal([new Channel("Lobby"), new Channel("Secret", "*")], a.Channels);

        Assert.False(await a.JoinChannelAsync("Secret", "wrong", Wait));
        // A rejected password leaves the client in world 0, and an unknown channel name is refused
        // the same way.
        Assert.Equal(0u, loop.ServerSide(a).Position.WorldId);
        Assert.False(await a.JoinChannelAsync("Nowhere", null, Wait));

        Assert.True(await a.JoinChannelAsync("Secret", "pw", Wait));
        // After a successful join, the client's WorldId changes to the channel's Id of 3.
        await Until(() => a.WorldId == 3, "A to be in world 3");
    }

    [Fact]
    public async Task LoginWithoutNameIsRejected()
    {
        using var loop = new Loopback();
        using var client = new IxveVioNetworkClient();
        var disconnected = new TaskCompletionSource<Context.DisconnectedEventArgs>();
        client.Disconnected += (_, e) => disconnected.TrySetResult(e);
        // An empty name makes the connect fail, and Disconnected is still raised with Rejected as
        // the reason.
        Assert.False(await client.ConnectAsync("127.0.0.1", loop.Port, "", Wait));
        Assert.Equal(EDisconnectReason.Rejected, (await disconnected.Task.WaitAsync(Wait)).Reason);
    }
}
