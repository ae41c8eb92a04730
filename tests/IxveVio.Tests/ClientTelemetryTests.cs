/*
 * Tests what the client sends to a telemetry endpoint. TelemetryListener records each request on a
 * local HTTP port; Listen picks that port and saves its address into the settings so the next app
 * start reports there. Awaiting the restarted main view model's Telemetry task waits for that
 * start's sending to finish.
 */
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using IxveVio.Client.Services;
using IxveVio.Client.ViewModels.Modals;
using TelemetryEndpoint;

namespace IxveVio.Tests;

[Collection("Program")]
public class ClientTelemetryTests
{
    private static TelemetryListener Listen(AppServices services)
    {
        int port;
        // A TCP listener on port 0 gets a free port from the system, then stops so the HTTP
        // listener can take that port.
        using (var probe = new TcpListener(IPAddress.Loopback, 0))
        {
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
        }

        var listener = new TelemetryListener($"http://127.0.0.1:{port}/");
        services.Settings.Settings.TelemetryAddress = listener.Prefix;
        services.Settings.Save();
        return listener;
    }

    [Fact]
    public void ConsentSendsTheStartEventInTheContextsJson()
    {
        ClientApp.Run(async () =>
        {
            var (services, main) = ClientApp.StartFresh();
            using var listener = Listen(services);
            ((TelemetryConsentViewModel)main.ModalContent!).AcceptCommand.Execute(null);
            // Two start events are awaited. The second one is checked for its fields and for
            // having no null anywhere in its JSON.
            await ClientApp.Restart().Main.Telemetry;

            await Loopback.Until(() => listener.Received.Count(r => r.Path == "events") == 2, "both start events");
            var events = listener.Received.Where(r => r.Path == "events").ToList();
            var json = JsonDocument.Parse(events[1].Body).RootElement;
            Assert.Equal("start", json.GetProperty("event").GetString());
            Assert.True(json.TryGetProperty("appVersion", out _) && json.TryGetProperty("platform", out _) && json.TryGetProperty("timestamp", out _));
            Assert.DoesNotContain("null", events[1].Body);
        });
    }

    [Fact]
    public void DeclineSendsNothing()
    {
        ClientApp.Run(async () =>
        {
            var (services, main) = ClientApp.StartFresh();
            using var listener = Listen(services);
            ((TelemetryConsentViewModel)main.ModalContent!).DeclineCommand.Execute(null);
            await ClientApp.Restart().Main.Telemetry;
            // The short wait gives any late request time to arrive before the listener is checked
            // to be empty.
            await Task.Delay(300);
            Assert.Empty(listener.Received);
        });
    }

    [Fact]
    public void TheStartAfterACrashSendsTheDumpAndReadsTheAnswer()
    {
        ClientApp.Run(async () =>
        {
            var (services, _) = ClientApp.StartFresh();
            services.Settings.Settings.TelemetryConsent = true;
            using var listener = Listen(services);
            // A crash log written before the restart is what the next start sends to the dumps
            // path. The endpoint's answer is kept as LastDumpResponse.
            CrashLogs.Write(services.Settings.Folder, new InvalidOperationException("Crash requested in the advanced settings."));

            var (restarted, main) = ClientApp.Restart();
            await main.Telemetry;
            var dump = JsonDocument.Parse(Assert.Single(listener.Received, r => r.Path == "dumps").Body).RootElement;
            Assert.Contains("Crash requested in the advanced settings.", dump.GetProperty("dump").GetString());
            Assert.Equal("Crash report received.", restarted.Telemetry.LastDumpResponse?.Message);

            // A further restart sends no second dump, so a crash log is sent only once.
            await ClientApp.Restart().Main.Telemetry;
            Assert.Single(listener.Received, r => r.Path == "dumps");
        });
    }
}
