/*
 * Sends one chat turn to a remote AI proxy and turns the reply into text plus a list of app
 * commands. SendAsync refreshes activation state from ActivationReader when ProjectId is set. It
 * then builds a JSON body from the model settings, a two-part system prompt, the history with the
 * new user message, and the fixed tool catalogue from BuildTools. It posts that body with device
 * and activation headers and retries connection failures. Non-success statuses become user-facing
 * messages thrown as HttpRequestException; a success reply is logged for token and cache usage
 * before ParseResponse collects its text and tool calls.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using ZendeRia.Models;

namespace ZendeRia.Core
{
    /// <summary>
    /// Carries licence state that callers may set and that SendAsync refreshes and sends as
    /// headers; an instance holds one HttpClient at a time and swaps it as it ages.
    /// </summary>
    public sealed class AiClient
    {
        // AI requests go to a server-side proxy; the desktop client authenticates
        // with the application token below. ZENDERIA_PROXY_URL, when set, replaces the address.
        internal static string ProxyUrl => ProxySetting("https://api.vendor.example/AIProxy.ashx");
        /// <summary>
        /// Added as a default X-App-Token header to each client made by CreateHttpClient, so every
        /// request sent through GetHttpClient carries it.
        /// </summary>
        private const string AppToken = "YOUR_APP_TOKEN";
        /// <summary>
        /// Written into the model field of every request body built in SendAsync.
        /// </summary>
        private const string Model = "claude-haiku-4-5-20251001";
        /// <summary>
        /// Passed as max_tokens in every request body to cap the length of each reply.
        /// </summary>
        private const int MaxTokens = 1536;

        // Recycle the HttpClient periodically so a long-lived instance does not
        // keep stale DNS/socket state across sleep-wake or network changes.
        private static readonly TimeSpan HttpClientMaxAge = TimeSpan.FromMinutes(5);

        /// <summary>The ZENDERIA_PROXY_URL setting when it is set, else the given address.</summary>
        internal static string ProxySetting(string address) =>
            Environment.GetEnvironmentVariable("ZENDERIA_PROXY_URL") is { Length: > 0 } url ? url : address;

        /// <summary>
        /// Current shared client; set in the constructor and afterwards read and replaced only
        /// inside GetHttpClient under _httpLock.
        /// </summary>
        private HttpClient _http;
        /// <summary>
        /// UTC creation time of _http, compared with HttpClientMaxAge; using UTC keeps local clock
        /// shifts such as daylight saving from changing the measured age.
        /// </summary>
        private DateTime _httpCreatedAtUtc;
        /// <summary>
        /// Looked up once per instance by GetDeviceId and sent as X-Device-Id on every attempt.
        /// </summary>
        private readonly string _deviceId;

        /// <summary>
        /// Refreshed before each send when ProjectId is set, otherwise sent as whatever the caller
        /// last assigned; it also selects the demo wording for a 429 reply.
        /// </summary>
        public bool IsActivated { get; set; }
        /// <summary>
        /// When true, SendAsync throws the expired message before any network call. A 402 reply
        /// sets it, and the next refresh can clear it when ProjectId is set.
        /// </summary>
        public bool IsExpired { get; set; }
        /// <summary>
        /// Sent as X-Days-Remaining and compared with the days left in the calendar month to tell a
        /// monthly cap from a plan cap on 429.
        /// </summary>
        public int DaysRemaining { get; set; }

        // Guards swapping _http so an in-flight request's captured client is never
        // disposed out from under it.
        private readonly object _httpLock = new object();

        /// <summary>
        /// Inserted as a markdown link into the expiry, quota and support messages that SendAsync
        /// throws.
        /// </summary>
        public string RenewalUrl { get; set; } = "https://www.vendor.example/buy";

        /// <summary>
        /// When empty, SendAsync skips the activation refresh and sends the activation properties
        /// as they currently stand.
        /// </summary>
        public string ProjectId { get; set; } = "";

        /// <summary>
        /// Stamps the first client's creation time so GetHttpClient measures the five-minute
        /// lifetime from construction.
        /// </summary>
        public AiClient()
        {
            _http = CreateHttpClient();
            _httpCreatedAtUtc = DateTime.UtcNow;
            _deviceId = GetDeviceId();
        }

        /// <summary>
        /// Builds a client that routes through the system proxy with the logged-on user's default
        /// credentials and stops waiting after 60 seconds. That timeout reaches SendAsync as an
        /// OperationCanceledException not tied to the caller's token.
        /// </summary>
        private static HttpClient CreateHttpClient()
        {
            var h = new HttpClient(new HttpClientHandler { UseProxy = true, UseDefaultCredentials = true });
            h.DefaultRequestHeaders.Add("X-App-Token", AppToken); // application token only — no API key
            h.Timeout = TimeSpan.FromSeconds(60);
            return h;
        }

        /// <summary>
        /// Returns the current client, first replacing it when it is older than HttpClientMaxAge.
        /// The lock makes the age check and the swap one step, so two callers cannot both build a
        /// client. Example: a call six minutes after the last creation builds a fresh client, and
        /// calls within the next five minutes reuse it.
        /// </summary>
        private HttpClient GetHttpClient()
        {
            lock (_httpLock)
            {
                if (DateTime.UtcNow - _httpCreatedAtUtc > HttpClientMaxAge)
                {
                    _http = CreateHttpClient();
                    _httpCreatedAtUtc = DateTime.UtcNow;
                }
                return _http;
            }
        }

        /// <summary>
        /// Sends one user turn and returns the parsed reply, or throws HttpRequestException with a
        /// message ready to show the user. staticPrompt carries a one-hour ephemeral cache_control
        /// marker, while volatileContext follows it unmarked.
        /// </summary>
        public async Task<AiResponse> SendAsync(
            string staticPrompt,
            string volatileContext,
            System.Collections.Generic.IEnumerable<ConversationTurn> history,
            string userMessage,
            System.Threading.CancellationToken ct = default)
        {
            // Re-read activation freshly so a mid-session expiry/renewal is never
            // sent as a stale locally cached state.
            if (!string.IsNullOrEmpty(ProjectId))
            {
                // Read before the expiry check below, so a renewal recorded since the last call
                // can clear an IsExpired set by an earlier 402.
                var act = ActivationReader.Read(ProjectId);
                IsActivated = act.IsActivated;
                IsExpired = act.IsExpired;
                DaysRemaining = act.DaysRemaining;
            }

            // History turns keep their order and the new message goes last with role user; casting
            // to object lets the anonymous turns and the appended item share one element type.
            var messages = history.Select(t => (object)new { role = t.Role, content = t.Content })
                                  .Append(new { role = "user", content = userMessage })
                                  .ToList();
            // Anonymous members serialize under the names written here, so the snake_case names
            // form the JSON keys; system is sent as two text blocks in this order.
            var body = new
            {
                model = Model,
                max_tokens = MaxTokens,
                system = new object[]
                {
                    new { type = "text", text = staticPrompt,   cache_control    = new { type = "ephemeral", ttl = "1h" } },
                    new { type = "text", text = volatileContext }
                },
                messages,
                tools = BuildTools()
            };

            // Checked after the refresh and before any request is made, so an expired licence
            // never reaches the network.
            if (IsExpired)
                throw new HttpRequestException(BuildExpiredMessage());

            // Serialized once; each attempt wraps the same string in new content because an
            // HttpRequestMessage cannot be sent a second time.
            var json = JsonSerializer.Serialize(body);
            HttpResponseMessage response = null;

            // Allows up to three attempts. A connection failure on attempt 1 or 2 waits 1.5
            // seconds and tries again, and a third failure throws. Failing all three times
            // therefore adds about 3 seconds of delay before the connection message.
            for (int attempt = 1; attempt <= 3; attempt++)
            {
                using var content = new StringContent(json, Encoding.UTF8, "application/json");
                using var request = new HttpRequestMessage(HttpMethod.Post, ProxyUrl) { Content = content };
                // Headers are added on each new request from the values refreshed above;
                // TryAddWithoutValidation skips header-format checks.
                request.Headers.TryAddWithoutValidation("X-Device-Id", _deviceId);
                request.Headers.TryAddWithoutValidation("X-Is-Activated", IsActivated ? "true" : "false");
                request.Headers.TryAddWithoutValidation("X-Days-Remaining", DaysRemaining.ToString());

                try
                {
                    // Any HTTP response, including an error status, ends the loop; status handling
                    // happens after it and is never retried.
                    response = await GetHttpClient().SendAsync(request, ct);
                    break;
                }
                catch (OperationCanceledException) when (!ct.IsCancellationRequested)
                {
                    // Reached when the client's 60-second timeout cancels. The filter lets the
                    // caller's own cancellation propagate unchanged, and a timeout is not retried.
                    throw new HttpRequestException("The AI service is taking too long to respond. Please try again in a moment.");
                }
                catch (HttpRequestException) when (attempt < 3)
                {
                    // Passing ct lets the caller cancel during the back-off.
                    await Task.Delay(TimeSpan.FromSeconds(1.5), ct);
                }
                catch (HttpRequestException)
                {
                    // The third connection failure replaces the library's message with one written
                    // for the user.
                    throw new HttpRequestException("Unable to connect to the server. Please check your internet connection and retry after some time.");
                }
            }

            if (response == null)
                throw new HttpRequestException("Unable to connect to the server. Please check your internet connection and retry after some time.");
            // Disposes the response when the method exits, on the throwing error path and on the
            // success path alike.
            using var responseScope = response;

            if (!response.IsSuccessStatusCode)
            {
                // The body is read for every error status, but only the 429 branch parses and logs
                // it.
                var errorContent = await response.Content.ReadAsStringAsync(ct);
                int statusCode = (int)response.StatusCode;

                string userMessage2;
                if (statusCode == 402)
                {
                    // Marks this instance expired, so later calls fail at the IsExpired check
                    // without a request until a refresh reports otherwise.
                    IsExpired = true;
                    userMessage2 = BuildExpiredMessage();
                }
                else if (statusCode == 429)
                {
                    // An "error" object marks an upstream overload / rate limit;
                    // a numeric quota of 0 marks the app's own limit being reached.
                    bool isUpstream = false;
                    // -1 means no numeric quota was found and routes to the day-based branch;
                    // parse errors are swallowed so a non-JSON body still yields a message.
                    int quota = -1;
                    try
                    {
                        using var doc = JsonDocument.Parse(errorContent);
                        if (doc.RootElement.TryGetProperty("error", out var errEl) && errEl.ValueKind == JsonValueKind.Object)
                            isUpstream = true;
                        if (doc.RootElement.TryGetProperty("quota", out var qEl) && qEl.ValueKind == JsonValueKind.Number)
                            quota = qEl.GetInt32();
                    }
                    catch { }
                    // Logs at most the first 300 characters of the body; a 1,000-character body is
                    // cut to 300.
                    CrashLogger.Log($"[QUOTA_429] upstream={isUpstream} quota={quota} body={(errorContent.Length > 300 ? errorContent.Substring(0, 300) : errorContent)}");

                    // The upstream check comes first, so a body with both an error object and
                    // quota 0 gets the busy message.
                    if (isUpstream)
                    {
                        userMessage2 = "The AI Assistant is busy right now. Please wait a moment and try again.";
                    }
                    else if (quota == 0)
                    {
                        userMessage2 = "AI Limit — Your Zentemex Recover Lifetime license included one month of AI Assistant access, " +
                                      "which has now ended. " +
                                      $"[Contact Zentemex Support]({RenewalUrl})";
                    }
                    else
                    {
                        // Uses local time to test whether the licence outlasts this calendar
                        // month. Example: on the 20th of a 30-day month, daysUntilEnd is 30 − 20 +
                        // 1 = 11, so DaysRemaining 40 counts as monthly and 5 does not.
                        DateTime monthEnd = DateTime.Now;
                        int daysThisMonth = DateTime.DaysInMonth(monthEnd.Year, monthEnd.Month);
                        int daysUntilEnd  = daysThisMonth - monthEnd.Day + 1;
                        bool isMonthly    = DaysRemaining >= daysUntilEnd;

                        // Demo wording is chosen before isMonthly is consulted. A positive quota
                        // from the body is shown in it; otherwise the message says 20.
                        if (!IsActivated)
                        {
                            userMessage2 = $"AI Limit — Demo Version. Your {(quota > 0 ? quota : 20)} free AI requests are over. " +
                                          $"Activate Zentemex Recover to unlock more monthly requests. [Renew Now]({RenewalUrl})";
                        }
                        else if (isMonthly)
                        {
                            userMessage2 = "AI Limit — Monthly cap reached. You've used all your AI requests for this month. " +
                                          "Your quota resets on the 1st of each month. " +
                                          $"[Renew Now]({RenewalUrl})";
                        }
                        else
                        {
                            userMessage2 = "AI Limit — You've used all AI requests included with your current plan. " +
                                          $"[Renew Now]({RenewalUrl})";
                        }
                    }
                }
                else if (statusCode == 401)
                {
                    // 401 and unlisted statuses share the same text; only 503 tells the user the
                    // outage is temporary.
                    userMessage2 = $"The AI Assistant is currently unavailable. Please [contact Zentemex Support]({RenewalUrl}) for assistance.";
                }
                else if (statusCode == 503)
                {
                    userMessage2 = $"The AI Assistant is temporarily unavailable. Please try again later or [contact Zentemex Support]({RenewalUrl}) for assistance.";
                }
                else
                {
                    userMessage2 = $"The AI Assistant is currently unavailable. Please [contact Zentemex Support]({RenewalUrl}) for assistance.";
                }

                // Only the chosen message reaches the caller; the status code and raw body stay
                // here.
                throw new HttpRequestException(userMessage2);
            }

            // Deserialized through the JsonPropertyName attributes on the response records.
            var result = await response.Content.ReadFromJsonAsync<ClaudeApiResponse>(ct);
            if (result?.Usage != null) {
                var u = result.Usage;
                var cw = u.CacheCreation;
                // Prefers the 1h label when both lifetimes have tokens; for example Ephemeral1h 0
                // with Ephemeral5m 900 yields ", ttl=5m".
                var ttl = (cw == null) ? "" :
                          cw.Ephemeral1h > 0 ? ", ttl=1h" :
                          cw.Ephemeral5m > 0 ? ", ttl=5m" : "";
                // A cache read is reported ahead of a cache write, so a reply that has both is
                // logged as a hit.
                var cacheExplain = u.CacheRead > 0
                    ? $"CACHE HIT ({u.CacheRead} tokens saved)"
                    : (u.CacheWrite > 0 ? $"cache written ({u.CacheWrite} tokens{ttl})" : "no cache");
                CrashLogger.Log($"[TOKENS] in={u.InputTokens} out={u.OutputTokens} {cacheExplain}");
            }
            return ParseResponse(result);
        }

        /// <summary>
        /// Walks the content blocks in order. A later text block overwrites an earlier one, each
        /// tool_use block with a name adds one command, and any other block type is ignored.
        /// </summary>
        private static AiResponse ParseResponse(ClaudeApiResponse? response)
        {
            var result = new AiResponse { StopReason = response.StopReason ?? "" };
            foreach (var block in response.Content)
            {
                switch (block.Type)
                {
                    case "text":
                        result.Text = block.Text ?? "";
                        break;
                    case "tool_use" when block.Name is not null:
                        // Each input value is converted with JsonElement.ToString: a JSON string
                        // gives its text, and a number or object gives its raw JSON, so 5 becomes
                        // "5". A missing input leaves Params null.
                        result.Commands.Add(new AssistantCommand
                        {
                            Command = block.Name,
                            Params  = block.Input?.ToDictionary(kv => kv.Key, kv => kv.Value.ToString() ?? "")
                        });
                        break;
                }
            }
            return result;
        }

        // Stable per-machine identifier sent to the proxy for rolling-window rate
        // limiting. Never empty — falls back to a persisted random GUID.
        private static string GetDeviceId()
        {
            // Prefers the Windows MachineGuid value; a missing key, a blank value or an access
            // error falls through to the per-user file.
            try
            {
                using var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography");
                var mg = key?.GetValue("MachineGuid")?.ToString();
                if (!string.IsNullOrWhiteSpace(mg)) return mg!;
            }
            catch { }

            // The fallback ID is stored under the user's local application data, so it stays the
            // same across runs once written.
            var dir = System.IO.Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Zentemex");
            var file = System.IO.Path.Combine(dir, "zentemex_device.id");
            if (System.IO.File.Exists(file))
            {
                // Trim drops surrounding whitespace such as a trailing newline; a blank file
                // counts as absent and is overwritten below.
                var cached = System.IO.File.ReadAllText(file).Trim();
                if (!string.IsNullOrWhiteSpace(cached)) return cached;
            }
            var fresh = Guid.NewGuid().ToString();
            // Write failures are ignored: the new GUID is still returned, but a later instance
            // will generate a different one.
            try { System.IO.Directory.CreateDirectory(dir); System.IO.File.WriteAllText(file, fresh); } catch { }
            return fresh;
        }

        /// <summary>
        /// Shared by the pre-send expiry check and the 402 branch, so both show the same text.
        /// </summary>
        internal string BuildExpiredMessage() =>
     $"Your Zentemex Recover subscription has expired. " +
     $"Renew your license to continue using Zentemex AI Assistant. " +
     $"[Renew Now]({RenewalUrl})";

        /// <summary>
        /// Tool catalogue sent with each request. A tool's name becomes AssistantCommand.Command in
        /// ParseResponse, and its input_schema property names become the Params keys; required
        /// lists the keys the schema declares mandatory.
        /// </summary>
        private static object[] BuildTools() => [
            new {
                // Its description tells the model how to fill drive_letter for both logical drives
                // and physical disks, so the receiving command must accept both forms.
                name = "start_scan",
                description = "Start a disk scan on a specific drive letter OR physical disk in Zentemex Recover. " +
                              "For logical drives (visible in the main drive list): use the single drive letter only (e.g. 'C'). " +
                              "For physical disks (visible after calling open_physical_drives_view): use the identifier from available_drives, e.g. 'Physical Drive 0'. " +
                              "ALWAYS read available_drives before calling this tool to get the exact value to pass. " +
                              "Do NOT use execute_action/start_scan — always use this tool when a target is known.",
                input_schema = new {
                    type = "object",
                    properties = new {
                        drive_letter = new {
                            type = "string",
                            description = "The drive to scan. For logical drives: single letter, e.g. 'C', 'D', or 'E' (no colon or backslash). " +
                                          "For physical disks shown in the Physical Drives view: use the 'letter' field from available_drives, e.g. 'Physical Drive 0' or 'Physical Drive 1'."
                        }
                    },
                    required = new[] { "drive_letter" }
                }
            },
            new {
                name = "open_physical_drives_view",
                description = "Programmatically fires the 'Can't find the drive?' button — the exact same native click as the UI — " +
                              "to open the Physical Drives selection screen. " +
                              "TRIGGER this tool when the user says any of: 'I can't find my drive', 'my drive isn't listed', " +
                              "'unable to locate the drive', 'where is my partition?', 'my drive is missing', 'the drive doesn't show up', " +
                              "'lost partition', 'unallocated disk', or they want to scan a physical disk not visible in the normal drive list. " +
                              "After calling this tool, wait for the LIVE RUNTIME STATE to update (screen becomes 'PhysicalDrives' and " +
                              "available_drives lists the physical disks), then tell the user what disks were found and ask which one to scan.",
                input_schema = new { type = "object", properties = new { }, required = Array.Empty<string>() }
            },
            new {
                name = "find_and_navigate",
                description = "Search for a specific file by name in the recovery tree and navigate directly to it. " +
                              "The backend searches through both Quick Scan and Deep Scan results recursively and expands " +
                              "the exact tree path to the first match. Use when the user asks to find, locate, or navigate to a specific file. " +
                              "Do NOT inject filenames into the prompt — always use this tool to search.",
                input_schema = new {
                    type = "object",
                    properties = new {
                        filename = new { type = "string", description = "The filename or partial name to search for (e.g. 'report.docx', 'photo', 'budget.xlsx'). Case-insensitive. Partial matches are supported." },
                        scope    = new { type = "string", description = "Optional: 'quick' to search only Quick Scan, 'deep' to search only Deep Scan, or omit to search both." }
                    },
                    required = new[] { "filename" }
                }
            },
            new {
                name = "navigate_to_screen",
                description = "Navigate the Zentemex Recover application to a specific screen or wizard step. " +
                              "IMPORTANT EXCLUSION: DO NOT use this tool for missing drives or physical disks — use open_physical_drives_view instead. " +
                              "DriveSelection is the HOME/landing screen (drive grid) — it is NOT the physical disk finder.",
                input_schema = new {
                    type = "object",
                    properties = new {
                        screen = new { type = "string", description = "Target screen name. Valid values: DriveSelection (HOME screen — the main drive grid, NOT physical disk finder), ScanTypeChoice, ScanRunning, ScanComplete, FileExplorer, FilePreview, RecoveryPathSelection, RecoveryRunning, RecoveryComplete" }
                    },
                    required = new[] { "screen" }
                }
            },
            new {
                name = "execute_action",
                description = "Execute an action in the Zentemex Recover application, e.g., start a scan, apply a filter, start recovery.",
                input_schema = new {
                    type = "object",
                    properties = new {
                        action = new { type = "string", description = "Action to execute. Valid values: start_scan (starts the scan — Quick Scan and Deep Scan run CONCURRENTLY; Deep Scan results appear in the tree dynamically), pause_scan, resume_scan, stop_scan, start_recovery, switch_to_dynamic_view (go from Scanning page to Dynamic Recovery View / file browser), switch_to_scan_view (go back from file browser to Scanning page), expand_quick_scan_tree (expand Quick Scan results tree root), collapse_quick_scan_tree, expand_deep_scan_tree (make Deep Scan tree visible and expand root), collapse_deep_scan_tree, filter_by_type (filter file list by type — use 'value' param), select_all_files, clear_selection" },
                        value = new { type = "string", description = "Optional value for the action (e.g., file type for filter_by_type: jpg, png, mp4, doc)" }
                    },
                    required = new[] { "action" }
                }
            },
            new {
                name = "select_and_save_node",
                description = "Locate a file category, folder, or extension node in the Deep Scan recovery tree, CHECK it for recovery using the application's native selection mechanism, then launch the standard Recover save dialog. " +
                              "Use this EXCLUSIVELY when the user asks to save, recover, export, restore, or download files " +
                              "(e.g. 'Save my GIF files', 'Recover photos', 'Restore PDF folder', 'Get back videos'). " +
                              "DO NOT use expand_tree_node for recovery — it only navigates without selecting. " +
                              "Accepts specific extensions ('gif','jpg','mp4','pdf') or category aliases ('images','photos','videos','audio','documents'). " +
                              "Pass 'everything' or omit node_name to recover all files.",
                input_schema = new {
                    type = "object",
                    properties = new {
                        node_name = new {
                            type = "string",
                            description = "The file type, extension, or category to recover. Accepts specific extensions (e.g. 'gif', 'jpg', 'mp4', 'pdf', 'docx') or category names ('images'/'photos'/'pictures', 'videos'/'movies', 'audio'/'music', 'documents'/'docs', 'email'). Omit or pass 'everything' to recover all found files. Case-insensitive."
                        }
                    },
                    required = Array.Empty<string>()
                }
            },
            new {
                name = "recover_files",
                description = "Select specific file types in the scan tree and open the recovery save dialog. " +
                              "Use this INSTEAD OF execute_action/start_recovery when the user asks to recover specific file types " +
                              "(e.g., 'recover my GIF files', 'save the photos', 'recover all videos', 'recover everything'). " +
                              "This tool first checks the matching files in the Deep Scan results tree, then triggers the real Recover button. " +
                              "If target_node is omitted or set to 'everything', ALL found files across both trees are selected. " +
                              "IMPORTANT: always use this tool for recovery — never use start_recovery action, which does not perform file selection first.",
                input_schema = new {
                    type = "object",
                    properties = new {
                        target_node = new {
                            type = "string",
                            description = "The file type or category to recover. Accepts: specific extensions ('gif', 'jpg', 'mp4', 'docx', 'pdf', 'mp3', etc.) " +
                                          "OR category names ('images'/'photos'/'pictures', 'videos'/'movies', 'audio'/'music', 'documents'/'docs', 'email'). " +
                                          "Category names automatically expand to all relevant extensions. " +
                                          "Omit or pass 'everything' to recover all found files. Case-insensitive."
                        }
                    },
                    required = Array.Empty<string>()
                }
            },
            new {
                name = "expand_tree_node",
                description = "Expand a specific named node in the recovery tree so the user can see it. " +
                              "ALWAYS include the full path starting with 'Quick Scan' or 'Deep Scan' — never call with just a bare extension like 'jpg'. " +
                              "Read currently_visible_tree_nodes to determine the correct full path before calling. " +
                              "Example: to show JPG files found by Deep Scan, set node_path to 'Deep Scan/Lost and Found Files/jpg'.",
                input_schema = new {
                    type = "object",
                    properties = new {
                        node_path = new { type = "string", description = "Slash-separated full path to the node to expand. MUST start with 'Quick Scan' or 'Deep Scan'. Examples: 'Deep Scan/Lost and Found Files/jpg', 'Deep Scan/TAGS/Word', 'Quick Scan/Deleted Files'. Never pass a bare extension or category name without the scan prefix." }
                    },
                    required = new[] { "node_path" }
                }
            },
            new {
                name = "highlight_element",
                description = "Highlight a specific UI element in Zentemex Recover to draw the user's attention to it.",
                input_schema = new {
                    type = "object",
                    properties = new {
                        element_id = new { type = "string", description = "UI element ID to highlight. Valid values: btn_quick_scan, btn_deep_scan, btn_start_scan, btn_recover, drive_list, file_tree, filter_panel, recovery_path_input" },
                        tooltip_text = new { type = "string", description = "Short tooltip text to show next to the highlighted element" }
                    },
                    required = new[] { "element_id" }
                }
            },
            new {
                name         = "close_application",
                description  = "Gracefully close the Zentemex Recover application. Use ONLY when the user explicitly asks to close, exit, or quit. NEVER call based on inference — the user must use words like 'close', 'exit', 'quit', or 'close the app'.",
                input_schema = new { type = "object", properties = new { }, required = Array.Empty<string>() }
            },
            new {
                name         = "open_activation_page",
                description  = "Open the activation/licensing page so the user can enter a license key or upgrade from the free version. Use when the user asks to activate, register, purchase, or enter a license.",
                input_schema = new { type = "object", properties = new { }, required = Array.Empty<string>() }
            },
            new {
                name        = "open_add_file_type_page",
                description = "Open the Add File Type (Custom Signature) dialog and pre-fill it with the file type details. " +
                              "Use your internal knowledge to determine the standard hexadecimal magic bytes for the requested file type. " +
                              "Pass the extension without a leading dot (e.g. \"mxf\" not \".mxf\"). " +
                              "If you do not know the exact hex signature, pass an empty string for hex_signature. " +
                              "After adding, the user must start a fresh scan.",
                input_schema = new {
                    type = "object",
                    properties = new {
                        extension    = new { type = "string", description = "File extension without leading dot, e.g. \"mxf\", \"dng\", \"heic\"" },
                        description  = new { type = "string", description = "Human-readable file type name, e.g. \"Material Exchange Format Video\"" },
                        hex_signature = new { type = "string", description = "Standard hexadecimal magic bytes (no spaces or dashes), e.g. \"060E2B34020501\". Pass empty string if unknown." }
                    },
                    required = new[] { "extension", "description", "hex_signature" }
                }
            },
            new {
                name        = "preview_file",
                description = "ALWAYS use this tool when the user wants to preview, view, see, or open any file or file type. " +
                              "Accepts a full filename ('photo.jpg'), partial name ('report'), or a broad category name ('jpg', 'jpeg', 'pdf'). " +
                              "The backend automatically drills into sub-folders, selects the first matching file, and opens the built-in preview window. " +
                              "NEVER use expand_tree_node or find_and_navigate when the user's intent is to preview or view a file.",
                input_schema = new {
                    type = "object",
                    properties = new {
                        target_name = new {
                            type        = "string",
                            description = "The file or category name to find and preview. " +
                                          "Can be a full filename ('photo.jpg'), a partial name ('report'), " +
                                          "or a broad category ('jpg', 'jpeg', 'pdf', 'mp4'). " +
                                          "Case-insensitive. If the user asks to preview a category like 'JPG', pass 'jpg' here — " +
                                          "the backend opens the folder, picks the first real file, and previews it automatically."
                        },
                        scope = new {
                            type        = "string",
                            description = "Optional: 'quick' to search Quick Scan only, 'deep' for Deep Scan only, or omit to search both."
                        }
                    },
                    required = new[] { "target_name" }
                }
            }
        ];
    }

}
