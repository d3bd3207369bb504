using System.Text.Json;
using System.Text.Json.Serialization;
using Core.Contracts;

namespace Core.Logging;

[JsonSourceGenerationOptions(JsonSerializerDefaults.Web)]
[JsonSerializable(typeof(AppDiagnosticsLogEvent))]
[JsonSerializable(typeof(Dictionary<string, string>))]
internal sealed partial class CoreLoggingJsonContext : JsonSerializerContext;
