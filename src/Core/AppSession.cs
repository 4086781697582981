using System.Collections.ObjectModel;
using ZendeRia.Models;

namespace ZendeRia.Core;

/// <summary>
/// One conversation with a host application: its screen context, the chat rows shown for it and
/// the AI history. Messages and History are changed on the UI thread only.
/// </summary>
public sealed class AppSession
{
    public AppSession(string sessionId, string appName, string appVersion = "")
    {
        SessionId = sessionId;
        ScreenContext.AppName = appName;
        ScreenContext.AppVersion = appVersion;
    }

    public string SessionId { get; }

    public ScreenContext ScreenContext { get; } = new();

    /// <summary>The chat rows shown in the assistant window for this session.</summary>
    public ObservableCollection<ChatMessage> Messages { get; } = new();

    /// <summary>The turns sent to the AI as history.</summary>
    public List<ConversationTurn> History { get; } = new();

    /// <summary>Empties the AI history and removes the chat rows, except the welcome row.</summary>
    public void ClearHistory()
    {
        foreach (var row in Messages.Where(m => !m.IsWelcome).ToList()) Messages.Remove(row);
        History.Clear();
    }
}
