using System.Text.Json.Serialization;

namespace IxveVio.Core.Telemetry
{
    [JsonSourceGenerationOptions(
        PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase,
        PropertyNameCaseInsensitive = true,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull)]
    [JsonSerializable(typeof(TelemetryEventRequest))]
    [JsonSerializable(typeof(TelemetryDumpRequest))]
    [JsonSerializable(typeof(TelemetryDumpResponse))]
    public sealed partial class TelemetryJsonContext : JsonSerializerContext;
}
