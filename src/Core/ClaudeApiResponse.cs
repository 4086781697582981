/*
 * Records that System.Text.Json fills from a successful reply in SendAsync. A reply holds ordered
 * content blocks, a stop reason and optional usage counts, and the usage can carry a split of
 * cache-write tokens by lifetime.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace ZendeRia.Core;

internal record ClaudeApiResponse(
    [property: JsonPropertyName("content")] List<ContentBlock> Content,
    [property: JsonPropertyName("stop_reason")] string StopReason,
    [property: JsonPropertyName("usage")] ApiUsage? Usage);

/// <summary>
/// One content block of the response: "text" carries Text, "tool_use" carries Name and Input.
/// </summary>
internal record ContentBlock(
    [property: JsonPropertyName("type")] string Type,
    [property: JsonPropertyName("text")] string? Text,
    [property: JsonPropertyName("name")] string? Name,
    [property: JsonPropertyName("input")] Dictionary<string, JsonElement>? Input);

/// <summary>
/// Counts absent from the JSON deserialize as 0, which the logging in SendAsync reports as no cache
/// activity.
/// </summary>
internal record ApiUsage(
    [property: JsonPropertyName("input_tokens")] int InputTokens,
    [property: JsonPropertyName("output_tokens")] int OutputTokens,
    [property: JsonPropertyName("cache_read_input_tokens")] int CacheRead,
    [property: JsonPropertyName("cache_creation_input_tokens")] int CacheWrite,
    [property: JsonPropertyName("cache_creation")] CacheCreationUsage? CacheCreation);

/// <summary>
/// SendAsync reads these only to label a cache write as 1h or 5m.
/// </summary>
internal record CacheCreationUsage(
    [property: JsonPropertyName("ephemeral_5m_input_tokens")] int Ephemeral5m,
    [property: JsonPropertyName("ephemeral_1h_input_tokens")] int Ephemeral1h);
