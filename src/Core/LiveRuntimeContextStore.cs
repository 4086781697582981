/*
 * Reads a screen name and a JSON map of runtime values from two files, then merges them into the
 * session's ScreenContext. TrySynchronize drives the work. It calls TryReadSnapshot, rejects
 * snapshots that look older than what the session already holds, rewrites run flags for screens on
 * which a scan or save cannot be running, and then calls UpdateScreen. The Str, Int, Bool and
 * Timestamp helpers read loosely typed JSON values. Str is also used by LiveScanState to build log
 * text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace ZendeRia.Core
{
    /// <summary>
    /// Reads the bounded runtime snapshot (GarriVia_screen.txt +
    /// GarriVia_live_state.json) and synchronises the assistant session's
    /// operational keys.  The runtime owns scan truth; the assistant maintains a
    /// separate session/context store that may lag until read-through.
    /// </summary>
    public sealed class LiveRuntimeContextStore
    {
        private readonly string _screenPath;
        private readonly string _statePath;
        private readonly Action<string> _log;

        public static string DefaultScreenPath =>
            Path.Combine(Path.GetTempPath(), "GarriVia_screen.txt");

        public static string DefaultStatePath =>
            Path.Combine(Path.GetTempPath(), "GarriVia_live_state.json");

        public LiveRuntimeContextStore(
            string? screenPath = null,
            string? statePath = null,
            Action<string>? log = null)
        {
            // Both paths are fixed at construction. The log defaults to a no-op, so later calls
            // need no null check.
            _screenPath = screenPath ?? DefaultScreenPath;
            _statePath = statePath ?? DefaultStatePath;
            _log = log ?? (_ => { });
        }

        /// <summary>
        /// Read the live runtime snapshot and copy operational keys into the
        /// session's ScreenContext.  Returns true when a fresh snapshot was
        /// applied; false on any error or when no snapshot file exists.
        /// </summary>
        public bool TrySynchronize(AppSession session)
        {
            // Any exception, including one raised while updating the session's context, is logged
            // and reported as false rather than thrown to the caller.
            try
            {
                var snapshot = TryReadSnapshot();
                if (snapshot is null)
                    return false;

                var (screen, runtimeData) = snapshot.Value;
                // A snapshot with a screen name but no state data stops here, so a screen file
                // alone does not update the session.
                if (runtimeData is null || runtimeData.Count == 0)
                    return false;

                // This state is built before flag normalisation and is used only for the log line
                // below. It is rebuilt after NormalizeScanFlags because that step may change the
                // values.
                var runtimeState = LiveScanState.From(runtimeData);
                _log($"[LIVE_STORE] Loaded runtime progress={runtimeState.ProgressText} " +
                      $"files_found={runtimeState.FilesFoundText} ts='{Str(runtimeData, "ts")}'");

                // Guard: do not downgrade the assistant's context with an older
                // snapshot from the same (or an unknown) scan_session_id.
                var currentData = session.ScreenContext.Snapshot().Data;
                // Compares against the values the session currently holds, before anything is
                // written to it.
                if (IsStaleRuntimeData(currentData, runtimeData))
                {
                    var currentState = LiveScanState.From(currentData);
                    _log($"[LIVE_STORE] Ignored stale runtime state " +
                          $"progress={runtimeState.ProgressText}; assistant store remains " +
                          $"progress={currentState.ProgressText}");
                    return false;
                }

                // If the screen file is empty, the session's current screen is used, so flag
                // normalisation still runs against a real screen name.
                var targetScreen = !string.IsNullOrWhiteSpace(screen)
                    ? screen
                    : session.ScreenContext.CurrentScreen;

                // Mutates runtimeData in place, so UpdateScreen receives the normalised flags
                // rather than the raw file values.
                NormalizeScanFlags(targetScreen, runtimeData);
                runtimeState = LiveScanState.From(runtimeData);

                session.ScreenContext.UpdateScreen(targetScreen, runtimeData, false);

                _log($"[ASSISTANT_STORE] synchronized " +
                      $"scanProgress={runtimeState.ProgressText} " +
                      $"files_found={runtimeState.FilesFoundText} " +
                      $"current_file='{runtimeState.CurrentFile}' " +
                      $"speed='{runtimeState.ScanSpeed}' " +
                      $"status='{runtimeState.Status}' " +
                      $"type='{runtimeState.ScanType}' " +
                      $"elapsed='{runtimeState.ElapsedTime}' " +
                      $"drive='{runtimeState.SelectedDrive}'");
                return true;
            }
            catch (Exception ex)
            {
                _log($"[LIVE_STORE] TrySynchronize failed ({ex.GetType().Name}): {ex.Message}");
                return false;
            }
        }

        /// <summary>Returns parsed (screen, data) from the runtime snapshot, or null.</summary>
        public (string Screen, Dictionary<string, JsonElement> Data)? TryReadSnapshot()
        {
            try
            {
                // A missing screen file reads as "". The text is trimmed so that stray whitespace
                // or newlines do not break the set lookups during normalisation.
                var screen = File.Exists(_screenPath)
                    ? File.ReadAllText(_screenPath).Trim()
                    : "";

                Dictionary<string, JsonElement>? data = null;
                if (File.Exists(_statePath))
                {
                    var json = File.ReadAllText(_statePath);
                    if (!string.IsNullOrWhiteSpace(json))
                    {
                        // A file containing the JSON literal null deserialises to null data.
                        data = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(
                            json,
                            new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
                    }
                }

                // Null is returned only when both parts are empty. Otherwise either part may be
                // empty, and data may still be null, which TrySynchronize checks for.
                if (string.IsNullOrWhiteSpace(screen) && (data is null || data.Count == 0))
                    return null;

                return (screen, data!);
            }
            catch (Exception ex)
            {
                // IO errors and malformed JSON end up here and return null.
                _log($"[ASSISTANT_STORE] runtime fetch failed: {ex.GetType().Name}: {ex.Message}");
                return null;
            }
        }

        // ---- Stale-state guard ---------------------------------------------

        private static bool IsStaleRuntimeData(
            Dictionary<string, JsonElement> currentData,
            Dictionary<string, JsonElement> runtimeData)
        {
            // A session with no values yet accepts any snapshot.
            if (currentData.Count == 0)
                return false;

            var currentPercent = Int(currentData, "progress") ?? Int(currentData, "percent");
            var runtimePercent = Int(runtimeData, "progress") ?? Int(runtimeData, "percent");
            var currentSessionId = Str(currentData, "scan_session_id");
            var runtimeSessionId = Str(runtimeData, "scan_session_id");

            // A missing id on either side counts as the same session, so the progress and time
            // rules below still apply to snapshots without an id.
            var sameSessionOrUnknown = string.IsNullOrWhiteSpace(currentSessionId)
                                       || string.IsNullOrWhiteSpace(runtimeSessionId)
                                       || string.Equals(currentSessionId, runtimeSessionId,
                                           StringComparison.Ordinal);

            // Example: the session holds progress 60 with scan_running true, and the snapshot from
            // the same session has progress 40, so it is stale. If the session's scan_running is
            // not true, for instance after an idle screen reset it, a lower progress is accepted,
            // so a new scan starting at 0 can replace a finished one.
            if (sameSessionOrUnknown
                && currentPercent.HasValue
                && runtimePercent.HasValue
                && runtimePercent.Value < currentPercent.Value
                && Bool(currentData, "scan_running"))
                return true;

            // The second rule needs no running scan. The snapshot is stale when its ts is earlier
            // and its progress is lower, with a missing percent counting as 0. Example: session ts
            // 10:00:05 at 50, snapshot ts 10:00:02 at 50 is accepted because progress is not
            // lower. An unparsable ts skips this rule.
            var currentTs = Timestamp(currentData);
            var runtimeTs = Timestamp(runtimeData);
            return sameSessionOrUnknown
                   && currentTs.HasValue
                   && runtimeTs.HasValue
                   && runtimeTs.Value < currentTs.Value
                   && (currentPercent ?? 0) > (runtimePercent ?? 0);
        }

        // ---- Dict helpers ---------------------------------------------------

        internal static string Str(Dictionary<string, JsonElement> data, string key)
        {
            if (!data.TryGetValue(key, out var el))
                return "";
            // Non-string values return their raw JSON text. For example, the number 42 gives "42"
            // and true gives "true".
            return el.ValueKind == JsonValueKind.String
                ? el.GetString() ?? ""
                : el.ToString();
        }

        private static int? Int(Dictionary<string, JsonElement> data, string key)
        {
            if (!data.TryGetValue(key, out var el))
                return null;
            // Whole JSON numbers within int range return directly. Everything else goes through
            // int.TryParse of the text, so the string "42" gives 42, while 42.5 or a value beyond
            // int range gives null.
            if (el.ValueKind == JsonValueKind.Number && el.TryGetInt32(out var n))
                return n;
            return int.TryParse(el.ToString(), out var p) ? p : null;
        }

        private static bool Bool(Dictionary<string, JsonElement> data, string key)
        {
            // Only a JSON true counts. The string "true" or a missing key reads as false.
            return data.TryGetValue(key, out var el) && el.ValueKind == JsonValueKind.True;
        }

        private static DateTime? Timestamp(Dictionary<string, JsonElement> data)
        {
            var raw = Str(data, "ts");
            // RoundtripKind keeps a "Z" or an offset in the text. Text without a zone is parsed as
            // Unspecified, and ToUniversalTime then treats it as local time. A null provider uses
            // the current culture.
            return DateTime.TryParse(
                raw,
                null,
                DateTimeStyles.RoundtripKind,
                out var ts)
                ? ts.ToUniversalTime()
                : null;
        }

        // ---- Post-save / cancelled flag normalisation ----------------------

        internal static void NormalizeSaveFlags(
            string screen,
            Dictionary<string, JsonElement> data)
        {
            // Acts only on screens listed in _notRunningSaveScreens, and only when save_running is
            // true.
            if (!_notRunningSaveScreens.Contains(screen))
                return;
            if (!data.TryGetValue("save_running", out var saveRunning)
                || saveRunning.ValueKind != JsonValueKind.True)
                return;

            // Clone detaches the element from its JsonDocument, so the stored value stays valid
            // independently of that document.
            data["save_running"] = JsonDocument.Parse("false").RootElement.Clone();

            var isIdle = screen.Equals(
                    "DriveSelection", StringComparison.OrdinalIgnoreCase)
                || screen.Equals("Home", StringComparison.OrdinalIgnoreCase);

            var cancelled = data.TryGetValue("save_cancelled", out var sc)
                            && sc.ValueKind == JsonValueKind.True;

            // On finishing screens such as RecoveryComplete, completion is inferred unless the
            // save was cancelled. Home and DriveSelection only clear the running flag.
            if (!isIdle && !cancelled)
                data["save_completed"] = JsonDocument.Parse("true").RootElement.Clone();
        }

        /// <summary>
        /// Lookups ignore case. The set covers screens on which no scan can still be running,
        /// including post-scan, recovery and saving screens.
        /// </summary>
        private static readonly HashSet<string> _notRunningScanScreens = new(StringComparer.OrdinalIgnoreCase)
        {
            "DriveSelection", "Home", "ScanAborted",
            "FileExplorer", "TreePage", "QuickScanComplete", "QuickScanCompleted",
            "DeepScanComplete", "DeepScanCompleted", "ScanComplete",
            "RecoveryPathSelection", "SaveDestination",
            "RecoveryRunning", "Saving", "SavingPage",
            "RecoveryComplete", "SavingCompleted", "SavingCompletedPage"
        };

        private static readonly HashSet<string> _notRunningSaveScreens = new(StringComparer.OrdinalIgnoreCase)
        {
            "DriveSelection", "Home", "RecoveryComplete",
            "SavingCompleted", "SavingCompletedPage"
        };

        private static void NormalizeScanFlags(string screen, Dictionary<string, JsonElement> data)
        {
            // Save flags are normalised first, whether or not the screen is in the scan list.
            NormalizeSaveFlags(screen, data);

            if (!_notRunningScanScreens.Contains(screen))
                return;

            var isIdle = screen.Equals("DriveSelection", StringComparison.OrdinalIgnoreCase)
                         || screen.Equals("Home", StringComparison.OrdinalIgnoreCase);

            // Idle screens reset the counters to zero. The session then holds progress 0 with
            // scan_running false, so the stale guard accepts the next scan's snapshot.
            if (isIdle)
            {
                data["scan_running"] = JsonDocument.Parse("false").RootElement.Clone();
                data["progress"] = JsonDocument.Parse("0").RootElement.Clone();
                data["files_found"] = JsonDocument.Parse("0").RootElement.Clone();
                data["scan_aborted"] = JsonDocument.Parse("false").RootElement.Clone();
                data["scan_completed"] = JsonDocument.Parse("false").RootElement.Clone();
                data["scan_status"] = JsonDocument.Parse("\"idle\"").RootElement.Clone();
            }
            else if (data.TryGetValue("scan_running", out var scanRunning)
                     && scanRunning.ValueKind == JsonValueKind.True)
            {
                data["scan_running"] = JsonDocument.Parse("false").RootElement.Clone();
                // ScanAborted also marks scan_aborted true when that key is missing or not already
                // true.
                if (screen.Equals("ScanAborted", StringComparison.OrdinalIgnoreCase)
                    && (!data.TryGetValue("scan_aborted", out var aborted)
                        || aborted.ValueKind != JsonValueKind.True))
                {
                    data["scan_aborted"] = JsonDocument.Parse("true").RootElement.Clone();
                }
            }
        }
    }
}
