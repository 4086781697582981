using System;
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
}
