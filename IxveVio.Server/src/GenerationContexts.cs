using System.Text.Json.Serialization;
using IxveVio.Core.Diagnostics;
using IxveVio.Network.Servers;

namespace IxveVio.Server.Runtime;

[JsonSourceGenerationOptions(WriteIndented = true)]
[JsonSerializable(typeof(ExceptionLogsStructure), GenerationMode = JsonSourceGenerationMode.Metadata)]
[JsonSerializable(typeof(LegacyExceptionLogsStructure), GenerationMode = JsonSourceGenerationMode.Metadata)]
public sealed partial class CrashLogGenerationContext : JsonSerializerContext;

[JsonSourceGenerationOptions(WriteIndented = true)]
[JsonSerializable(typeof(ServerPropertiesStructure), GenerationMode = JsonSourceGenerationMode.Metadata)]
public sealed partial class ServerPropertiesStructureGenerationContext : JsonSerializerContext;
