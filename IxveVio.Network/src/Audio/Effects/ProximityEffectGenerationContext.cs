using System.Text.Json.Serialization;

namespace IxveVio.Network.Audio.Effects;

[JsonSourceGenerationOptions(WriteIndented = true)]
[JsonSerializable(typeof(ProximityEffect), GenerationMode = JsonSourceGenerationMode.Metadata)]
public sealed partial class ProximityEffectGenerationContext : JsonSerializerContext;
