using System.Runtime.CompilerServices;

namespace ZendeRia.Tests;

/// <summary>
/// Points the application-data folders (XDG_CONFIG_HOME, XDG_DATA_HOME) at a temp folder before
/// any test runs, so ActivationReader reads its database and AiClient keeps its device id there.
/// </summary>
internal static class TestEnvironment
{
    public static readonly string ConfigHome =
        Path.Combine(Path.GetTempPath(), $"ZendeRia.Tests.{Environment.ProcessId}");

    [ModuleInitializer]
    internal static void PointApplicationDataAtTempFolder()
    {
        Directory.CreateDirectory(ConfigHome);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", ConfigHome);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", ConfigHome);
    }

    /// <summary>A new empty folder under the temp folder.</summary>
    public static string NewFolder()
    {
        var path = Path.Combine(Path.GetTempPath(), "ZendeRia.Tests." + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(path);
        return path;
    }

    /// <summary>Waits for a task, failing the test when it does not finish in time.</summary>
    public static async Task<T> Within<T>(this Task<T> task, int seconds = 10)
    {
        var finished = await Task.WhenAny(task, Task.Delay(TimeSpan.FromSeconds(seconds)));
        Assert.True(finished == task, $"nothing arrived within {seconds} s");
        return await task;
    }
}
