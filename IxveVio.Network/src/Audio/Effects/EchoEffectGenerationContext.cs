using System.Text.Json.Serialization;

namespace IxveVio.Network.Audio.Effects;

[JsonSourceGenerationOptions(WriteIndented = true)]
[JsonSerializable(typeof(EchoEffect), GenerationMode = JsonSourceGenerationMode.Metadata)]
public sealed partial class EchoEffectGenerationContext : JsonSerializerContext;
