/*
 * Chat window for the assistant: it binds one session's Messages to ChatList and sends typed or
 * suggested prompts, with that session's history and live screen context, to the AI client. Each
 * command in a reply becomes a permission row whose Allow or Deny completes a task; an allowed
 * command is then written over IPC. Methods called from other threads go through Ui, which runs
 * the action at once on the UI thread or queues it on the Dispatcher. The window also shows scan
 * progress in StatusCard, an expired banner and insight cards, and it slides in and out, showing a
 * small peek window while hidden.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Net.Http;
using System.Text.Json;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using ZendeRia.Core;
using ZendeRia.Helpers;
using ZendeRia.KnowledgeBase;
using ZendeRia.Models;

namespace ZendeRia;

/// <summary>
/// The assistant's chat window. App calls the public methods from the pipe and watcher threads
/// too, so each one hands its UI work to the window's Dispatcher.
/// </summary>
public partial class AssistantWindow : Window
{
    /// <summary>English names of the languages SuggestedPrompt has menus for.</summary>
    private static readonly Dictionary<string, string> LanguageNames = new()
    {
        ["en"] = "English", ["de"] = "German", ["fr"] = "French", ["es"] = "Spanish", ["pt"] = "Portuguese",
        ["it"] = "Italian", ["ja"] = "Japanese", ["ko"] = "Korean", ["zh"] = "Chinese", ["ru"] = "Russian",
        ["nl"] = "Dutch", ["tr"] = "Turkish", ["ar"] = "Arabic", ["pl"] = "Polish",
    };

    /// <summary>
    /// DynamicViewButton shows only for these exact names; the array lookup is case-sensitive, so
    /// "scanning" does not match.
    /// </summary>
    private static readonly string[] ScanningScreens = { "ScanRunning", "Scanning", "ScanningPage" };

    private readonly SessionManager _sessions;
    private readonly AiClient _ai;
    private readonly IpcServer _ipc;
    private readonly LiveRuntimeContextStore _liveRuntime;
    private readonly WindowController _windowController;
    private readonly AssistantInteractionMode _mode;
    private readonly Action<string> _diag;
    private readonly RobotPeekWindow _peek = new();

    /// <summary>
    /// Set only by Show; it names the session whose Messages are bound to ChatList.
    /// </summary>
    private string _sessionId = "";
    /// <summary>
    /// Stays null until SetLanguage receives a code listed in LanguageNames; while null, AskAsync
    /// uses the one-argument BuildVolatileContext.
    /// </summary>
    private string? _languageName;
    /// <summary>
    /// Counts permission rows still waiting for a verdict and drives StatusCard.ConsentPending.
    /// </summary>
    private int _pendingConsents;
    /// <summary>
    /// Once the peek window is closed it cannot be shown again, so ShowPeek stops trying.
    /// </summary>
    private bool _peekClosed;

    public AssistantWindow(SessionManager sessions, AiClient ai, IpcServer ipc, LiveRuntimeContextStore liveRuntime,
        WindowController windowController, AssistantInteractionMode mode, Action<string>? diag = null)
    {
        _sessions = sessions;
        _ai = ai;
        _ipc = ipc;
        _liveRuntime = liveRuntime;
        _windowController = windowController;
        _mode = mode;
        // A null diag becomes a no-op, so every _diag call can skip a null check.
        _diag = diag ?? (_ => { });
        InitializeComponent();
        // XAML bindings reach StatusCard and Prompts through this.
        DataContext = this;
        _peek.OpenRequested += SlideIn;
        _peek.Closed += (_, _) => _peekClosed = true;
    }

    public StatusCardViewModel StatusCard { get; } = new();

    /// <summary>The suggested prompts under the welcome row, in the current language.</summary>
    public ObservableCollection<SuggestedPrompt> Prompts { get; } = new(SuggestedPrompt.ForLanguage("en"));

    /// <summary>
    /// From another thread BeginInvoke only queues the action, so the caller returns before the
    /// action runs.
    /// </summary>
    private void Ui(Action action)
    {
        if (Dispatcher.CheckAccess()) action();
        else Dispatcher.BeginInvoke(action);
    }

    // ── Sessions ──────────────────────────────────────────────────────────

    public void ActivateForSession(string sessionId) => Ui(() =>
    {
        var session = _sessions.Get(sessionId);
        if (session is null) return;
        Show(session);
        SlideIn();
    });

    private void Show(AppSession session)
    {
        _sessionId = session.SessionId;
        // The welcome row is added when a session has no rows; ClearHistory keeps it.
        if (session.Messages.Count == 0)
            session.Messages.Add(new ChatMessage
            {
                Sender = MessageSender.Assistant,
                IsWelcome = true,
                Text = "Hi! I'm your Zentemex AI Assistant. What would you like to recover?"
            });
        // Rebinding ItemsSource switches the visible chat to this session's collection.
        ChatList.ItemsSource = session.Messages;
    }

    /// <summary>The shown session; else the most recent one, else a new one.</summary>
    private AppSession CurrentSession()
    {
        // If no session exists yet, GetOrCreate makes one under a fresh Guid, which raises
        // SessionStarted.
        var session = _sessions.Get(_sessionId)
                      ?? _sessions.MostRecent()
                      ?? _sessions.GetOrCreate(Guid.NewGuid().ToString(), "Zentemex Recover");
        // Show runs only when the session changes, so the list is not rebound needlessly.
        if (session.SessionId != _sessionId) Show(session);
        return session;
    }

    private void AddRow(AppSession session, ChatMessage row)
    {
        session.Messages.Add(row);
        ChatScroll.ScrollToEnd();
    }

    // ── Chat ──────────────────────────────────────────────────────────────

    private void Send_Click(object sender, RoutedEventArgs e) => SendInput();

    private void InputBox_KeyDown(object sender, KeyEventArgs e)
    {
        // Only Enter sends; marking it handled keeps the key from reaching the TextBox.
        if (e.Key != Key.Enter) return;
        e.Handled = true;
        SendInput();
    }

    private void SendInput()
    {
        var text = InputBox.Text;
        InputBox.Clear();
        SendUserMessage(text);
    }

    private async void SendUserMessage(string text)
    {
        // Whitespace-only input is dropped after SendInput has already cleared the box.
        if (string.IsNullOrWhiteSpace(text)) return;
        var session = CurrentSession();
        AddRow(session, new ChatMessage { Sender = MessageSender.User, Text = text });
        await AskAsync(session, text);
    }

    /// <summary>
    /// Sends the prompt with the session's history and live context, shows the reply and asks
    /// for permission for each command in it. Both turns go into the history.
    /// </summary>
    private async Task AskAsync(AppSession session, string prompt)
    {
        // This placeholder row is removed in the finally block, whether the request succeeds or
        // fails.
        var typing = new ChatMessage { Sender = MessageSender.Assistant, IsTyping = true };
        AddRow(session, typing);
        try
        {
            // Refreshes the session's screen context before the snapshot is read.
            _liveRuntime.TrySynchronize(session);
            var (screen, _, data) = session.ScreenContext.Snapshot();
            var live = GarriViaKB.DescribeScreen(screen, data);
            var context = _languageName is null
                ? GarriViaKB.BuildVolatileContext(live)
                : GarriViaKB.BuildVolatileContext(live, _languageName);

            // History is passed before this prompt is appended, and the prompt travels as its own
            // argument.
            var reply = await _ai.SendAsync(GarriViaKB.BuildStaticPrompt(), context, session.History, prompt);

            // Both turns are recorded only after a reply; a failed request leaves History
            // unchanged.
            session.History.Add(new ConversationTurn("user", prompt));
            // A reply with no text is recorded as its described commands, for example
            // "execute_action (action=switch_to_dynamic_view)".
            session.History.Add(new ConversationTurn("assistant",
                reply.Text.Length > 0 ? reply.Text : string.Join("\n", reply.Commands.Select(Describe))));
            if (reply.Text.Length > 0)
                AddRow(session, new ChatMessage { Sender = MessageSender.Assistant, Text = reply.Text });
            // Not awaited, so AskAsync ends while several permission rows wait side by side.
            foreach (var command in reply.Commands)
                _ = RequestPermissionAsync(session, command);
        }
        catch (HttpRequestException ex)
        {
            _diag($"[CHAT] request failed: {ex.Message}");
            // The exception message is shown to the user as an assistant row.
            AddRow(session, new ChatMessage { Sender = MessageSender.Assistant, Text = ex.Message });
        }
        finally
        {
            session.Messages.Remove(typing);
        }
    }

    /// <summary>
    /// Params {action=x, id=3} gives "execute_action (action=x, id=3)"; with null or empty Params
    /// only the command name is returned.
    /// </summary>
    private static string Describe(AssistantCommand command) =>
        command.Params is { Count: > 0 } p
            ? $"{command.Command} ({string.Join(", ", p.Select(kv => $"{kv.Key}={kv.Value}"))})"
            : command.Command;

    // ── Commands and consent ──────────────────────────────────────────────

    private async Task RequestPermissionAsync(AppSession session, AssistantCommand command)
    {
        // PermissionResult is completed by Verdict when the user clicks Allow or Deny on this row.
        var row = new ChatMessage
        {
            Sender = MessageSender.Assistant,
            IsPermissionRequest = true,
            ActionDescription = Describe(command),
            PermissionResult = new TaskCompletionSource<bool>()
        };
        AddRow(session, row);
        // Incrementing first means ConsentPending is true while any request is open.
        StatusCard.ConsentPending = ++_pendingConsents > 0;

        // Waits with no timeout until a button on this row is clicked.
        var allowed = await row.PermissionResult.Task;

        StatusCard.ConsentPending = --_pendingConsents > 0;
        // The command is written to the pipe only when allowed and in InternalActionsOnly mode.
        if (allowed && _mode == AssistantInteractionMode.InternalActionsOnly)
            _ipc.SendCommand(command);
        _diag($"[CONSENT] {row.ActionDescription} allowed={allowed}");

        // The permission row is replaced in place by the outcome; if it is gone, for example after
        // ClearHistory, the outcome is appended instead.
        var index = session.Messages.IndexOf(row);
        var outcome = new ChatMessage
        {
            Sender = MessageSender.Assistant,
            Text = allowed
                ? $"✓ Sent to Zentemex Recover: `{row.ActionDescription}`"
                : $"✗ Denied — nothing was sent: `{row.ActionDescription}`"
        };
        if (index >= 0) session.Messages[index] = outcome;
        else AddRow(session, outcome);
    }

    private void Allow_Click(object sender, RoutedEventArgs e) => Verdict(sender, true);

    private void Deny_Click(object sender, RoutedEventArgs e) => Verdict(sender, false);

    private static void Verdict(object sender, bool allowed)
    {
        // TrySetResult makes a second click on the same row a no-op.
        if ((sender as FrameworkElement)?.DataContext is ChatMessage row)
            row.PermissionResult?.TrySetResult(allowed);
    }

    /// <summary>
    /// Zentemex Recover's answer to a command: sent to the AI as a user turn that is not shown,
    /// and the AI's reply is shown.
    /// </summary>
    public void OnCommandResult(string status, string message) => Ui(async () =>
    {
        // Passed as a prompt, so History gets it as a user turn while no user row is added to the
        // chat.
        await AskAsync(CurrentSession(), $"Tool result: status={status}, message={message}");
    });

    private void Prompt_Click(object sender, RoutedEventArgs e)
    {
        // Clicks on elements whose DataContext is not a SuggestedPrompt are ignored.
        if ((sender as FrameworkElement)?.DataContext is not SuggestedPrompt prompt) return;
        // The "other" prompt only focuses the input box for free text.
        if (prompt.IsOther) InputBox.Focus();
        else SendUserMessage(prompt.Text);
    }

    public void SetLanguage(string code) => Ui(() =>
    {
        // An unknown code sets the name to null, while the prompt list is still rebuilt with
        // ForLanguage(code).
        _languageName = LanguageNames.GetValueOrDefault(code);
        Prompts.Clear();
        foreach (var prompt in SuggestedPrompt.ForLanguage(code))
            Prompts.Add(prompt);
    });

    // ── Licence banner ────────────────────────────────────────────────────

    public void ConfirmActivation(bool isExpired)
    {
        // Runs on the calling thread; both branches marshal their own UI work.
        if (isExpired) SetExpired();
        else ClearExpired();
    }

    public void SetExpired() => Ui(() =>
    {
        MarkdownHelper.SetText(ExpiredText, _ai.BuildExpiredMessage());
        ExpiredBanner.Visibility = Visibility.Visible;
    });

    public void ClearExpired() => Ui(() => ExpiredBanner.Visibility = Visibility.Collapsed);

    // ── Screen and scan status ────────────────────────────────────────────

    public void UpdateStatus(string screen) => Ui(() => ScreenText.Text = screen);

    public void UpdateDynamicViewButton(string screen) => Ui(() =>
        DynamicViewButton.Visibility = ScanningScreens.Contains(screen) ? Visibility.Visible : Visibility.Collapsed);

    /// <summary>
    /// Sent straight to every connected client, without a permission row.
    /// </summary>
    private void DynamicView_Click(object sender, RoutedEventArgs e) =>
        _ipc.SendCommand(new AssistantCommand
        {
            Command = "execute_action",
            Params = new() { ["action"] = "switch_to_dynamic_view" }
        });

    /// <summary>
    /// "Deep" or "Quick" when ScanPhase names one, else scan_type as sent, else "".
    /// </summary>
    public static string DeriveScanPhase(Dictionary<string, JsonElement> data)
    {
        // Deep is tested first, so a phase such as "QuickThenDeep" gives "Deep"; if neither word
        // appears, scan_type is returned unchanged.
        var phase = App.Str(data, "ScanPhase");
        if (phase.Contains("Deep", StringComparison.OrdinalIgnoreCase)) return "Deep";
        if (phase.Contains("Quick", StringComparison.OrdinalIgnoreCase)) return "Quick";
        return App.Str(data, "scan_type");
    }

    public void UpdateScanProgress(int progress, int files, string elapsed, string scanType, string drive,
        bool running, bool completed, bool aborted) => Ui(() =>
    {
        // An empty drive keeps the previous target.
        if (!string.IsNullOrEmpty(drive)) StatusCard.Target = drive;
        // N0 adds group separators by the current culture, for example 12345 becomes "12,345" in
        // en-US.
        StatusCard.FilesFound = files.ToString("N0");
        // Progress 42 with elapsed "01:05" shows "42% · 01:05"; with no elapsed time it shows
        // "42%".
        StatusCard.Progress = string.IsNullOrEmpty(elapsed) ? $"{progress}%" : $"{progress}% · {elapsed}";
        // Priority is aborted, then completed, then running, so an aborted scan reads STOPPED even
        // if completed is also true.
        StatusCard.ScanState = aborted ? "STOPPED"
            : completed ? "COMPLETED"
            : running ? (string.IsNullOrEmpty(scanType) ? "SCANNING" : $"SCANNING ({scanType})")
            : "IDLE";
        // The scan counts as active only while it runs and has neither completed nor been aborted.
        StatusCard.IsScanActive = running && !completed && !aborted;
    });

    // ── Insight cards ─────────────────────────────────────────────────────

    /// <summary>
    /// Adds an insight row. reveal slides the window in; otherwise a hidden window stays hidden
    /// and the peek window shows.
    /// </summary>
    public void AddInsightCard(string icon, string title, string? detail, Brush accent, bool reveal = true) => Ui(() =>
    {
        // The row goes to the current session, which may create or switch to one.
        AddRow(CurrentSession(), new ChatMessage
        {
            Sender = MessageSender.Assistant,
            IsInsightCard = true,
            InsightIcon = icon,
            Text = title,
            InsightDetail = detail ?? "",
            InsightAccentBrush = accent
        });
        // Without reveal, a window that is already visible stays as it is and only gets the new
        // row.
        if (reveal) SlideIn();
        else if (!IsVisible) ShowPeek();
    });

    // ── Showing and hiding ────────────────────────────────────────────────

    public void SlideIn() => Ui(() =>
    {
        // The peek window hides first so both windows are never shown together.
        _peek.Hide();
        _windowController.SlideIn(this);
    });

    private void SlideOut()
    {
        _windowController.SlideOut(this);
        // The peek window replaces the main window as the way back in.
        ShowPeek();
    }

    private void ShowPeek()
    {
        if (_peekClosed) return;
        var area = SystemParameters.WorkArea;
        // Places the peek window in the bottom-right corner of the work area, inset by the same
        // margin WindowController uses.
        _peek.Left = area.Right - _peek.Width - WindowController.Margin;
        _peek.Top = area.Bottom - _peek.Height - WindowController.Margin;
        _peek.Show();
    }

    private void Hide_Click(object sender, RoutedEventArgs e) => SlideOut();

    /// <summary>Closing only hides the window; Exit is on the tray icon.</summary>
    private void Window_Closing(object? sender, CancelEventArgs e)
    {
        // Cancelling keeps the window alive, so its sessions and pending consents survive a close.
        e.Cancel = true;
        SlideOut();
    }
}
