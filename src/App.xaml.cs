/*
 * Boots a WPF companion process that follows a separate recovery application. It first enforces a
 * single running instance and probes a remote AI proxy, exiting if the proxy answers 503. It then
 * builds the session store, IPC server, AI client, process watcher, screen detector, window
 * controller and assistant window, wires their events, and only afterwards starts the listeners.
 * Events from IPC, the process watcher and the fallback screen detector are routed into
 * per-session screen context, activation and expiry state on the AI client, and calls on the
 * assistant window, with screen changes also feeding a throttled hint generator. Teardown runs at
 * most once, whether the tray, an exit message or the host process disappearing asks for it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using ZendeRia.Core;
using ZendeRia.Models;

namespace ZendeRia
{
    /// <summary>
    /// Zentemex AI Assistant — Companion application for Zentemex Recover
    /// 
    /// Architecture:
    /// - IPC Server receives events from Zentemex Recover
    /// - ProcessWatcher monitors for Zentemex Recover startup/shutdown
    /// - ScreenDetector provides fallback screen detection
    /// - SessionManager maintains per-session context
    /// - TrayIconManager provides system tray presence
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Each service stays null until OnStartup builds it; the handlers below use the
        /// null-forgiving operator because WireEvents runs only after every one of these fields has
        /// been assigned.
        /// </summary>
        private IpcServer? _ipc;
        private SessionManager? _sessions;
        private AiClient? _ai;
        private ProcessWatcher? _watcher;
        private ScreenDetector? _screenDetector;
        private LiveRuntimeContextStore? _liveRuntime;
        private WindowController? _windowController;
        private TrayIconManager? _tray;
        private AssistantWindow? _window;

        // Single-instance mutex
        private static Mutex? _instanceMutex;

        // ── Event handling ────────────────────────────────────────────────────
        private readonly Dictionary<string, (string Title, DateTime At)> _lastHints = new();
        /// <summary>
        /// Static path in the user's temp folder, appended to by DiagLog and shared by every caller
        /// in the process.
        /// </summary>
        private static readonly string _diagLog =
            System.IO.Path.Combine(System.IO.Path.GetTempPath(), "ZendeRia_ipc.log");
        /// <summary>
        /// A hint with the same session and the same first 40 characters is not shown again within
        /// 30 seconds; the key is built in ProactiveHint.
        /// </summary>
        private static readonly TimeSpan HintCooldown = TimeSpan.FromSeconds(30);
        /// <summary>
        /// All lifecycle cards of one session share a single 12-second window, so two different
        /// lifecycle tips less than 12 s apart collapse to the first one.
        /// </summary>
        private static readonly TimeSpan LifecycleHintDebounce = TimeSpan.FromSeconds(12);
        /// <summary>
        /// Holds the time of the last lifecycle card that passed the debounce, keyed by session id.
        /// </summary>
        private readonly Dictionary<string, DateTime> _lastLifecycleHint = new();

        /// <summary>
        /// The order matters: exception handlers and logging come first, then the instance and
        /// service checks, then object construction, event wiring, and only then the Start calls.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            // All three unhandled-exception paths are hooked before anything else, so a failure
            // anywhere later in startup is still logged and reported.
            DispatcherUnhandledException += App_DispatcherUnhandledException;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            System.Threading.Tasks.TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;

            CrashLogger.WriteSessionHeader();
            CrashLogger.Log("[Startup] OnStartup entered");

            base.OnStartup(e);

            // The duplicate check comes before any service object is created, so a second copy
            // exits without building an IPC server, watcher or tray icon.
            if (IsAlreadyRunning()) { CrashLogger.Log("[Startup] Already running — shutting down duplicate"); Shutdown(); return; }

            CrashLogger.Log("[Startup] Checking AI service availability");
            // This probe blocks for up to its 4 s timeout; only an explicit 503 from the proxy
            // stops startup.
            if (!IsAiServiceEnabled()) { CrashLogger.Log("[Startup] AI service disabled server-side — exiting"); Shutdown(); return; }

            CrashLogger.Log("[Startup] AI service enabled — continuing startup");

            CrashLogger.Log("[Startup] Creating SessionManager");
            _sessions = new SessionManager();
            CrashLogger.Log("[Startup] SessionManager created");

            CrashLogger.Log("[Startup] Starting IPC server");
            // The server is constructed here but started only after WireEvents, so OnIpcMessage is
            // attached before Start is called.
            try { _ipc = new IpcServer(); CrashLogger.Log("[Startup] IPC server created"); }
            catch (Exception ex) { CrashLogger.Log(ex, "[Startup] IPC server failed"); throw; }

            CrashLogger.Log("[Startup] Creating AiClient");
            _ai = new AiClient();
            // The purchase URL is read without a product hint first; AppStarted reads it again
            // using the app name the host reports, which may select a more specific registry key.
            var earlyBuyUrl = ReadBuyUrlFromRegistry();
            if (!string.IsNullOrWhiteSpace(earlyBuyUrl)) {
                _ai.RenewalUrl = earlyBuyUrl;
                CrashLogger.Log("[Startup] RenewalUrl from registry: " + earlyBuyUrl);
            }
            CrashLogger.Log("[Startup] AiClient created");

            CrashLogger.Log("[Startup] Creating ProcessWatcher");
            _watcher = new ProcessWatcher();
            CrashLogger.Log("[Startup] ProcessWatcher created");

            CrashLogger.Log("[Startup] Creating ScreenDetector");
            _screenDetector = new ScreenDetector();
            CrashLogger.Log("[Startup] ScreenDetector created");

            CrashLogger.Log("[Startup] Initializing LiveRuntimeContextStore");
            // The store gets DiagLog as its logger, so its lines land in the same temp diagnostics
            // file as this class's.
            try { _liveRuntime = new LiveRuntimeContextStore(log: DiagLog); CrashLogger.Log("[Startup] LiveRuntimeContextStore initialized"); }
            catch (Exception ex) { CrashLogger.Log(ex, "[Startup] LiveRuntimeContextStore failed"); throw; }

            CrashLogger.Log("[Startup] Initializing WindowController");
            try { _windowController = new WindowController(); CrashLogger.Log("[Startup] WindowController initialized"); }
            catch (Exception ex) { CrashLogger.Log(ex, "[Startup] WindowController failed"); throw; }

            CrashLogger.Log("[Startup] Creating AssistantWindow");
            // The window shares the same session store, AI client, IPC server, runtime store and
            // window controller instances that the event handlers below update.
            try { _window = new AssistantWindow(_sessions, _ai, _ipc, _liveRuntime, _windowController, AssistantInteractionMode.InternalActionsOnly, diag: DiagLog); CrashLogger.Log("[Startup] AssistantWindow created"); }
            catch (Exception ex) { CrashLogger.Log(ex, "[Startup] AssistantWindow constructor failed"); throw; }

            CrashLogger.Log("[Startup] Creating TrayIconManager");
            // Show slides the assistant window in; Exit goes through the once-only teardown
            // instead of calling Shutdown directly.
            try { _tray = new TrayIconManager(onShow: () => _window!.SlideIn(), onExit: () => ExplicitShutdown()); CrashLogger.Log("[Startup] TrayIconManager created"); }
            catch (Exception ex) { CrashLogger.Log(ex, "[Startup] TrayIconManager failed"); throw; }

            CrashLogger.Log("[Startup] Wiring events");
            // WireEvents needs every service above to be assigned, and it must run before the
            // Start calls below.
            WireEvents();
            CrashLogger.Log("[Startup] Events wired");

            CrashLogger.Log("[Startup] Starting IPC server");
            try { _ipc.Start(); CrashLogger.Log("[Startup] IPC server started"); }
            catch (Exception ex) { CrashLogger.Log(ex, "[Startup] IPC server Start() failed"); throw; }

            CrashLogger.Log("[Startup] Starting ProcessWatcher");
            _watcher.Start();
            CrashLogger.Log("[Startup] Starting ScreenDetector");
            _screenDetector.Start();
            CrashLogger.Log("[Startup] All services started");

            // Command-line flags are handled last, after all services are running; they only
            // register or unregister auto-start and do not end the process.
            HandleCliArgs(e.Args);
            CrashLogger.Log("[Startup] OnStartup completed");
        }

        /// <summary>
        /// Exceptions on the UI thread are logged, reported in the background, and then marked
        /// handled, so the application keeps running afterwards.
        /// </summary>
        private void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            CrashLogger.Log(e.Exception, "DispatcherUnhandledException");
            CrashReporter.SendBackground("DispatcherUnhandledException");
            e.Handled = true;
        }

        /// <summary>
        /// An AppDomain-level exception cannot be marked handled, so the report is sent
        /// synchronously while the process may be terminating; a payload that is not an Exception
        /// is logged by its string form.
        /// </summary>
        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            if (e.ExceptionObject is Exception ex)
                CrashLogger.Log(ex, "AppDomain.UnhandledException" + (e.IsTerminating ? " (process terminating)" : ""));
            else
                CrashLogger.Log($"[FATAL] AppDomain.UnhandledException: non-Exception object: {e.ExceptionObject}");

            CrashReporter.SendSync("AppDomain.UnhandledException");
        }

        /// <summary>
        /// The task fault is logged and reported, then marked as observed so it goes no further.
        /// </summary>
        private static void TaskScheduler_UnobservedTaskException(object sender, System.Threading.Tasks.UnobservedTaskExceptionEventArgs e)
        {
            CrashLogger.Log(e.Exception, "TaskScheduler.UnobservedTaskException");
            CrashReporter.SendBackground("TaskScheduler.UnobservedTaskException");
            e.SetObserved();
        }

        /// <summary>
        /// Connects each event source to exactly one handler: IPC messages, new sessions, process
        /// start and stop, and fallback screen detections.
        /// </summary>
        private void WireEvents()
        {
            _ipc!.MessageReceived   += OnIpcMessage;
            _sessions!.SessionStarted += OnSessionStarted;
            _watcher!.ProcessStarted    += OnZentemexProcessDetected;
            _watcher!.ProcessStopped    += OnZentemexProcessExited;
            _screenDetector!.ScreenDetected += OnScreenDetected;
        }

        // ── Diagnostics ───────────────────────────────────────────────────────
        private static void DiagLog(string line)
        {
            // Writes one timestamped line per call; any I/O exception is swallowed, so logging can
            // never throw into a caller.
            try { System.IO.File.AppendAllText(_diagLog, $"[{DateTime.Now:HH:mm:ss.fff}] {line}\n"); } catch { }
        }

        // ════════════════════════════════════════════════════════════════════════
        // IPC ROUTING
        // ════════════════════════════════════════════════════════════════════════

        private void OnIpcMessage(object? sender, IpcMessage msg)
        {
            DiagLog($"IPC {msg.Event} | session={msg.SessionId[..8]} | screen='{msg.Screen}'");
            // Any event type that has no case below is ignored apart from the log line above.
            switch (msg.Event)
            {
                // Stale sessions are evicted before the lookup, so the announced session id either
                // reuses its live entry or gets a fresh one, which the window then focuses.
                case IpcEventType.AppStarted:
                    _sessions!.EvictStaleSessions();
                    var session = _sessions.GetOrCreate(msg.SessionId, msg.App, msg.Version);
                    _window!.ActivateForSession(session.SessionId);

                    // ── Activation check ──────────────────────────────────
                    // Read activation for the project id sent with the event.
                    if (msg.Data?.TryGetValue("project_id", out var pProj) == true
                        && pProj.ValueKind == JsonValueKind.String)
                    {
                        var projectId = pProj.GetString() ?? "";
                        // Activation is looked up per project id that the host sends with the
                        // AppStarted payload.
                        var activation = ZendeRia.Core.ActivationReader.Read(projectId);

                        // The reader's result replaces the AI client's activation, expiry and
                        // days-remaining state as a whole, and the project id is kept on the
                        // client.
                        _ai!.IsActivated = activation.IsActivated;
                        _ai.IsExpired = activation.IsExpired;
                        _ai.DaysRemaining = activation.DaysRemaining;
                        _ai.ProjectId = projectId;

                        DiagLog($"[ACTIVATION] project='{projectId}' activated={activation.IsActivated} expired={activation.IsExpired} daysRemaining={activation.DaysRemaining}");

                        // This window update is queued through the dispatcher instead of being
                        // called directly.
                        Dispatcher.BeginInvoke(() => _window!.ConfirmActivation(activation.IsExpired));

                        // ── Activation re-check ───────────────────────────
                        // If the user activates while the assistant is already running,
                        // the read at AppStarted returns "not activated". Re-check every
                        // 3s, up to five times, so activation is picked up without
                        // restarting the assistant.
                        if (!activation.IsActivated)
                        {
                            // The project id is copied into its own local for the background loop.
                            var recheckProjectId = projectId;
                            // Nothing awaits this task; it runs on the thread pool, and an
                            // exception inside it would only reach the UnobservedTaskException
                            // handler.
                            _ = Task.Run(async () =>
                            {
                                // Reads happen about 3, 6, 9, 12 and 15 seconds after AppStarted;
                                // if none of them sees activation, the loop ends quietly and the
                                // earlier not-activated state stays.
                                for (int attempt = 0; attempt < 5; attempt++)
                                {
                                    await Task.Delay(3000);
                                    var recheck = ZendeRia.Core.ActivationReader.Read(recheckProjectId);
                                    // Only a positive read is applied, so a later "still not
                                    // activated" result never overwrites anything.
                                    if (recheck.IsActivated)
                                    {
                                        _ai!.IsActivated = recheck.IsActivated;
                                        _ai.IsExpired = recheck.IsExpired;
                                        _ai.DaysRemaining = recheck.DaysRemaining;
                                        DiagLog($"[ACTIVATION] re-check attempt={attempt+1} project='{recheckProjectId}' now activated={recheck.IsActivated} expired={recheck.IsExpired} daysRemaining={recheck.DaysRemaining}");
                                        Dispatcher.BeginInvoke(() => _window!.ConfirmActivation(recheck.IsExpired));
                                        // The first successful read ends the loop, so no further
                                        // reads or confirmations follow.
                                        break;
                                    }
                                }
                            });
                        }
                    }
                    else
                    {
                        // Fallback: no ProjectId from payload
                        var isExpiredFallback = msg.Data?.TryGetValue("is_subscription_expired", out var isExpF) == true
                                                && isExpF.ValueKind == JsonValueKind.True;
                        // Without a project id, only an explicit JSON true changes the expired
                        // state; false or a missing value leaves the client as it was, but the
                        // window is still told the subscription is not expired.
                        if (isExpiredFallback)
                        {
                            _ai!.IsExpired = true;
                        }
                        Dispatcher.BeginInvoke(() => _window!.ConfirmActivation(isExpiredFallback));
                    }

                    // The tray tooltip, the screen detector's IPC mode and the product-specific
                    // purchase URL share one try block, so a failure among them is logged instead
                    // of escaping the IPC handler.
                    try
                    {
                        _tray!.UpdateTooltip("Zentemex AI Assistant");
                        _screenDetector!.SetIpcActive(true);
                        // The host's app name is the registry hint; for example, an app name whose
                        // words all appear in one product key selects that key's BUYURL.
                        var buyUrl = ReadBuyUrlFromRegistry(msg.App);
                        if (!string.IsNullOrWhiteSpace(buyUrl)) {
                            _ai!.RenewalUrl = buyUrl;
                            DiagLog($"[BUYURL] Set from registry for '{msg.App}': {buyUrl}");
                        }
                    }
                    catch (Exception ex) { CrashLogger.Log(ex, "[AppStarted] secondary setup (tray/screen-detector/buyurl) failed"); }
                    break;

                // Screen changes and user actions are handled the same way.
                case IpcEventType.ScreenChanged:
                case IpcEventType.UserAction:
                    // Events for unknown session ids are dropped; on the IPC path, only AppStarted
                    // creates sessions.
                    var screenSession = _sessions!.Get(msg.SessionId);
                    if (screenSession is null) break;
                    // Trace every screen navigation event received by the assistant.
                    try
                    {
                        string stateLog = $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff}][Thread:{System.Threading.Thread.CurrentThread.ManagedThreadId}][ASSISTANT] Screen Navigation received:\n" +
                                          $"  event = {msg.Event}\n" +
                                          $"  screen = '{msg.Screen}'\n" +
                                          $"  session = {msg.SessionId.Substring(0, 8)}\n";
                        // FileShare.ReadWrite lets other readers and writers keep the file open
                        // during this append; any error is swallowed.
                        using var stream = new System.IO.FileStream(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "Zentemex_State_Debug.log"), System.IO.FileMode.Append, System.IO.FileAccess.Write, System.IO.FileShare.ReadWrite);
                        using var writer = new System.IO.StreamWriter(stream);
                        writer.Write(stateLog);
                    }
                    catch { }
                    // DriveSelection and Home mark a new scan cycle, so the chat history is
                    // cleared and the screen context is told to drop its history too.
                    var isFreshScan = msg.Screen is "DriveSelection" or "Home";
                    if (isFreshScan)
                    {
                        Dispatcher.BeginInvoke(() => screenSession.ClearHistory());
                    }
                    // UpdateScreen runs immediately on this thread, while ClearHistory above is
                    // only queued, so the context changes before the chat is cleared.
                    screenSession.ScreenContext.UpdateScreen(msg.Screen, msg.Data, clearHistory: isFreshScan);
                    if (msg.Data?.TryGetValue("is_activated", out var activeVal) == true)
                    {
                        // When the key is present, any kind other than JSON true, including false
                        // or a string, reads as not activated.
                        _ai!.IsActivated = activeVal.ValueKind == JsonValueKind.True;
                    }
                    // Expiry is handled three ways: true sets the expired state; otherwise,
                    // activated true or expired false clears it; a payload with neither signal
                    // leaves it untouched.
                    if (msg.Data?.TryGetValue("is_subscription_expired", out var expiredVal) == true && expiredVal.ValueKind == JsonValueKind.True)
                    {
                        Dispatcher.BeginInvoke(() => _window!.SetExpired());
                    }
                    else if (msg.Data != null)
                    {
                        if ((msg.Data.TryGetValue("is_activated", out var actV) && actV.ValueKind == JsonValueKind.True) ||
                            (msg.Data.TryGetValue("is_subscription_expired", out var deactV) && deactV.ValueKind == JsonValueKind.False))
                        {
                            Dispatcher.BeginInvoke(() => _window!.ClearExpired());
                        }
                    }
                    // These two window calls are made directly, unlike the dispatcher-queued calls
                    // above.
                    _window!.UpdateStatus(msg.Screen);
                    _window.UpdateDynamicViewButton(msg.Screen);
                    // The hint reads the context's ScreenData after the update, not msg.Data
                    // directly.
                    ProactiveHint(screenSession, msg.Screen, screenSession.ScreenContext.ScreenData);
                    break;

                case IpcEventType.ScanProgress:
                    var progSession = _sessions!.Get(msg.SessionId);
                    if (progSession is null) {
                        DiagLog("[STATE_MANAGER] ScanProgress dropped — session " + msg.SessionId[..8] + " not found");
                        break;
                    }
                    // A missing or empty payload is logged and ignored, so no progress update
                    // reaches the context or the window.
                    if (msg.Data is null || msg.Data.Count == 0) {
                        DiagLog("[STATE_MANAGER] ScanProgress dropped — msg.Data is empty");
                        break;
                    }
                    
                    var currentScreen = progSession.ScreenContext.CurrentScreen;
                    // A progress update keeps the current screen name, refreshes only the data,
                    // and never clears history.
                    progSession.ScreenContext.UpdateScreen(currentScreen, msg.Data, clearHistory: false);
                    
                    // Same three-way expiry rule as for screen changes.
                    if (msg.Data.TryGetValue("is_subscription_expired", out var isExpiredProgress) && isExpiredProgress.ValueKind == JsonValueKind.True) {
                        Dispatcher.BeginInvoke(() => _window!.SetExpired());
                    } else if ((msg.Data.TryGetValue("is_activated", out var actProgress) && actProgress.ValueKind == JsonValueKind.True) ||
                               (msg.Data.TryGetValue("is_subscription_expired", out var deactProgress) && deactProgress.ValueKind == JsonValueKind.False)) {
                        Dispatcher.BeginInvoke(() => _window!.ClearExpired());
                    }

                    // Each field falls back when it is missing or has the wrong JSON kind: 0 for
                    // numbers and an empty string for strings.
                    var scanPct     = msg.Data.TryGetValue("progress",      out var p)  && p.ValueKind  == JsonValueKind.Number ? p.GetInt32() : 0;
                    var scanDrive   = msg.Data.TryGetValue("selected_drive",out var sd) && sd.ValueKind == JsonValueKind.String ? sd.GetString() ?? "" : "";
                    var scanType    = AssistantWindow.DeriveScanPhase(msg.Data);
                    var scanFiles   = msg.Data.TryGetValue("files_found",   out var f)  && f.ValueKind  == JsonValueKind.Number ? f.GetInt32()  : 0;
                    var scanElapsed = msg.Data.TryGetValue("elapsed_time",  out var el) && el.ValueKind == JsonValueKind.String ? el.GetString() ?? "" : "";

                    // Phase signals — explicit flags first, then the ScanPhase string.
                    bool scanRunning   = msg.Data.TryGetValue("scan_running",   out var sr) && sr.ValueKind == JsonValueKind.True;
                    // Completion comes from the scan_completed flag or from a ScanPhase string
                    // equal to Completed, ignoring case; for example, {"ScanPhase":"completed"}
                    // with no flag still counts.
                    bool scanCompleted = msg.Data.TryGetValue("scan_completed",  out var sc) && sc.ValueKind == JsonValueKind.True;
                    if (!scanCompleted && msg.Data.TryGetValue("ScanPhase", out var sp) && sp.ValueKind == JsonValueKind.String)
                        if ((sp.GetString() ?? "").Equals("Completed", StringComparison.OrdinalIgnoreCase)) scanCompleted = true;

                    // Aborted is derived the same way, from the scan_aborted flag or a ScanPhase
                    // of Aborted.
                    bool scanAborted = msg.Data.TryGetValue("scan_aborted", out var sa2) && sa2.ValueKind == JsonValueKind.True;
                    if (!scanAborted && msg.Data.TryGetValue("ScanPhase", out var sp2) && sp2.ValueKind == JsonValueKind.String)
                        if ((sp2.GetString() ?? "").Equals("Aborted", StringComparison.OrdinalIgnoreCase)) scanAborted = true;

                    DiagLog($"[STATE_MANAGER] scanProgress -> {scanPct}% drive='{scanDrive}' type='{scanType}' files={scanFiles} completed={scanCompleted} aborted={scanAborted}");
                    DiagLog($"[ASSISTANT_STORE] synchronized scanProgress={scanPct}% context='{currentScreen}'");

                    // Verification log of the deserialized scan state.
                    try
                    {
                        // The logged phase checks Aborted first, then Completed, then Scanning,
                        // then Idle, so a payload flagged both aborted and completed is logged as
                        // Aborted.
                        string stateLog = $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff}][Thread:{System.Threading.Thread.CurrentThread.ManagedThreadId}][ASSISTANT] ScanProgress deserialized:\n" +
                                          $"  Phase = {(scanAborted ? "Aborted" : scanCompleted ? "Completed" : scanRunning ? "Scanning" : "Idle")}\n" +
                                          $"  progress = {scanPct}\n" +
                                          $"  filesFound = {scanFiles}\n" +
                                          $"  drive = '{scanDrive}'\n" +
                                          $"  scanType = '{scanType}'\n" +
                                          $"  isRunning = {scanRunning}\n" +
                                          $"  isCompleted = {scanCompleted}\n" +
                                          $"  isAborted = {scanAborted}\n" +
                                          $"  currentScreen = '{currentScreen}'\n";
                        using var stream = new System.IO.FileStream(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "Zentemex_State_Debug.log"), System.IO.FileMode.Append, System.IO.FileAccess.Write, System.IO.FileShare.ReadWrite);
                        using var writer = new System.IO.StreamWriter(stream);
                        writer.Write(stateLog);
                    }
                    catch { }

                    // Flat one-line trail of each progress update. Best-effort, never throws.
                    try
                    {
                        // On a case-insensitive file system, this path names the same file that
                        // DiagLog writes to.
                        var diagPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "ZendeRia_IPC.log");
                        var diagLine = $"[{DateTime.Now:HH:mm:ss.fff}] " +
                                       $"files_found={scanFiles} progress={scanPct}% " +
                                       $"stype='{scanType}' drive='{scanDrive}' " +
                                       $"running={scanRunning} completed={scanCompleted} aborted={scanAborted}";
                        System.IO.File.AppendAllText(diagPath, diagLine + Environment.NewLine);
                    }
                    catch { }

                    // The phase flags are passed as they are, so when several are true at once,
                    // UpdateScanProgress decides between them.
                    _window!.UpdateScanProgress(scanPct, scanFiles, scanElapsed,
                        scanType, scanDrive, scanRunning, scanCompleted, scanAborted);
                    break;
// Moves the session to a ScanComplete screen and forces the progress display to 100%, not running,
// completed and not aborted, with an empty elapsed time and drive.
case IpcEventType.ScanComplete:
                    var compSession = _sessions!.Get(msg.SessionId);
                    if (compSession is null) break;
                    compSession.ScreenContext.UpdateScreen("ScanComplete", msg.Data);
                    _window!.UpdateDynamicViewButton("ScanComplete");

                    var totalFiles = msg.Data?.TryGetValue("files_found", out var tf) == true && tf.ValueKind == JsonValueKind.Number
                        ? tf.GetInt32() : 0;

                    var compScanType = msg.Data != null ? AssistantWindow.DeriveScanPhase(msg.Data) : "";
                    _window.UpdateScanProgress(100, totalFiles, "", compScanType, "", false, true, false);
                    // N0 groups digits by the current culture; for example, 12345 shows as 12,345
                    // in en-US.
                    _window.AddInsightCard("✅", $"Scan complete — {totalFiles:N0} files found",
                        "Select the files you need and click Recover.",
                        ZendeRia.Models.InsightAccents.Discovery);
                    // With fewer than 10 files, this hint suggests a Deep Scan.
                    ProactiveHint(compSession, "ScanComplete", compSession.ScreenContext.ScreenData);
                    break;

                // No session lookup is done here, so the card appears for any session id.
                case IpcEventType.RecoveryComplete:
                    _window!.AddInsightCard("🎉", "Recovery complete!",
                        "Your files have been saved to the selected destination.",
                        ZendeRia.Models.InsightAccents.Discovery);
                    break;

                case IpcEventType.AppExiting:
                    // Teardown is queued on the dispatcher rather than run inside the IPC handler.
                    Dispatcher.BeginInvoke(() => ExplicitShutdown());
                    break;

                case IpcEventType.ErrorOccurred:
                    // For a string value, ToString returns the text itself; any other kind gives
                    // its raw JSON, and a missing key gives "Unknown error".
                    var errMsg = msg.Data?.TryGetValue("message", out var em) == true ? em.ToString() : "Unknown error";
                    _window!.AddInsightCard("⚠️", errMsg, null, ZendeRia.Models.InsightAccents.Warning);
                    break;

                case IpcEventType.CommandResult:
                    var cmdStatus  = msg.Data?.TryGetValue("status", out var cs) == true && cs.ValueKind == JsonValueKind.String ? cs.GetString() ?? "" : "";
                    var cmdMessage = msg.Data?.TryGetValue("message", out var cm) == true && cm.ValueKind == JsonValueKind.String ? cm.GetString() ?? "" : "";
                    DiagLog($"[COMMAND_RESULT] status='{cmdStatus}' message='{cmdMessage}'");
                    // The status and message are passed even when empty, because both fall back to
                    // "" when missing or not strings.
                    _window!.OnCommandResult(cmdStatus, cmdMessage);
                    break;

                case IpcEventType.LanguageChanged:
                    if (msg.Data != null && msg.Data.TryGetValue("lang_code", out var langEl)
                        && langEl.ValueKind == JsonValueKind.String)
                    {
                        var code = langEl.GetString() ?? "en";
                        DiagLog($"[LANGUAGE] switching UI to '{code}'");
                        // The language switch is applied only when lang_code is a string;
                        // otherwise the event is ignored.
                        Dispatcher.BeginInvoke(() => _window!.SetLanguage(code));
                    }
                    break;
            }
        }

        private void OnSessionStarted(object? sender, AppSession session)
        {
            // Queued on the dispatcher, like the other window calls made from non-UI handlers.
            Dispatcher.BeginInvoke(() => _window!.ActivateForSession(session.SessionId));
        }

        private void OnZentemexProcessDetected(object? sender, ZentemexProcessEventArgs e)
        {
            // The delay runs on the UI thread, and a placeholder session is created only if none
            // exists after it, so a session started by AppStarted or the detector in those 800 ms
            // is kept instead.
            Dispatcher.InvokeAsync(async () =>
            {
                await Task.Delay(800);
                if (_sessions!.MostRecent() is null)
                {
                    // A ".exe" suffix is removed from the process name to form the app name, and
                    // the id is a fresh GUID because no host session id is known.
                    var name = e.ProcessName.Replace(".exe", "");
                    var id   = Guid.NewGuid().ToString();
                    var newSession = _sessions.GetOrCreate(id, name);
                    // AppLaunch is the screen recorded until IPC or the detector reports a real
                    // one.
                    newSession.ScreenContext.UpdateScreen("AppLaunch");
                    _window!.ActivateForSession(id);
                }
            });
        }

        private void OnZentemexProcessExited(object? sender, ZentemexProcessEventArgs e)
        {
            // After an 800 ms wait off the UI thread, the assistant shuts down only if none of the
            // three listed process names still has a live instance, so a second copy that is still
            // running keeps it open.
            Task.Delay(800).ContinueWith(_ =>
            {
                var zentemexRunning = System.Diagnostics.Process
                    .GetProcessesByName("rs-recover")
                    .Concat(System.Diagnostics.Process.GetProcessesByName("GarriVia"))
                    .Concat(System.Diagnostics.Process.GetProcessesByName("GarriViaPro"))
                    .Any(p => !p.HasExited);
                if (!zentemexRunning) Dispatcher.BeginInvoke(() => ExplicitShutdown());
            });
        }

        private void OnScreenDetected(object? sender, ScreenDetectedEventArgs e)
        {
            // Invoke blocks the detector's calling thread until the UI thread has applied the
            // update.
            Dispatcher.Invoke(() =>
            {
                var session = _sessions!.MostRecent();
                // With no session yet, the detection itself starts one under a fixed app name and
                // activates it, with no hint for that first screen.
                if (session is null)
                {
                    var id = Guid.NewGuid().ToString();
                    session = _sessions.GetOrCreate(id, "Zentemex Recover");
                    session.ScreenContext.UpdateScreen(e.Screen, e.Data);
                    _window!.ActivateForSession(id);
                }
                else
                {
                    var prevScreen = session.ScreenContext.CurrentScreen;
                    // Same rule as the IPC path: DriveSelection and Home clear the context
                    // history.
                    var isFresh = e.Screen is "DriveSelection" or "Home";
                    session.ScreenContext.UpdateScreen(e.Screen, e.Data, clearHistory: isFresh);
                    _window!.UpdateStatus(e.Screen);
                    DiagLog($"[ASSISTANT_STORE] synchronized from fallback screen='{e.Screen}' progress={Int(e.Data, "progress")}%");
                    // Here hints fire only when the screen actually changes, unlike the IPC path,
                    // which calls ProactiveHint on every ScreenChanged or UserAction.
                    if (prevScreen != e.Screen)
                    {
                        ProactiveHint(session, e.Screen, session.ScreenContext.ScreenData);
                    }
                }
            });
        }

        // ════════════════════════════════════════════════════════════════════
        // PROACTIVE HINTS
        // ════════════════════════════════════════════════════════════════════

        // The selected_drive from the live state file overrides the last pushed value.
        private static string FreshestSelectedDrive(Dictionary<string, JsonElement>? data)
        {
            // Primary: live_state.json
            try
            {
                // The live state file is read and parsed on every call; a non-empty selected_drive
                // in it wins over the pushed value.
                string liveStatePath = Path.Combine(Path.GetTempPath(), "GarriVia_live_state.json");
                if (File.Exists(liveStatePath))
                {
                    // A missing or unreadable file or malformed JSON is swallowed and falls
                    // through to the pushed data.
                    using var doc = JsonDocument.Parse(File.ReadAllText(liveStatePath));
                    if (doc.RootElement.TryGetProperty("selected_drive", out var liveDrive)
                        && liveDrive.ValueKind == JsonValueKind.String)
                    {
                        string d = liveDrive.GetString() ?? "";
                        // A blank or whitespace-only drive in the file is ignored.
                        if (!string.IsNullOrWhiteSpace(d)) return d;
                    }
                }
            }
            catch { /* best-effort freshness overlay only */ }

            // Fallback: selected_drive from the pushed data
            return Str(data, "selected_drive");
        }

        /// <summary>
        /// Picks at most one card for the screen, then applies two throttles: lifecycle screens
        /// share a per-session 12 s debounce and skip aborted scans, and every hint is deduplicated
        /// by session and its first 40 characters for 30 s.
        /// </summary>
        private void ProactiveHint(AppSession session, string screen,
                                   Dictionary<string, System.Text.Json.JsonElement>? data = null)
        {
            string drive    = FreshestSelectedDrive(data);
            string scanPhase = data is not null ? AssistantWindow.DeriveScanPhase(data) : "";
            // A scan phase starting with Deep selects the Deep Scan wording; any other non-empty
            // phase reads as Quick Scan, and an empty phase as plain Scan.
            bool isSecond   = scanPhase.StartsWith("Deep", StringComparison.OrdinalIgnoreCase);
            int found       = Int(data, "files_found");
            // For example, drive "D:" gives " on drive D:", and an empty drive gives no suffix at
            // all.
            string driveStr = string.IsNullOrEmpty(drive) ? "" : $" on drive {drive}";
            string scanLabel = isSecond ? "Deep Scan" : (string.IsNullOrEmpty(scanPhase) ? "Scan" : "Quick Scan");

            // Arms are tried from top to bottom, so guarded arms must stay above any unguarded arm
            // for the same screen; for example, ScanRunning with no deep phase and no drive gets
            // no hint.
            string? hint = screen switch
            {
                "ConnectingDrive" =>
                    "Tip: Quick Scan runs first; if your files aren't found, Deep Scan starts automatically and searches the whole drive sector by sector.",
                "ScanRunning" when isSecond => DeepScanRunningTip(driveStr, drive, data),
                "ScanRunning" when !string.IsNullOrEmpty(drive) =>
                    $"Quick Scan started{driveStr}. Results usually appear within a few minutes.",
                "DynamicRecoveryView" when isSecond => DeepScanRunningTip(driveStr, drive, data),
                "DynamicRecoveryView" =>
                    $"Quick Scan is running in the background{driveStr}" +
                    (found > 0 ? $" — {found:N0} files found so far, updating in real time." : "."),
                "ScanAborted" => $"The {scanLabel} was stopped{driveStr}. " +
                                 (found > 0
                                    ? $"{found:N0} files are ready to recover. There is no resume — only recover now or start a new scan."
                                    : "No files were found. Start a new scan to try again."),
                "FileExplorer" when found > 0 && !string.IsNullOrEmpty(drive) =>
                    $"{scanLabel} complete{driveStr} — {found:N0} files found. " +
                    "Select the files you need and click Recover.",
                "FileExplorer" when HasFewResults(data) =>
                    "Only a few files found. Consider running a Deep Scan for more thorough results.",
                "ScanComplete" when HasFewResults(data) =>
                    "Scan found only a few files. Consider running a Deep Scan for more results.",
                "RecoveryPathSelection" =>
                    "Important: save to a DIFFERENT drive than " +
                    (string.IsNullOrEmpty(drive) ? "the one you scanned" : drive) + ".",
                _ => null
            };

            // Screens without a matching arm produce no card and touch neither throttle.
            if (hint is null) return;

            // Only these three screens fall under the shared lifecycle debounce.
            bool isLifecycleCard = screen is "ConnectingDrive" or "ScanRunning" or "DynamicRecoveryView";
            if (isLifecycleCard)
            {
                // Exclude aborted scans from positive lifecycle hints.
                if (data != null && data.TryGetValue("scan_aborted", out var aboVal) && aboVal.ValueKind == JsonValueKind.True)
                    return;

                // For example, a ScanRunning tip at t=0 s suppresses a DynamicRecoveryView tip at
                // t=8 s, because both fall in the same 12 s window.
                if (_lastLifecycleHint.TryGetValue(session.SessionId, out var lht) &&
                    DateTime.Now - lht < LifecycleHintDebounce)
                {
                    return;
                }
                // The debounce time is set before the cooldown check below, so a lifecycle hint
                // that the cooldown then blocks still restarts the 12 s window.
                _lastLifecycleHint[session.SessionId] = DateTime.Now;
            }

            // Only the first 40 characters form the key; every Quick Scan background card shares
            // the prefix "Quick Scan is running in the background", so cards differing only in
            // drive or file count count as one for the cooldown.
            var key = session.SessionId + ":" + hint[..Math.Min(hint.Length, 40)];
            if (_lastHints.TryGetValue(key, out var last) && DateTime.Now - last.At < HintCooldown) return;
            // Records the time, so the 30 s cooldown counts from this card.
            _lastHints[key] = (key, DateTime.Now);
            // Hint cards use the Recommend accent and pass false as the final argument, while the
            // other cards in this class omit it.
            _window!.AddInsightCard("💡", hint, null,
                ZendeRia.Models.InsightAccents.Recommend, false);
        }

        /// <summary>
        /// Builds the Deep Scan text; the estimate sentence is added only when DeepScanEstimate
        /// finds the drive's capacity, and otherwise the text runs straight on.
        /// </summary>
        private string DeepScanRunningTip(string driveStr, string drive, Dictionary<string, System.Text.Json.JsonElement>? data = null)
        {
            return "Quick Scan is complete — Deep Scan is now running" + driveStr +
                   ". It searches the entire drive sector by sector, so it can take from a few minutes to several hours, " +
                   "depending on the drive's size and how many files and folders are found." +
                   DeepScanEstimate(drive, data) +
                   " You can click 'Dynamic Recovery View' to browse files while it continues.";
        }

        /// <summary>
        /// Rough Deep Scan duration for the selected drive, from the capacity in its free-space
        /// text at about 2 GB per minute. Empty when the capacity is unknown.
        /// </summary>
        private static string DeepScanEstimate(string driveLetter, Dictionary<string, System.Text.Json.JsonElement>? data)
        {
            // Needs a drive letter and an available_drives array in the payload; anything else
            // yields no estimate.
            if (data == null || string.IsNullOrEmpty(driveLetter)
                || !data.TryGetValue("available_drives", out var drives)
                || drives.ValueKind != System.Text.Json.JsonValueKind.Array) return "";

            double capacityGb = 0;
            // Only the first entry whose letter matches, ignoring case, is examined; the loop
            // breaks after it whether or not a capacity was found.
            foreach (var d in drives.EnumerateArray())
            {
                var letter = d.TryGetProperty("letter", out var lp) ? (lp.GetString() ?? "") : "";
                if (!string.Equals(letter, driveLetter, StringComparison.OrdinalIgnoreCase)) continue;
                var free = d.TryGetProperty("free_space", out var fp) ? (fp.GetString() ?? "") : "";
                // The capacity is the number after "of" followed by TB or GB; for example, "120 GB
                // free of 931.5 GB" gives 931.5, and thousands commas are removed before parsing
                // with the invariant culture.
                var capMatch = System.Text.RegularExpressions.Regex.Match(free, @"of\s+([\d.,]+)\s*(TB|GB)",
                    System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (capMatch.Success && double.TryParse(capMatch.Groups[1].Value.Replace(",", ""), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var cap))
                    capacityGb = cap * (capMatch.Groups[2].Value.Equals("TB", StringComparison.OrdinalIgnoreCase) ? 1024 : 1);
                break;
            }
            // Capacity below 1 GB, including a failed match, yields no estimate.
            if (capacityGb < 1) return "";
            // At 2 GB per minute: 100 GB gives 50 minutes, so "about 50 minutes"; 10 GB gives 5
            // minutes, rounded to 5 and raised to the 10-minute floor.
            var minutes = capacityGb / 2.0;
            var estimate = minutes < 60
                ? $"about {Math.Max(10, Math.Round(minutes / 5) * 5):0} minutes"
                : $"about {Math.Round(minutes / 60):0} hour{(Math.Round(minutes / 60) == 1 ? "" : "s")}";
            return $" For your ~{capacityGb:0} GB drive that's roughly {estimate} (longer with many files or bad sectors).";
        }

        // ════════════════════════════════════════════════════════════════════
        // HELPERS
        // ════════════════════════════════════════════════════════════════════

        internal static string Str(Dictionary<string, System.Text.Json.JsonElement>? d, string key)
            => d?.TryGetValue(key, out var v) == true && v.ValueKind == System.Text.Json.JsonValueKind.String ? v.GetString() ?? "" : "";
        /// <summary>
        /// A null dictionary, a missing key or a non-number kind gives 0; a number that does not
        /// fit an Int32 integer makes GetInt32 throw.
        /// </summary>
        private static int Int(Dictionary<string, System.Text.Json.JsonElement>? d, string key)
            => d?.TryGetValue(key, out var v) == true && v.ValueKind == System.Text.Json.JsonValueKind.Number ? v.GetInt32() : 0;
        /// <summary>
        /// True only for a JSON true value; false, a missing key or any other kind gives false.
        /// </summary>
        private static bool Flag(Dictionary<string, System.Text.Json.JsonElement>? d, string key)
            => d?.TryGetValue(key, out var v) == true && v.ValueKind == System.Text.Json.JsonValueKind.True;

        /// <summary>
        /// Unlike Int, this parses the element's text, so the string "7" counts as well as the
        /// number 7; fewer than 10 is few, and a missing or unparseable value is never few.
        /// </summary>
        private static bool HasFewResults(Dictionary<string, System.Text.Json.JsonElement>? data)
        {
            if (data?.TryGetValue("files_found", out var v) == true && int.TryParse(v.ToString(), out var cnt))
                return cnt < 10;
            return false;
        }

        /// <summary>
        /// Reads BUYURL from HKLM\SOFTWARE\Zentemex Software\[product]\0, preferring the product
        /// whose key name contains every word of the hint, else the first product that has one.
        /// </summary>
        private static string? ReadBuyUrlFromRegistry(string? productHint = null)
        {
            try
            {
                // Opens the vendor key under HKLM read-only; if the key is missing, the result is
                // null.
                using var root = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Zentemex Software");
                if (root is null) return null;
                var subKeys = root.GetSubKeyNames();

                // Collect candidates: sub-key names that match the product hint (if given)
                if (!string.IsNullOrEmpty(productHint))
                {
                    // For example, a two-word hint matches only product keys whose names contain
                    // both words, ignoring case; matching keys are tried in enumeration order, and
                    // the first non-blank BUYURL under the key's \0 subkey wins.
                    var hintWords = productHint.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    foreach (var productName in subKeys)
                    {
                        // Check if ALL words from the hint appear in this key name
                        bool match = hintWords.All(w => productName.Contains(w, StringComparison.OrdinalIgnoreCase));
                        if (!match) continue;
                        // A failure on one product key is swallowed, so the next key is still
                        // tried.
                        try
                        {
                            using var prodKey = root.OpenSubKey(productName + @"\0");
                            var url = prodKey?.GetValue("BUYURL")?.ToString();
                            if (!string.IsNullOrWhiteSpace(url)) return url;
                        }
                        catch { }
                    }
                }

                // Fallback: scan all sub-keys for any BUYURL
                foreach (var productName in subKeys)
                {
                    // The fallback runs when no hint was given or no matching key had a URL, and
                    // returns the first non-blank BUYURL from any product.
                    try
                    {
                        using var prodKey = root.OpenSubKey(productName + @"\0");
                        var url = prodKey?.GetValue("BUYURL")?.ToString();
                        if (!string.IsNullOrWhiteSpace(url)) return url;
                    }
                    catch { }
                }
            }
            catch { }
            // Null means no URL was found or reading the registry failed; the callers then keep
            // the client's current RenewalUrl.
            return null;
        }

        private static bool IsAiServiceEnabled()
        {
            try
            {
                // Synchronous POST of an empty JSON object, which blocks the startup thread for at
                // most 4 seconds.
                using var probeClient = new System.Net.Http.HttpClient();
                probeClient.Timeout = TimeSpan.FromSeconds(4);
                // AiClient.ProxySetting supplies the endpoint, given a default address.
                using var req = new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Post, AiClient.ProxySetting("https://assistant-proxy.example/AIProxy.ashx"));
                req.Content = new System.Net.Http.StringContent("{}", System.Text.Encoding.UTF8, "application/json");
                var resp = probeClient.SendAsync(req).GetAwaiter().GetResult();
                // Any response other than 503, including other error statuses, counts as enabled.
                return resp.StatusCode != System.Net.HttpStatusCode.ServiceUnavailable;
            }
            catch { return true; } // fail-open on network errors
        }

        private static bool IsAlreadyRunning()
        {
            // The named mutex is created already owned; created is false when another process
            // holds the name, and that duplicate's handle is disposed so that only the first
            // instance keeps one.
            _instanceMutex = new Mutex(initiallyOwned: true, "ZendeRia_SingleInstance", out bool created);
            if (!created) { _instanceMutex.Dispose(); _instanceMutex = null; }
            return !created;
        }

        private void HandleCliArgs(string[] args)
        {
            // If both flags are present, --register wins.
            if (args.Contains("--register"))   AutoStart.Register();
            else if (args.Contains("--unregister")) AutoStart.Unregister();
        }

        /// <summary>
        /// Explicit teardown, run once. Each step is independently guarded so one failure
        /// can't skip the rest.
        /// </summary>
        private int _shutdownStarted;

        private void ExplicitShutdown()
        {
            // Interlocked.Exchange makes the check and the set one atomic step, so when the tray,
            // AppExiting and the process-exit path race, only the first call tears down.
            if (Interlocked.Exchange(ref _shutdownStarted, 1) != 0)
            {
                CrashLogger.Log("[Shutdown] ExplicitShutdown ignored - teardown already ran");
                return;
            }
            CrashLogger.Log("[Shutdown] ExplicitShutdown called");
            // The event sources and the tray are disposed first, and the single-instance mutex is
            // released last, just before Shutdown.
            ShutdownStep("ipc",           () => _ipc?.Dispose());
            ShutdownStep("watcher",       () => _watcher?.Dispose());
            ShutdownStep("screenDetector",() => _screenDetector?.Dispose());
            ShutdownStep("tray",          () => _tray?.Dispose());
            // The mutex was acquired on the startup thread and a Mutex is owned per thread, so
            // this release expects to run there; any exception is logged by ShutdownStep and
            // Shutdown still follows.
            ShutdownStep("mutex",         () => { _instanceMutex?.ReleaseMutex(); _instanceMutex?.Dispose(); _instanceMutex = null; });
            // Ends the WPF application after all the guarded steps have run.
            Shutdown();
        }

        /// <summary>
        /// Logs only the exception's type and message and never rethrows, so the next step always
        /// runs.
        /// </summary>
        private static void ShutdownStep(string name, Action step)
        {
            try { step(); }
            catch (Exception ex) { CrashLogger.Log($"[Shutdown] step '{name}' failed: {ex.GetType().Name}: {ex.Message}"); }
        }
    }
}
