using System.Text.Json.Serialization;

namespace IxveVio.Network.Audio.Effects;

[JsonSourceGenerationOptions(WriteIndented = true)]
[JsonSerializable(typeof(DirectionalEffect), GenerationMode = JsonSourceGenerationMode.Metadata)]
public sealed partial class DirectionalEffectGenerationContext : JsonSerializerContext;
