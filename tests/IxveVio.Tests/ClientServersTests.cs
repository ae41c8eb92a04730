/*
 * Exercises the server-list screens and the voice screen against a real server that Loopback runs
 * on 127.0.0.1. Each test runs inside ClientApp.Run and starts from fresh settings. What is saved
 * is checked by restarting the app and reading its settings back. Progress that arrives over the
 * network is awaited with Until, which polls a condition until it holds or times out.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.VisualTree;
using IxveVio.Client.Models;
using IxveVio.Client.ViewModels;
using IxveVio.Client.ViewModels.Modals;
using IxveVio.Core;
using IxveVio.Network.Audio;
using IxveVio.Network.Clients;
using IxveVio.Network.Servers;
using Message.Avalonia.Controls;
using static IxveVio.Tests.Loopback;
using ClientServer = IxveVio.Client.Models.Settings.Server;

namespace IxveVio.Tests;

[Collection("Program")]
public class ClientServersTests
{
    /// <summary>
    /// Pending dispatcher jobs run first, so messages posted to the UI thread are in the single
    /// message host before its list is read.
    /// </summary>
    private static IReadOnlyList<string> Messages(Window window)
    {
        Dispatcher.UIThread.RunJobs();
        return window.GetVisualDescendants().OfType<MessageHost>().Single().Messages;
    }

    [Fact]
    public void AddServerSavesWhatPassesTheChecks()
    {
        ClientApp.Run(async () =>
        {
            using var loop = new Loopback(new ServerPropertiesStructure { Name = "Loop Server" });
            var (services, main) = ClientApp.StartFresh();
            var window = ClientApp.Show(main);
            var home = main.Content;
            var add = new AddServerViewModel(services);
            services.Navigation.Navigate(add);

            // With no IP set, the first check fails. Then port 70000 fails the 1 to 65535 range
            // check, and neither attempt saves a server.
            await add.AddServerCommand.ExecuteAsync(null);
            Assert.Contains("Enter the server's IP address.", Messages(window));
            add.Server.Ip = "127.0.0.1";
            add.Port = 70000;
            await add.AddServerCommand.ExecuteAsync(null);
            Assert.Contains("The port must be between 1 and 65535.", Messages(window));
            Assert.Empty(services.Settings.Settings.Servers);

            add.Port = loop.Port;
            // Records each IsBusy change. A result of [true, false] proves the command marks
            // itself busy while it queries the server and clears the flag afterwards.
            var busy = new List<bool>();
            add.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName == nameof(add.IsBusy)) busy.Add(add.IsBusy);
            };
            await add.AddServerCommand.ExecuteAsync(null);
            Assert.Equal([true, false], busy);
            Assert.Same(home, main.Content);
            // The saved name is the one the server reports, since nothing was typed into the name
            // field. Restarting reads the settings back from disk.
            var saved = Assert.Single(ClientApp.Restart().Services.Settings.Settings.Servers);
            Assert.Equal(("Loop Server", "127.0.0.1", loop.Port), (saved.Name, saved.Ip, saved.Port));
        });
    }

    [Fact]
    public void EditServerSavesTheChanges()
    {
        ClientApp.Run(async () =>
        {
            using var loop = new Loopback(new ServerPropertiesStructure { Name = "Edited" });
            var (services, _) = ClientApp.StartFresh();
            var server = new ClientServer { Name = "Old", Ip = "127.0.0.2", Port = 1 };
            services.Settings.Settings.Servers.Add(server);
            services.Navigation.Open(new EditServerNavigationData(server));
            var edit = Assert.IsType<EditServerViewModel>(services.Navigation.Current);
            edit.Server.Ip = "127.0.0.1";
            edit.Port = loop.Port;
            await edit.EditServerCommand.ExecuteAsync(null);
            // The name "Old" is replaced by the name the server reports, and the existing entry is
            // changed rather than a second one added.
            Assert.Equal(("Edited", "127.0.0.1", loop.Port), (server.Name, server.Ip, server.Port));
            var saved = Assert.Single(ClientApp.Restart().Services.Settings.Settings.Servers);
            Assert.Equal(("Edited", loop.Port), (saved.Name, saved.Port));
        });
    }

    [Fact]
    public void SelectedServerShowsRefreshesHidesEditsDeletesAndConnects()
    {
        ClientApp.Run(async () =>
        {
            using var loop = new Loopback(new ServerPropertiesStructure { Name = "Loop", Description = "Hello" });
            var (services, main) = ClientApp.StartFresh();
            var window = ClientApp.Show(main);
            var server = new ClientServer { Name = "Loop", Ip = "127.0.0.1", Port = loop.Port };
            services.Settings.Settings.Servers.Add(server);
            // A fresh start opens a modal; closing it lets the simulated click reach the server
            // card.
            services.Navigation.CloseModal();
            Dispatcher.UIThread.RunJobs();
            var card = window.GetVisualDescendants().OfType<Border>().Single(b => b.Classes.Contains("server-card"));
            // Bounds.Center minus Bounds.Position is the card's centre in its own coordinates.
            // TranslatePoint turns that into window coordinates for the mouse down and up.
            var at = card.TranslatePoint(card.Bounds.Center - card.Bounds.Position, window)!.Value;
            window.MouseDown(at, MouseButton.Left);
            window.MouseUp(at, MouseButton.Left);
            var selected = Assert.IsType<SelectedServerViewModel>(main.Content);

            await Until(() => selected.CanConnect, "the server's answer");
            Assert.Equal("Status: online", selected.StatusInfo);
            Assert.Equal(("MOTD: Hello", "Positioning: Server", "Connected clients: 0"),
                (selected.Motd, selected.PositioningType, selected.ConnectedClients));
            Assert.StartsWith("Version: ", selected.Version);
            Assert.StartsWith("Latency: ", selected.Latency);
            // A second client joining should raise the count from 0 to 1 without any action here,
            // so the page refreshes the server's status on its own.
            await loop.ConnectAsync("Bob");
            await Until(() => selected.ConnectedClients == "Connected clients: 1", "the refresh");

            Dispatcher.UIThread.RunJobs();
            var texts = window.GetVisualDescendants().OfType<TextBlock>().Select(t => t.Text).ToList();
            Assert.Contains($": 127.0.0.1:{loop.Port}", texts);
            // With HideServerAddresses set, the address line is masked as "****:****" instead of
            // showing the IP and port.
            services.Settings.Settings.HideServerAddresses = true;
            Dispatcher.UIThread.RunJobs();
            Assert.Contains(": ****:****", window.GetVisualDescendants().OfType<TextBlock>().Select(t => t.Text));

            selected.EditCommand.Execute(null);
            Assert.IsType<EditServerViewModel>(main.Content);
            services.Navigation.GoBack();

            selected.ConnectCommand.Execute(null);
            var voice = Assert.IsType<VoiceViewModel>(main.Content);
            await Until(() => voice.StatusTitle == "Voice.Status.Connected", "the session");
            voice.DisconnectCommand.Execute(null);
            Assert.Same(selected, main.Content);

            selected.DeleteCommand.Execute(null);
            Assert.Empty(ClientApp.Restart().Services.Settings.Settings.Servers);
        });
    }

    [Fact]
    public void VoiceScreenFollowsTheSession()
    {
        ClientApp.Run(async () =>
        {
            // DefaultMaxDistance is 10, so moving the other client to x = 50 later puts it out of
            // range.
            using var loop = new Loopback(new ServerPropertiesStructure { Name = "Loop", DefaultMaxDistance = 10 });
            var (services, main) = ClientApp.StartFresh();
            services.Navigation.Open(new VoiceStartNavigationData("127.0.0.1", loop.Port, "Loop"));
            var voice = Assert.IsType<VoiceViewModel>(main.Content);
            Assert.Equal(("Voice.Status.Connecting", "Loop"), (voice.StatusTitle, voice.StatusDescription));
            await Until(() => voice.StatusTitle == "Voice.Status.Connected", "the session");
            var bob = await loop.ConnectAsync("Bob");
            await Until(() => voice.Entities.Any(e => e.Name == "Bob" && e.Visible), "Bob");
            var me = loop.Server.ClientManager.Clients.Values.Single(c => c.Name != "Bob");
            var bobOnServer = loop.ServerSide(bob);

            // The other client mutes itself, and the server deafens it and moves it 50 units away,
            // past the distance of 10. This client's entry should then show both flags and turn
            // invisible.
            bob.SetMuted(true);
            bobOnServer.SetDeafened(true);
            bobOnServer.Position.Position = new Position3D(50, 0, 0);
            bobOnServer.InvokeInternalPositionUpdate();
            await Until(() => voice.Entities[0] is { Muted: true, ServerDeafened: true, Visible: false }, "Bob's flags");

            // Toggling mute and deafen here must reach the other client, which sees the flags
            // under this client's server-side ID.
            voice.ToggleMuteCommand.Execute(null);
            voice.ToggleDeafenCommand.Execute(null);
            Assert.True(voice.Muted && voice.Deafened);
            await Until(() => bob.Entities[me.ID] is { Muted: true, Deafened: true }, "Bob to see the flags");
            // A mute set by the server on this client shows as ServerMuted, separate from the
            // user's own Muted toggle.
            me.SetMuted(true);
            await Until(() => voice.ServerMuted, "the server's mute");

            me.Titles = "Admin";
            // Titles sent in a player-info packet replace the status title on the voice screen.
            me.Send(new IxveVio.Network.Packets.PlayerInfoPacket { Titles = "Admin" }, LiteNetLib.DeliveryMethod.ReliableOrdered);
            await Until(() => voice.StatusTitle == "Admin", "the title");

            // A kick ends the session as disconnected, with the kick message as the description.
            // Disconnecting from there returns to the home page.
            me.Disconnect(IxveVio.Core.Enums.EDisconnectReason.Kicked, "Bye");
            await Until(() => voice.StatusTitle == "Voice.Status.Disconnected" && voice.StatusDescription == "Bye", "the kick");
            voice.DisconnectCommand.Execute(null);
            Assert.IsType<HomeViewModel>(main.Content);
        });
    }

    [Fact]
    public void EntitySettingsApplyToItsVoice()
    {
        ClientApp.Run(async () =>
        {
            using var loop = new Loopback();
            var (services, main) = ClientApp.StartFresh();
            services.Settings.Settings.AudioSettings.JitterBufferMs = 200;
            services.Navigation.Open(new VoiceStartNavigationData("127.0.0.1", loop.Port));
            var voice = (VoiceViewModel)main.Content!;
            await Until(() => voice.StatusTitle == "Voice.Status.Connected", "the session");
            var bob = await loop.ConnectAsync("Bob");
            await Until(() => voice.Entities.Count == 1, "Bob");

            // Selecting an entity opens its settings modal. That modal's volume and mute apply to
            // this entity's voice in the local mix.
            voice.SelectedEntity = voice.Entities[0];
            var modal = Assert.IsType<EntityDataSettingsViewModel>(main.ModalContent);
            var session = voice.Session;
            // The pipeline's devices are stopped, so frames are mixed only by the MixFrame calls
            // in PeakOfMixedTone. A separate pipeline on the other client's connection sends the
            // tone.
            session.Pipeline.Stop();
            using var talker = new VoicePipeline(bob, new VoiceSettings());
            Task<float> PeakOfNextFrames() => PeakOfMixedTone(talker, session.Client, session.Pipeline, 10, 0.5f);

            // A tone with amplitude 0.5 should mix to a peak near 0.5. Halving the volume should
            // land at 35 to 65 percent of that peak, and muting should give exact silence.
            var full = await PeakOfNextFrames();
            Assert.InRange(full, 0.3f, 0.7f);
            modal.EntityData.Volume = 0.5f;
            Assert.InRange(await PeakOfNextFrames(), full * 0.35f, full * 0.65f);
            modal.EntityData.Muted = true;
            Assert.Equal(0f, await PeakOfNextFrames());
        });
    }

    [Fact]
    public void ConnectingToNoServerEndsDisconnectedWithTheReason()
    {
        ClientApp.Run(async () =>
        {
            var (services, main) = ClientApp.StartFresh();
            // Port 9 is used where no server is expected to answer. The loop polls for up to 15
            // seconds, longer than Until's five-second wait, and the reason must end as
            // Unreachable.
            services.Navigation.Open(new VoiceStartNavigationData("127.0.0.1", 9));
            var voice = (VoiceViewModel)main.Content!;
            var end = DateTime.UtcNow.AddSeconds(15);
            while (voice.StatusTitle != "Voice.Status.Disconnected" && DateTime.UtcNow < end) await Task.Delay(50);
            Assert.Equal(("Voice.Status.Disconnected", "Voice.Reason.Unreachable"), (voice.StatusTitle, voice.StatusDescription));
        });
    }
}
