/*
 * Drives the host-server page from start to finish in one headless app run. The properties text is
 * written to the server's properties file only when it parses as JSON. A reload pulls in edits
 * made to the file directly. The toggle then starts a server, and the test follows its console and
 * a voice session until the server stops.
 */
using System.Net;
using System.Net.Sockets;
using Avalonia.Threading;
using IxveVio.Client.Models;
using IxveVio.Client.ViewModels;
using IxveVio.Client.ViewModels.Home;
using static IxveVio.Tests.Loopback;

namespace IxveVio.Tests;

[Collection("Program")]
public class ClientHostTests
{
    [Fact]
    public void HostServerEditsPropertiesRunsTheServerAndShowsItsConsole()
    {
        ClientApp.Run(async () =>
        {
            var (services, main) = ClientApp.StartFresh();
            var window = ClientApp.Show(main);
            var host = new HostServerViewModel(services);
            Assert.Contains("\"Port\": 9050", host.ServerProperties);

            // Binding a UDP socket to port 0 makes the system pick a free port. The socket closes
            // at the end of the using block, so the hosted server can bind that same port.
            int port;
            using (var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                port = ((IPEndPoint)probe.Client.LocalEndPoint!).Port;
            host.ServerProperties = $$"""{ "Name": "Hosted", "BindAddress": "127.0.0.1", "Port": {{port}} }""";
            Assert.Contains("Hosted", File.ReadAllText(services.ServerHost.PropertiesPath));
            // Text that is not JSON must leave the file unchanged and post a message. RunJobs lets
            // that posted message reach the window's message host before it is read.
            host.ServerProperties = "{ not json";
            Dispatcher.UIThread.RunJobs();
            Assert.Contains("The server properties are not valid JSON and were not saved.",
                Avalonia.VisualTree.VisualExtensions.GetVisualDescendants(window).OfType<Message.Avalonia.Controls.MessageHost>().Single().Messages);
            Assert.Contains("Hosted", File.ReadAllText(services.ServerHost.PropertiesPath));
            File.WriteAllText(services.ServerHost.PropertiesPath, host.ServerProperties.Replace("Hosted", "Reloaded"));
            host.ReloadServerPropertiesCommand.Execute(null);
            Assert.Contains("Reloaded", host.ServerProperties);

            await host.ToggleServerCommand.ExecuteAsync(null);
            Assert.True(host.IsHosting);
            host.OpenConsoleCommand.Execute(null);
            var console = Assert.IsType<HostServerConsoleViewModel>(main.Content);
            await Until(() => console.ConsoleText.Contains("\"Reloaded\" listening on 127.0.0.1:" + port), "the start line");

            // Joining the hosted server from the same client shows that the server accepts voice
            // connections on the chosen port.
            services.Navigation.Open(new VoiceStartNavigationData("127.0.0.1", port));
            var voice = (VoiceViewModel)main.Content!;
            await Until(() => voice.StatusTitle == "Voice.Status.Connected", "the client to join its own server");
            voice.DisconnectCommand.Execute(null);
            console.BackCommand.Execute(null);
            Assert.IsType<HomeViewModel>(main.Content);

            await host.ToggleServerCommand.ExecuteAsync(null);
            Assert.False(host.IsHosting);
            await Until(() => console.ConsoleText.Contains("Server stopped."), "the stop line");
        });
    }
}
