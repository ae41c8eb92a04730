using System.Text.Json.Serialization;

namespace IxveVio.Network.Audio.Effects;

[JsonSourceGenerationOptions(WriteIndented = true)]
[JsonSerializable(typeof(ProximityMuffleEffect), GenerationMode = JsonSourceGenerationMode.Metadata)]
public sealed partial class ProximityMuffleEffectGenerationContext : JsonSerializerContext;
