using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace ZendeRia.Core;

internal record ClaudeApiResponse(
    [property: JsonPropertyName("content")] List<ContentBlock> Content,
    [property: JsonPropertyName("stop_reason")] string StopReason,
    [property: JsonPropertyName("usage")] ApiUsage? Usage);
