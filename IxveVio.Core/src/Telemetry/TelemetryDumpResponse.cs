/*
 * The reply to a dump upload: an id and a message.
 */
namespace IxveVio.Core.Telemetry;

public sealed class TelemetryDumpResponse
{
    public string? Id { get; set; }
    public string? Message { get; set; }
}
