/*
 * Keeps a machine-wide product count under HKLM and a per-user logon Run entry for the running
 * executable. Register raises the count and writes the entry, while Unregister lowers it and
 * removes the entry only once the count reaches zero.
 */
using Microsoft.Win32;

namespace ZendeRia;

static class AutoStart
{
    const string RunKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
    const string AppName = "ZendeRia";
    const string CountKey = @"SOFTWARE\Zentemex\Assistant";

    // ─── 註冊/取消註冊 ─────────────────────────────────

    public static void Register()
    {
        using var countKey = Registry.LocalMachine.CreateSubKey(CountKey);
        if (countKey == null) return;
        // A missing value reads as 0, so the first Register stores 1.
        int count = (int)(countKey.GetValue("ProductCount", 0) ?? 0);
        countKey.SetValue("ProductCount", count + 1);

        // Start at logon for the current user, the same key that Unregister deletes.
        using var runKey = Registry.CurrentUser.CreateSubKey(RunKey);
        runKey?.SetValue(AppName, $"\"{Environment.ProcessPath}\"");
    }

    public static void Unregister()
    {
        // 減產品計數
        using var countKey = Registry.LocalMachine.CreateSubKey(CountKey);
        if (countKey == null) return;
        // A missing value defaults to 1 and becomes 0, so the entry is removed; a stored 2 becomes
        // 1 and the entry stays.
        int count = (int)(countKey.GetValue("ProductCount", 1) ?? 1) - 1;
        if (count <= 0)
        {
            using var runKey = Registry.CurrentUser.OpenSubKey(RunKey, true);
            runKey?.DeleteValue(AppName, false);
            // Clamps the count at zero rather than storing a negative value.
            countKey.SetValue("ProductCount", 0);
        }
        else
        {
            countKey.SetValue("ProductCount", count);
        }
    }
}
