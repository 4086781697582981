namespace ZendeRia.Models;

/// <summary>Who wrote a chat row.</summary>
public enum MessageSender
{
    User,
    Assistant
}
