using System.Windows.Media;

namespace ZendeRia.Models;

/// <summary>
/// A chat message displayed in the assistant conversation.
/// </summary>
public class ChatMessage
{
    /// <summary>
    /// Set once at construction, so two messages with the same text and time still get distinct
    /// ids.
    /// </summary>
    public string Id { get; } = Guid.NewGuid().ToString();
    /// <summary>
    /// Starts empty rather than null, so bindings never see a null Text.
    /// </summary>
    public string Text { get; set; } = "";
    /// <summary>
    /// Defaults to the enum's zero value until set.
    /// </summary>
    public MessageSender Sender { get; set; }
    /// <summary>
    /// Local time of construction, not UTC, unless the caller overwrites it.
    /// </summary>
    public DateTime Time { get; set; } = DateTime.Now;

    /// <summary>True for the animated "thinking..." placeholder row.</summary>
    public bool IsTyping { get; set; }

    /// <summary>True when this row is the inline permission approval card (Allow/Deny).</summary>
    public bool IsPermissionRequest { get; set; }

    /// <summary>
    /// The permission card's action line.
    /// </summary>
    public string ActionDescription { get; set; } = "";

    /// <summary>Button labels for the permission card (English defaults).</summary>
    public string AllowText { get; set; } = "✓  Allow";
    /// <summary>
    /// Permission rows in other languages must overwrite both labels; nothing here localizes them.
    /// </summary>
    public string DenyText { get; set; } = "✗  Deny";

    /// <summary>
    /// Completed with the user's Allow/Deny verdict so a waiting caller can resume.
    /// Null when no caller waits for the verdict.
    /// </summary>
    public System.Threading.Tasks.TaskCompletionSource<bool>? PermissionResult { get; set; }

    /// <summary>True when this row should be rendered as an inline scan insight card.</summary>
    public bool IsInsightCard { get; set; }

    /// <summary>Glyph shown in the insight card's icon column. Empty when this row is not an insight card.</summary>
    public string InsightIcon { get; set; } = "";

    /// <summary>Left accent bar colour for the insight card. Defaults
    /// to <see cref="InsightAccents.Recommend"/>.</summary>
    public System.Windows.Media.Brush InsightAccentBrush { get; set; } = InsightAccents.Recommend;

    /// <summary>Optional "See more details" payload. Empty when none.</summary>
    public string InsightDetail { get; set; } = "";

    /// <summary>True when the row carries a non-empty <see cref="InsightDetail"/>.</summary>
    public bool HasInsightDetail => !string.IsNullOrEmpty(InsightDetail);

    /// <summary>
    /// Both flags derive from Sender, so they are never true together. A welcome row is not
    /// excluded by IsNormalMessage and counts as real history.
    /// </summary>
    public bool IsUser => Sender == MessageSender.User;
    public bool IsAssistant => Sender == MessageSender.Assistant;

    /// <summary>True for the divider inserted between loaded chat history and the live thread.</summary>
    public bool IsHistoryDivider { get; set; }

    /// <summary>True for the greeting bubble shown on a new conversation.</summary>
    public bool IsWelcome { get; set; }

    /// <summary>True for rows that are real chat history (an actual user prompt or assistant
    /// reply). Typing indicator, permission cards, insight cards and history dividers are
    /// excluded.</summary>
    public bool IsNormalMessage => !IsTyping && !IsPermissionRequest && !IsInsightCard && !IsHistoryDivider;
}
