using System.Text.Json.Serialization;

namespace IxveVio.Network.Audio.Effects;

[JsonSourceGenerationOptions(WriteIndented = true)]
[JsonSerializable(typeof(VisibilityEffect), GenerationMode = JsonSourceGenerationMode.Metadata)]
public sealed partial class VisibilityEffectGenerationContext : JsonSerializerContext;
