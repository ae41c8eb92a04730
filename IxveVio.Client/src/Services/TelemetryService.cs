using System.Net.Http.Json;
using System.Reflection;
using System.Runtime.InteropServices;
using IxveVio.Core.Telemetry;
using Message.Avalonia.Controls;

namespace IxveVio.Client.Services;

/// <summary>
/// With the user's consent, tells the telemetry address in the settings that the client started,
/// and sends each crash log once, on the start after the crash.
/// </summary>
public sealed class TelemetryService(SettingsService settings)
{
    private static readonly string AppVersion =
        typeof(TelemetryService).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion ?? "";

    /// <summary>
    /// The endpoint's answer to the last crash log sent.
    /// </summary>
    public TelemetryDumpResponse? LastDumpResponse { get; private set; }

    public async Task SendStartAsync()
    {
        if (settings.Settings.TelemetryConsent != true) return;
        try
        {
            using var http = new HttpClient { BaseAddress = new Uri(settings.Settings.TelemetryAddress), Timeout = TimeSpan.FromSeconds(10) };
            await http.PostAsJsonAsync("events", new TelemetryEventRequest
            {
                Event = "start",
                AppVersion = AppVersion,
                Platform = RuntimeInformation.OSDescription,
                Timestamp = DateTimeOffset.UtcNow
            }, TelemetryJsonContext.Default.TelemetryEventRequest);

            var crashLogs = CrashLogs.FolderOf(settings.Folder);
            if (!Directory.Exists(crashLogs)) return;
            foreach (var log in Directory.GetFiles(crashLogs, "*.json"))
            {
                var response = await http.PostAsJsonAsync("dumps", new TelemetryDumpRequest
                {
                    AppVersion = AppVersion,
                    Platform = RuntimeInformation.OSDescription,
                    Dump = await File.ReadAllTextAsync(log)
                }, TelemetryJsonContext.Default.TelemetryDumpRequest);
                response.EnsureSuccessStatusCode();
                LastDumpResponse = await response.Content.ReadFromJsonAsync(TelemetryJsonContext.Default.TelemetryDumpResponse);
                File.Move(log, log + ".sent");
                if (LastDumpResponse?.Message is { } message) MessageHost.Show(message);
            }
        }
        catch (Exception e) when (e is HttpRequestException or TaskCanceledException)
        {
            // Telemetry is best effort: an endpoint that cannot be reached changes nothing.
        }
    }
}
