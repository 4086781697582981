/*
 * Holds the scan status card's display values and flags and raises PropertyChanged on each change
 * so bindings refresh. Each setter ignores an unchanged value; otherwise it appends a line with
 * timestamp, thread id, old and new value to a temp-folder log, then stores the value and
 * notifies. IsScanActive is derived and reads false while ConsentPending is set, so a
 * ConsentPending change also notifies IsScanActive.
 */
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;

namespace ZendeRia.Models;

// Backs the scan status card. Every value change is logged with the thread id to a
// diagnostic file in the temp folder.
public class StatusCardViewModel : INotifyPropertyChanged
{
    /// <summary>
    /// Static and built from a fixed file name, so every instance in every process appends to this
    /// one file.
    /// </summary>
    private static readonly string _diagPath = Path.Combine(Path.GetTempPath(), "Assistant_State_Debug.log");
    private static readonly object _diagLock = new object();

    /// <summary>
    /// Any exception from formatting or file access is swallowed, so a failed log write never stops
    /// the setter from storing the value and notifying.
    /// </summary>
    private static void DiagVM(string prop, string oldVal, string newVal)
    {
        try
        {
            var line = $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff}][Thread:{Thread.CurrentThread.ManagedThreadId}][ASSISTANT] PropertyChanged fired:\n" +
                       $"  Property = {prop}\n" +
                       $"  Old Value = {oldVal}\n" +
                       $"  New Value = {newVal}\r\n";
            lock (_diagLock)
            {
                // The file is opened in append mode on each call; FileShare.ReadWrite lets other
                // open handles coexist with this one.
                using var fs = new FileStream(_diagPath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                using var sw = new StreamWriter(fs);
                sw.Write(line);
            }
        }
        catch { }
    }

    private string _target = "—";
    public string Target { get => _target; set { if (_target != value) { DiagVM(nameof(Target), _target, value);   _target = value;   Notify(nameof(Target)); } } }

    private string _filesFound = "—";
    public string FilesFound { get => _filesFound; set { if (_filesFound != value) { DiagVM(nameof(FilesFound), _filesFound, value);  _filesFound = value; Notify(nameof(FilesFound)); } } }

    private string _progress = "—";
    public string Progress { get => _progress; set { if (_progress != value) { DiagVM(nameof(Progress), _progress, value); _progress = value; Notify(nameof(Progress)); } } }

    private string _scanState = "IDLE";
    public string ScanState { get => _scanState; set { if (_scanState != value) { DiagVM(nameof(ScanState), _scanState, value); _scanState = value; Notify(nameof(ScanState)); } } }

    private bool _consentPending;
    /// <summary>
    /// When true, the scan is reported as inactive while consent is awaited.
    /// </summary>
    public bool ConsentPending { get => _consentPending; set { if (_consentPending != value) { DiagVM(nameof(ConsentPending), _consentPending.ToString(), value.ToString()); _consentPending = value; Notify(nameof(ConsentPending)); Notify(nameof(IsScanActive)); } } }

    /// <summary>
    /// Scan activity combined with consent state.
    /// </summary>
    private bool _isScanActive;
    /// <summary>
    /// The getter masks the stored flag with consent state, but the setter compares against the
    /// stored flag: with _isScanActive true and consent pending, the property reads false, yet
    /// assigning true logs and notifies nothing.
    /// </summary>
    public bool IsScanActive { get => _isScanActive && !_consentPending; set { if (_isScanActive != value) { DiagVM(nameof(IsScanActive), _isScanActive.ToString(), value.ToString()); _isScanActive = value; Notify(nameof(IsScanActive)); } } }

    public event PropertyChangedEventHandler? PropertyChanged;
    private void Notify([CallerMemberName] string? name = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
}
