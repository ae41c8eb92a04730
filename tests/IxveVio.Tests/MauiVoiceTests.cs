/*
 * Drives the app's MAUI host through the server list, server details and voice pages against a
 * local loopback server, on both the phone and the desktop page sets. ConnectAsync is the shared
 * entry point. It registers one server, pings it, connects, and returns once the voice view model
 * reports the connection, so every test starts on a voice page with a live client. The tests then
 * act through view model commands and check what reaches the server, the other client, the page
 * and the mixed audio.
 */
using CommunityToolkit.Mvvm.Messaging;
using IxveVio.Core;
using IxveVio.Core.Enums;
using IxveVio.Maui.Models;
using IxveVio.Maui.Services;
using IxveVio.Maui.ViewModels;
using IxveVio.Network.Audio;
using IxveVio.Network.Servers;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using SimpleToolkit.Core;
using static IxveVio.Tests.Loopback;
using static IxveVio.Tests.MauiPagesTests;
using DesktopPages = IxveVio.Maui.Views.Desktop;
using MobilePages = IxveVio.Maui.Views.Mobile;

namespace IxveVio.Tests;

/// <summary>
/// The "Program" collection makes xUnit run these tests one at a time together with the other
/// classes in that collection.
/// </summary>
[Collection("Program")]
public class MauiVoiceTests
{
    /// <summary>
    /// Each navigation step is asserted, so a caller only gets a host whose current page is the
    /// voice page and whose status reads "Connected to Loop". The phone flag picks both the device
    /// idiom and the page types that are expected.
    /// </summary>
    private static async Task<(IxveVio.Maui.Example.ExampleHost Host, VoiceViewModel Voice)> ConnectAsync(Loopback loop, bool phone)
    {
        var host = StartHost(phone ? DeviceIdiom.Phone : DeviceIdiom.Desktop);
        var storage = host.Services.GetRequiredService<StorageService>();
        storage.Servers.Add(new ServerModel { Name = "Loop", IP = "127.0.0.1", Port = loop.Port });
        var servers = (ServersViewModel)(await host.OpenAsync("//Servers")).BindingContext;
        await servers.GoToServerCommand.ExecuteAsync(servers.Servers[0]);
        Assert.IsType(phone ? typeof(MobilePages.ServerDetails) : typeof(DesktopPages.ServerDetails), host.Shell.CurrentPage);
        var details = (ServerDetailsViewModel)host.Shell.CurrentPage.BindingContext;
        // The ping runs as a refresh, so awaiting it makes PingDetails final before the check.
        // "Connected clients: 0" shows the host has not joined yet.
        await details.Refreshing;
        Assert.StartsWith("Loop\nHello\nConnected clients: 0", details.PingDetails);

        var started = 0;
        // Counting StartServiceMSG sends lets the assert below prove that the connect command
        // starts the service exactly once.
        WeakReferenceMessenger.Default.Register<StartServiceMSG>(new object(), (_, _) => started++);
        await details.ConnectCommand.ExecuteAsync(null);
        Assert.Equal(1, started);
        Assert.IsType(phone ? typeof(MobilePages.Voice) : typeof(DesktopPages.Voice), host.Shell.CurrentPage);
        Assert.True(await host.Services.GetRequiredService<VCService>().Connecting);
        var voice = (VoiceViewModel)host.Shell.CurrentPage.BindingContext;
        // The status changes after the connection completes, so it is polled rather than read
        // straight away.
        await Until(() => voice.StatusText == "Connected to Loop", "the status");
        return (host, voice);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public async Task ConnectOpensVoiceAndDisconnectGoesBack(bool phone)
    {
        using var loop = new Loopback(new ServerPropertiesStructure { Name = "Loop", Description = "Hello" });
        var (host, voice) = await ConnectAsync(loop, phone);
        // A single client on the server shows that the connect made exactly one connection.
        Assert.Single(loop.Server.ClientManager.Clients);

        var stopped = 0;
        WeakReferenceMessenger.Default.Register<StopServiceMSG>(new object(), (_, _) => stopped++);
        await voice.DisconnectCommand.ExecuteAsync(null);
        Assert.Equal(1, stopped);
        // Besides sending StopServiceMSG once, disconnecting clears the service's client and
        // returns to the details page.
        Assert.Null(host.Services.GetRequiredService<VCService>().VCClient);
        Assert.IsType(phone ? typeof(MobilePages.ServerDetails) : typeof(DesktopPages.ServerDetails), host.Shell.CurrentPage);
        await Until(() => loop.Server.ClientManager.Clients.IsEmpty, "the server to drop the client");
    }

    [Fact]
    public async Task VoicePageShowsParticipantsChannelsAndState()
    {
        using var loop = new Loopback(new ServerPropertiesStructure
        {
            Name = "Loop", Description = "Hello",
            Worlds = [new() { Id = 0, Name = "Lobby" }, new() { Id = 3, Name = "Secret", Password = "pw" }]
        });
        var (host, voice) = await ConnectAsync(loop, false);
        var bob = await loop.ConnectAsync("Bob");
        await Until(() => voice.Participants.Count == 1, "Bob");
        var participant = voice.Participants[0];
        Assert.Equal("Bob", participant.Participant!.Name);
        // Bob's mute is set by his own client and his deafen by the server, so both paths to the
        // participant's flags are covered.
        bob.SetMuted(true);
        loop.ServerSide(bob).SetDeafened(true);
        await Until(() => participant is { IsMuted: true, IsDeafened: true }, "Bob's flags");

        voice.MuteUnmuteCommand.Execute(null);
        voice.DeafenUndeafenCommand.Execute(null);
        await Until(() => voice is { IsMuted: true, IsDeafened: true }, "the own flags");
        var me = loop.Server.ClientManager.Clients.Values.Single(c => c.Name != "Bob");
        await Until(() => bob.Entities[me.ID] is { Muted: true, Deafened: true }, "Bob to see them");
        // Toggling both back leaves this client unmuted and undeafened for the audio check further
        // down.
        voice.MuteUnmuteCommand.Execute(null);
        voice.DeafenUndeafenCommand.Execute(null);

        voice.ShowHideChannelsCommand.Execute(null);
        Assert.True(voice.ShowChannels);
        Assert.Equal(["Lobby", "Secret"], voice.Channels.Select(c => c.Name));
        var secret = voice.Channels[1];
        Assert.True(secret.RequiresPassword);
        // AskPassword answers the password prompt. A wrong answer leaves the channel unjoined and
        // is reported in StatusText.
        voice.AskPassword = _ => Task.FromResult<string?>("wrong");
        await voice.JoinChannelCommand.ExecuteAsync(secret);
        Assert.Equal("Wrong password for Secret.", voice.StatusText);
        Assert.False(secret.Joined);
        voice.AskPassword = _ => Task.FromResult<string?>("pw");
        await voice.JoinChannelCommand.ExecuteAsync(secret);
        Assert.True(secret.Joined);
        // 3 is the Id of the "Secret" world, so the join moved the server's copy of this client
        // there.
        Assert.Equal(3u, me.Position.WorldId);
        // Bob is moved into the same world and both of his flags are cleared before his voice is
        // measured at different volumes.
        loop.ServerSide(bob).Position.WorldId = 3;
        loop.ServerSide(bob).SetDeafened(false);
        bob.SetMuted(false);

        voice.ShowVolumeCommand.Execute(participant);
        Assert.True(voice.ShowParticipantVolume);
        Assert.Same(participant, voice.SelectedParticipant);
        voice.HideVolumeCommand.Execute(null);
        Assert.False(voice.ShowParticipantVolume);

        // The volume (0 to 200 %) applies to Bob's voice.
        var pipeline = host.Services.GetRequiredService<VCService>().Pipeline!;
        pipeline.Stop();
        await Until(() => loop.ServerSide(bob).Entity is { Muted: false, ServerDeafened: false }, "Bob to talk again");
        using var talker = new VoicePipeline(bob, new VoiceSettings());
        // Peak is called once per volume setting, so each reading reflects the participant volume
        // set just before it.
        Task<float> Peak() => PeakOfMixedTone(talker, host.Services.GetRequiredService<VCService>().VCClient!, pipeline, 4, 0.4f);

        participant.Volume = 2f;
        // With no clipper, the loud reading is not capped at full scale. A volume of 2 against 0.5
        // is a factor of 4, so quiet / loud should come out near 0.25, inside 0.2 to 0.3.
        pipeline.Settings.Clipper = EAudioClipper.None;
        var loud = await Peak();
        participant.Volume = 0.5f;
        var quiet = await Peak();
        Assert.InRange(quiet / loud, 0.2f, 0.3f);

        // A kick from the server side must send the page back to server details and turn the kick
        // message into the status text.
        me.Disconnect(EDisconnectReason.Kicked, "Bye");
        await Until(() => host.Shell.CurrentPage is DesktopPages.ServerDetails, "the page to leave");
        Assert.Equal("The server ended the connection: Bye", voice.StatusText);
    }

    [Fact]
    public async Task MobileVoicePageJoinsItsTemplateVolumePopupAndLeaveButton()
    {
        using var loop = new Loopback(new ServerPropertiesStructure { Name = "Loop", Description = "Hello" });
        var (host, voice) = await ConnectAsync(loop, true);
        var page = (MobilePages.Voice)host.Shell.CurrentPage;
        await loop.ConnectAsync("Bob");
        await Until(() => voice.Participants.Count == 1, "Bob");

        // The participants template is built, bound and added as a logical child by hand, so Find
        // reaches its button as it would for a rendered row. Clicking it opens the volume popup
        // for that participant.
        var row = (View)((DataTemplate)page.Resources["ParticipantsTemplate"]).CreateContent();
        row.BindingContext = voice.Participants[0];
        page.Content.AddLogicalChild(row);
        Find<ContentButton>(page).Last().SendClicked();
        Assert.True(voice.ShowParticipantVolume);
        Assert.Same(voice.Participants[0], voice.SelectedParticipant);

        // A 360 by 640 layout pass runs before the leave button's WidthRequest is read, and the
        // check expects 80 at that size.
        page.Layout(new Rect(0, 0, 360, 640));
        Assert.Equal(80, Find<Button>(page).Single(b => b.Command == voice.DisconnectCommand).WidthRequest);
        // The test ends by disconnecting, which the first test shows sends StopServiceMSG and
        // clears the service's client.
        await voice.DisconnectCommand.ExecuteAsync(null);
    }
}
