/*
 * Checks the text that GarriViaKB builds from a screen name and its data: the opening description,
 * the order of the notices, the live snapshot lines, and how the system prompt joins the static
 * part with the volatile context and the reply language.
 */
using System.Text.Json;
using ZendeRia.KnowledgeBase;

namespace ZendeRia.Tests;

public class GarriViaKBTests
{
    /// <summary>
    /// Parses a JSON object into the same key-to-JsonElement map that screen data uses.
    /// </summary>
    private static Dictionary<string, JsonElement> Data(string json) =>
        JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(json)!;

    [Fact]
    public void DescribeScreen_names_the_drive_and_adds_the_live_snapshot()
    {
        var text = GarriViaKB.DescribeScreen("ScanRunning",
            Data("""{"selected_drive":"D:","scan_type":"Deep","scan_running":true,"progress":37,"files_found":5}"""));

        Assert.StartsWith("A Deep Scan on drive D: is actively running. Progress: 37%, 5 files discovered so far.", text);
        Assert.Contains("Live state snapshot:", text);
        Assert.Contains("  Drive:       D:", text);
        Assert.Contains("  Scan status: RUNNING (37%)", text);
        Assert.Contains("  Files found: 5", text);
    }

    [Fact]
    public void DescribeScreen_puts_the_save_notice_first_outside_the_saving_screens()
    {
        var text = GarriViaKB.DescribeScreen("FileExplorer",
            Data("""{"save_running":true,"save_progress":40,"save_destination":"E:\\Out"}"""));

        // Outside the saving screens, a running save is reported before the screen's own
        // description.
        Assert.StartsWith(@"IMPORTANT: Zentemex Recover is currently SAVING recovered files to E:\Out (40% done).", text);
        Assert.Contains("The scan has completed.", text);
        Assert.Contains("  Save status: RUNNING (40%)", text);
    }

    [Fact]
    public void BuildSystemPrompt_joins_the_fixed_text_and_the_live_block_with_the_reply_language()
    {
        var live = GarriViaKB.DescribeScreen("DriveSelection", Data("""{"selected_drive":"C:"}"""));

        var prompt = GarriViaKB.BuildSystemPrompt(live, "German");

        // The prompt is the static text, a blank line, then the volatile context, so the static
        // part stays the same between calls.
        Assert.StartsWith(GarriViaKB.BuildStaticPrompt() + "\n\n", prompt);
        Assert.EndsWith(GarriViaKB.BuildVolatileContext(live, "German"), prompt);
        Assert.Contains("Drive C: is already selected.", prompt);
        Assert.Contains("Reply in German", prompt);
        // Without a language argument, the prompt tells the model to answer in the user's
        // language.
        Assert.Contains("Reply in the user's language", GarriViaKB.BuildSystemPrompt(live));
    }
}
