/*
 * One named telemetry event with the app version, platform and timestamp.
 */
namespace IxveVio.Core.Telemetry;

public sealed class TelemetryEventRequest
{
    public string Event { get; set; } = string.Empty;
    public string? AppVersion { get; set; }
    public string? Platform { get; set; }
    public DateTimeOffset Timestamp { get; set; }
}
