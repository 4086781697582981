using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Text.Json;

namespace ZendeRia.Core
{
    public readonly record struct LiveCategory(string Name, int Count);

    /// <summary>
    /// FreeSpace is kept as display text, not a number.
    /// </summary>
    public readonly record struct LiveDriveInfo(
        string Letter,
        string Label,
        string Type,
        string Category,
        string FreeSpace,
        bool IsOsDrive);

    /// <summary>
    /// The scan values of a runtime snapshot as display text, for log lines. A missing key reads
    /// as "", another value than a string as its JSON text. Progress comes from "progress", else "percent", and carries a "%" when present.
    /// </summary>
    public sealed record LiveScanState(
        string ProgressText,
        string FilesFoundText,
        string CurrentFile,
        string ScanSpeed,
        string Status,
        string ScanType,
        string ElapsedTime,
        string SelectedDrive)
    {
        public static LiveScanState From(Dictionary<string, JsonElement> data)
        {
            var progress = LiveRuntimeContextStore.Str(data, "progress");
            if (progress.Length == 0)
                progress = LiveRuntimeContextStore.Str(data, "percent");
            return new LiveScanState(
                progress.Length == 0 ? "" : progress + "%",
                LiveRuntimeContextStore.Str(data, "files_found"),
                LiveRuntimeContextStore.Str(data, "current_file"),
                LiveRuntimeContextStore.Str(data, "scan_speed"),
                LiveRuntimeContextStore.Str(data, "scan_status"),
                LiveRuntimeContextStore.Str(data, "scan_type"),
                LiveRuntimeContextStore.Str(data, "elapsed_time"),
                LiveRuntimeContextStore.Str(data, "selected_drive"));
        }
    }
}
