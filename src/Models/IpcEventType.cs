namespace ZendeRia.Models;

/// <summary>
/// Event types a host application sends over IPC. Read by member name from the message's
/// "event" field (see <see cref="IpcJsonOptions"/>).
/// </summary>
public enum IpcEventType
{
    AppStarted,
    ScreenChanged,
    UserAction,
    ScanProgress,
    ScanComplete,
    RecoveryComplete,
    AppExiting,
    ErrorOccurred,
    CommandResult,
    LanguageChanged
}
