namespace ZendeRia.Core;

/// <summary>
/// One turn of the AI conversation history, sent as { role, content }. Role is "user" or
/// "assistant".
/// </summary>
public sealed record ConversationTurn(string Role, string Content);
