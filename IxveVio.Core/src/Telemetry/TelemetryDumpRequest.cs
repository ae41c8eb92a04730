/*
 * A telemetry dump upload, tagged with the app version and platform.
 */
namespace IxveVio.Core.Telemetry;

public sealed class TelemetryDumpRequest
{
    public string? AppVersion { get; set; }
    public string? Platform { get; set; }
    public string Dump { get; set; } = string.Empty;
}
