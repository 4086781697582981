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
    /// as "". Progress comes from "progress", else "percent", and carries a "%" when present.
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
            var progress = Text(data, "progress");
            if (progress.Length == 0)
                progress = Text(data, "percent");
            return new LiveScanState(
                progress.Length == 0 ? "" : progress + "%",
                Text(data, "files_found"),
                Text(data, "current_file"),
                Text(data, "scan_speed"),
                Text(data, "scan_status"),
                Text(data, "scan_type"),
                Text(data, "elapsed_time"),
                Text(data, "selected_drive"));
        }

        // Strings as they are; numbers and other values as their raw JSON text.
        private static string Text(Dictionary<string, JsonElement> data, string key)
        {
            if (!data.TryGetValue(key, out var el))
                return "";
            return el.ValueKind == JsonValueKind.String ? el.GetString() ?? "" : el.ToString();
        }
    }
}
