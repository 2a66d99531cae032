/*
 * Decides whether the application may run on this machine by combining a JSON licence cache kept
 * under the user profile with answers from a licence server. The constructor builds State from the
 * cache alone. EvaluateLicenseAsync then registers the machine, merges any server snapshot into
 * the cache, and either evaluates a trial when no key is stored or validates the key online,
 * falling back to the cached expiry when the server cannot be reached. ActivateLicenseAsync
 * validates and stores a new key, and TryRenew wraps it synchronously. The cache file is named
 * after the hashed machine id, so that id must stay the same between runs or the cache is not
 * found.
 */
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace RENRENOR.Infrastructure.Licensing;

public sealed class LicensingService
{
    public const string LicenseServerUrl = "https://license-server.example/api";
    /// <summary>
    /// Length of a freshly started trial; EvaluateTrial adds it to the current time to get the
    /// trial expiry.
    /// </summary>
    public const int TrialDays = 30;
    /// <summary>Environment setting that points at another licence server (e.g. the stand-in).</summary>
    public const string LicenseUrlVariable = "RENRENOR_LICENSE_URL";

    /// <summary>
    /// Read again on every access, so a changed environment value applies to the next request. A
    /// value that is only whitespace is trimmed to empty and falls back to the built-in URL.
    /// </summary>
    private static string ServerUrl => Environment.GetEnvironmentVariable(LicenseUrlVariable)?.Trim() is { Length: > 0 } url ? url : LicenseServerUrl;

    /// <summary>
    /// TrimEnd avoids a double slash: a base of "…/api/" becomes "…/api/register", the same as a
    /// base of "…/api".
    /// </summary>
    private static string RegisterUrl => ServerUrl.TrimEnd('/') + "/register";

    private static string ValidateUrl => ServerUrl.TrimEnd('/') + "/validate";

    /// <summary>
    /// One shared client for all requests, with the 8-second timeout set in CreateClient. A timeout
    /// surfaces as TaskCanceledException, which the callers treat like a network failure.
    /// </summary>
    private static readonly HttpClient Http = CreateClient();
    /// <summary>
    /// Used to read the cache file and to deserialize server replies. WriteCache uses its own
    /// options, so null fields are still written to the file.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOpts = new()
    {
        PropertyNameCaseInsensitive = true,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
    };

    /// <summary>
    /// Last evaluated result. The constructor replaces the placeholder, and each evaluation or
    /// successful activation replaces it again.
    /// </summary>
    public LicenseState State { get; private set; } = new();

    public LicensingService()
    {
        // Uses the cache only, with no network call, so construction stays quick. On a first run
        // it may still create and write a new trial cache through EvaluateTrial.
        State = BuildStateFromCacheOnly();
    }

    public bool IsActive(out string reason)
    {
        // Reports whatever the last evaluation produced. It triggers no new check, so call
        // EvaluateLicenseAsync first for a fresh answer.
        reason = State?.Reason ?? "";
        return State is { Active: true };
    }

    public async Task<LicenseState> EvaluateLicenseAsync()
    {
        var machineId = GetMachineId();
        var local = ReadCache();
        // Registration failures are swallowed and yield null, which ApplyServerSnapshot treats as
        // no change. With any non-empty reply, markChecked forces LastCheck to update, so the
        // cache is rewritten.
        var registerSnapshot = await RegisterMachineSnapshotSafeAsync(machineId).ConfigureAwait(false);
        var cacheChanged = ApplyServerSnapshot(local, registerSnapshot, markChecked: true);
        if (cacheChanged)
        {
            WriteCache(local);
        }

        var key = local.LicenseKey;
        if (string.IsNullOrWhiteSpace(key))
        {
            // No stored key, including one set to blank by the server snapshot, means the result
            // is decided by the trial dates alone.
            State = EvaluateTrial(machineId, local);
            return State;
        }

        try
        {
            var server = await ValidateServerAsync(machineId, key.Trim()).ConfigureAwait(false);
            // Only JSON true, or a string that bool.TryParse accepts as true, counts as valid. A
            // missing "valid" field makes the licence invalid.
            local.IsLicensed = ReadBool(server, "valid") == true;
            // Missing server fields keep the cached values, so a partial reply does not erase the
            // expiry or the licensee.
            local.ExpiryDate = ReadString(server, "expiry_date") ?? local.ExpiryDate;
            local.LicensedTo = ReadString(server, "licensed_to") ?? local.LicensedTo;
            local.Days = ReadInt(server, "days") ?? local.Days;
            local.LastCheck = DateTime.Now.ToString("O");
            var validatedModules = ReadModules(server);
            // An absent or empty "modules" object keeps the cached module flags instead of
            // clearing them.
            if (validatedModules.Count > 0)
            {
                local.Modules = validatedModules;
            }
            // The cache is saved before State is built, so an invalid answer is also persisted as
            // IsLicensed false.
            WriteCache(local);

            var expiry = local.ExpiryDate ?? "";
            var daysLeft = GetDaysLeft(expiry);
            if (!local.IsLicensed)
            {
                State = new LicenseState
                {
                    Active = false,
                    MachineId = machineId,
                    Reason = ReadString(server, "message") ?? "Licență invalidă.",
                    ExpiryDate = expiry,
                    LicensedTo = local.LicensedTo ?? "",
                    DaysLeft = daysLeft,
                    Source = "server",
                    IsTrial = false,
                    Modules = CopyModules(local.Modules),
                };
                return State;
            }

            State = new LicenseState
            {
                Active = true,
                MachineId = machineId,
                Reason = "Licență activă. Expiră " + FormatDate(expiry) + ". " + daysLeft + " zile rămase.",
                ExpiryDate = expiry,
                LicensedTo = local.LicensedTo ?? "",
                DaysLeft = daysLeft,
                Source = "server",
                IsTrial = false,
                Modules = CopyModules(local.Modules),
            };
            return State;
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException)
        {
            var cachedExpiry = local.ExpiryDate ?? "";
            if (string.IsNullOrWhiteSpace(cachedExpiry))
            {
                State = new LicenseState
                {
                    Active = false,
                    MachineId = machineId,
                    Reason = "Serverul de licențe nu poate fi contactat și nu există cache local valid.",
                    Source = "none",
                    IsTrial = false,
                };
                return State;
            }

            // Offline, the result is decided by the cached expiry date alone. The expiry day
            // itself still counts as active, because IsExpired only rejects dates before today.
            var daysLeft = GetDaysLeft(cachedExpiry);
            var expired = IsExpired(cachedExpiry);
            State = new LicenseState
            {
                Active = !expired,
                MachineId = machineId,
                Reason = !expired
                    ? "Licență validă offline. Expiră " + FormatDate(cachedExpiry) + ". " + daysLeft + " zile rămase."
                    : "Licența a expirat la " + FormatDate(cachedExpiry) + ".",
                ExpiryDate = cachedExpiry,
                LicensedTo = local.LicensedTo ?? "",
                DaysLeft = daysLeft,
                Source = "local_fallback",
                IsTrial = false,
                Modules = CopyModules(local.Modules),
            };
            return State;
        }
    }

    /// <summary>
    /// Returns (ok, message, state). state is set only on success, and State is left unchanged when
    /// validation fails or the server cannot be reached.
    /// </summary>
    public async Task<(bool ok, string message, LicenseState? state)> ActivateLicenseAsync(string licenseKey)
    {
        var machineId = GetMachineId();
        var key = (licenseKey ?? "").Trim();
        if (string.IsNullOrWhiteSpace(key))
        {
            return (false, "Introduceți o cheie de licență.", null);
        }

        try
        {
            var server = await ValidateServerAsync(machineId, key).ConfigureAwait(false);
            if (ReadBool(server, "valid") != true)
            {
                return (false, ReadString(server, "message") ?? "Cheie invalidă sau expirată.", null);
            }

            // Starts from the existing cache so fields not set below, such as InstallDate, survive
            // activation. Days may become null when the reply has no usable "days".
            var cache = ReadCache();
            cache.MachineId = machineId;
            cache.LicenseKey = key;
            cache.IsLicensed = true;
            cache.IsTrial = false;
            cache.LicensedTo = ReadString(server, "licensed_to") ?? "";
            cache.ExpiryDate = ReadString(server, "expiry_date") ?? "";
            cache.Days = ReadInt(server, "days");
            cache.ActivatedAt = DateTime.Now.ToString("O");
            cache.LastCheck = DateTime.Now.ToString("O");
            var activatedModules = ReadModules(server);
            if (activatedModules.Count > 0)
            {
                cache.Modules = activatedModules;
            }
            WriteCache(cache);

            var expiry = cache.ExpiryDate ?? "";
            var daysLeft = GetDaysLeft(expiry);
            var state = new LicenseState
            {
                Active = true,
                MachineId = machineId,
                Reason = "Licență activată. Expiră " + FormatDate(expiry) + ". " + daysLeft + " zile rămase.",
                ExpiryDate = expiry,
                LicensedTo = cache.LicensedTo ?? "",
                DaysLeft = daysLeft,
                Source = "server",
                IsTrial = false,
                Modules = CopyModules(cache.Modules),
            };
            State = state;

            var message =
                "Licență activată cu succes." + Environment.NewLine +
                "Beneficiar: " + state.LicensedTo + Environment.NewLine +
                "Expiră: " + FormatDate(expiry) + " (" + daysLeft + " zile)";
            return (true, message, state);
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException)
        {
            return (
                false,
                "Nu se poate contacta serverul de licențe." + Environment.NewLine +
                "Verificați conexiunea la internet." + Environment.NewLine +
                "(" + ex.Message + ")",
                null);
        }
    }

    /// <summary>
    /// Raw snapshot of the cache for display, with no network call and no change to State.
    /// ReadCache may still migrate a legacy file while doing so.
    /// </summary>
    public LicenseInfo LoadLicense()
    {
        var machineId = GetMachineId();
        var cache = ReadCache();
        // TrialExpired is true only for a trial cache that has a non-blank expiry earlier than
        // today.
        var trialExpired = !string.IsNullOrWhiteSpace(cache.ExpiryDate) && cache.IsTrial && IsExpired(cache.ExpiryDate);
        return new LicenseInfo
        {
            MachineId = machineId,
            LicenseKey = cache.LicenseKey,
            LicensedTo = cache.LicensedTo,
            IsLicensed = cache.IsLicensed,
            InstallDate = cache.InstallDate,
            ExpiryDate = cache.ExpiryDate,
            IsTrial = cache.IsTrial,
            TrialExpired = trialExpired,
            Days = cache.Days,
            LastCheck = cache.LastCheck,
            ActivatedAt = cache.ActivatedAt,
            Modules = CopyModules(cache.Modules),
        };
    }

    public bool TryRenew(string code, out string message)
    {
        try
        {
            // Blocks the calling thread for up to 12 seconds. The single request inside normally
            // ends sooner through the client's 8-second timeout, and network failures come back as
            // a false result rather than an exception.
            var task = ActivateLicenseAsync(code);
            task.Wait(TimeSpan.FromSeconds(12));
            if (!task.IsCompletedSuccessfully)
            {
                message = "Activare întreruptă.";
                return false;
            }

            message = task.Result.message;
            return task.Result.ok;
        }
        catch (Exception ex)
        {
            // A faulted task makes Wait throw an AggregateException, so the inner exception
            // carries the useful message.
            message = ex.InnerException?.Message ?? ex.Message;
            return false;
        }
    }

    /// <summary>
    /// The id covers the user name as well as the machine, so each Windows user gets a separate id
    /// and cache file.
    /// </summary>
    public static string GetMachineId()
    {
        var parts = new List<string>
        {
            Environment.MachineName,
            Environment.UserName,
            Environment.OSVersion.VersionString,
            Environment.GetEnvironmentVariable("PROCESSOR_IDENTIFIER") ?? "",
        };
        // Blank parts are dropped before joining, so a missing PROCESSOR_IDENTIFIER still gives a
        // stable string.
        var raw = string.Join("|", parts.Where(p => !string.IsNullOrWhiteSpace(p)));
        if (string.IsNullOrWhiteSpace(raw))
        {
            raw = "default-machine";
        }

        using var sha = System.Security.Cryptography.SHA256.Create();
        var bytes = sha.ComputeHash(Encoding.UTF8.GetBytes(raw));
        // Keeps the first 32 uppercase hex characters (16 of the 32 hash bytes). These are split
        // into four groups of eight joined by dashes, giving a 35-character id.
        var hex = Convert.ToHexString(bytes).Substring(0, 32);
        return string.Join("-", Enumerable.Range(0, 4).Select(i => hex.Substring(i * 8, 8)));
    }

    public static int GetDaysLeft(string dateString)
    {
        if (string.IsNullOrWhiteSpace(dateString))
        {
            return 0;
        }

        // Only the date part is used, so a full ISO timestamp and a plain yyyy-MM-dd give the same
        // result.
        var sub = dateString.Length >= 10 ? dateString.Substring(0, 10) : dateString;
        if (!DateTime.TryParse(sub, out var expiry))
        {
            return 0;
        }

        var days = (expiry.Date - DateTime.Today).Days;
        // Past dates clamp to 0: an expiry of yesterday gives 0, not -1, and an expiry three days
        // after today gives 3. Unparsable input also gives 0.
        return Math.Max(0, days);
    }

    public static string FormatDate(string dateString)
    {
        if (string.IsNullOrWhiteSpace(dateString))
        {
            return "—";
        }

        var sub = dateString.Length >= 10 ? dateString.Substring(0, 10) : dateString;
        // Unparsable input is returned unchanged instead of failing.
        return DateTime.TryParse(sub, out var dt) ? dt.ToString("dd.MM.yyyy") : dateString;
    }

    /// <summary>
    /// Unlike FormatDate, the whole value is parsed, so the time of day is kept in the output.
    /// </summary>
    public static string FormatDateTime(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return "—";
        }

        return DateTime.TryParse(value, out var dt)
            ? dt.ToString("dd.MM.yyyy HH:mm:ss")
            : value;
    }

    private LicenseState BuildStateFromCacheOnly()
    {
        var machineId = GetMachineId();
        var cache = ReadCache();
        // A cached licence needs both a key and an expiry. Anything else falls through to trial
        // evaluation.
        if (!string.IsNullOrWhiteSpace(cache.LicenseKey) && !string.IsNullOrWhiteSpace(cache.ExpiryDate))
        {
            var expired = IsExpired(cache.ExpiryDate);
            var daysLeft = GetDaysLeft(cache.ExpiryDate);
            return new LicenseState
            {
                Active = !expired && cache.IsLicensed,
                MachineId = machineId,
                Reason =
                    !expired && cache.IsLicensed
                        ? "Licență din cache. Expiră " + FormatDate(cache.ExpiryDate) + "."
                        : "Licență inactivă (cache local).",
                ExpiryDate = cache.ExpiryDate ?? "",
                LicensedTo = cache.LicensedTo ?? "",
                DaysLeft = daysLeft,
                Source = "local_fallback",
                IsTrial = false,
                Modules = CopyModules(cache.Modules),
            };
        }

        var trial = EvaluateTrial(machineId, cache);
        // The trial state takes the cached module flags, because a freshly created trial cache
        // carries none.
        trial.Modules = CopyModules(cache.Modules);
        return trial;
    }

    /// <summary>
    /// A blank InstallDate marks a first run. A new trial cache is then written, and it replaces
    /// any other fields in the old file. Only the local variable is reassigned, so the caller's
    /// cache object is not changed.
    /// </summary>
    private static LicenseState EvaluateTrial(string machineId, LicenseCache local)
    {
        if (string.IsNullOrWhiteSpace(local.InstallDate))
        {
            var now = DateTime.Now;
            local = new LicenseCache
            {
                MachineId = machineId,
                LicenseKey = null,
                IsTrial = true,
                InstallDate = now.ToString("O"),
                ExpiryDate = now.AddDays(TrialDays).ToString("yyyy-MM-dd"),
            };
            WriteCache(local);
        }

        var expiry = local.ExpiryDate ?? "";
        // A blank expiry counts as expired, so a trial cache without dates never becomes active.
        var expired = string.IsNullOrWhiteSpace(expiry) || IsExpired(expiry);
        var daysLeft = GetDaysLeft(expiry);
        return new LicenseState
        {
            Active = !expired,
            MachineId = machineId,
            Reason = !expired
                ? "Perioadă de probă activă. " + daysLeft + " zile rămase. Expiră " + FormatDate(expiry) + "."
                : "Perioada de probă a expirat la " + FormatDate(expiry) + ".",
            ExpiryDate = expiry,
            DaysLeft = daysLeft,
            Source = "trial",
            IsTrial = true,
            Modules = CopyModules(local.Modules),
        };
    }

    /// <summary>
    /// Best effort: any exception, including timeouts and bad JSON, returns null so that
    /// registration never blocks evaluation.
    /// </summary>
    private static async Task<Dictionary<string, JsonElement>?> RegisterMachineSnapshotSafeAsync(string machineId)
    {
        try
        {
            return await PostAsync(RegisterUrl, new
            {
                machine_id = machineId,
                os = Environment.OSVersion.VersionString,
                ip = GetLocalIp(),
                app_version = "1.8",
                hostname = Environment.MachineName,
            }).ConfigureAwait(false);
        }
        catch
        {
            return null;
        }
    }

    private static Task<Dictionary<string, JsonElement>?> ValidateServerAsync(string machineId, string licenseKey)
        => PostAsync(ValidateUrl, new
        {
            machine_id = machineId,
            license_key = licenseKey,
            os = Environment.OSVersion.VersionString,
            ip = GetLocalIp(),
            app_version = "1.8",
        });

    /// <summary>
    /// The body is read before the status check, and a non-success status then throws
    /// HttpRequestException. An empty body, or a JSON null, yields an empty dictionary, which the
    /// Read helpers turn into missing values.
    /// </summary>
    private static async Task<Dictionary<string, JsonElement>?> PostAsync(string url, object payload)
    {
        var body = JsonSerializer.Serialize(payload);
        using var request = new HttpRequestMessage(HttpMethod.Post, url);
        request.Headers.UserAgent.ParseAdd("RENRENOR-License/1.8");
        request.Content = new StringContent(body, Encoding.UTF8, "application/json");
        using var response = await Http.SendAsync(request).ConfigureAwait(false);
        var text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
        response.EnsureSuccessStatusCode();
        if (string.IsNullOrWhiteSpace(text))
        {
            return new Dictionary<string, JsonElement>(StringComparer.OrdinalIgnoreCase);
        }

        return JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(text, JsonOpts)
               ?? new Dictionary<string, JsonElement>(StringComparer.OrdinalIgnoreCase);
    }

    private static HttpClient CreateClient() => new()
    {
        Timeout = TimeSpan.FromSeconds(8),
    };

    /// <summary>
    /// Copies server fields into the cache in place and reports whether it must be rewritten. Null
    /// or empty replies change nothing.
    /// </summary>
    private static bool ApplyServerSnapshot(LicenseCache cache, Dictionary<string, JsonElement>? server, bool markChecked)
    {
        if (server == null || server.Count == 0)
        {
            return false;
        }

        var changed = false;
        changed |= UpdateIfPresent(server, "machine_id", v => cache.MachineId = v, cache.MachineId);
        changed |= UpdateIfPresent(server, "licensed_to", v => cache.LicensedTo = v, cache.LicensedTo);
        changed |= UpdateIfPresent(server, "expiry_date", v => cache.ExpiryDate = v, cache.ExpiryDate);
        changed |= UpdateIfPresent(server, "install_date", v => cache.InstallDate = v, cache.InstallDate);
        changed |= UpdateIfPresent(server, "activated_at", v => cache.ActivatedAt = v, cache.ActivatedAt);

        var isLicensed = ReadBool(server, "is_licensed");
        if (isLicensed.HasValue && cache.IsLicensed != isLicensed.Value)
        {
            cache.IsLicensed = isLicensed.Value;
            changed = true;
        }

        var isTrial = ReadBool(server, "is_trial");
        if (isTrial.HasValue && cache.IsTrial != isTrial.Value)
        {
            cache.IsTrial = isTrial.Value;
            changed = true;
        }

        var days = ReadInt(server, "days");
        if (days.HasValue && cache.Days != days.Value)
        {
            cache.Days = days.Value;
            changed = true;
        }

        var modules = ReadModules(server);
        // A non-empty module list always counts as a change, even when the flags are the same as
        // before.
        if (modules.Count > 0)
        {
            cache.Modules = modules;
            changed = true;
        }

        // When markChecked is true, any non-empty reply returns true, so the caller always
        // rewrites the cache.
        if (changed || markChecked)
        {
            cache.LastCheck = DateTime.Now.ToString("O");
            changed = true;
        }

        return changed;
    }

    /// <summary>
    /// Blank server values never clear a cached field, and identical values (compared ordinally) do
    /// not count as a change.
    /// </summary>
    private static bool UpdateIfPresent(Dictionary<string, JsonElement> server, string key, Action<string?> assign, string? currentValue)
    {
        var value = ReadString(server, key);
        if (string.IsNullOrWhiteSpace(value) || string.Equals(value, currentValue, StringComparison.Ordinal))
        {
            return false;
        }

        assign(value);
        return true;
    }

    private static string? ReadString(Dictionary<string, JsonElement>? server, string key)
    {
        if (server == null || !server.TryGetValue(key, out var el))
        {
            return null;
        }

        // Non-string JSON is rendered as text, so a number 30 reads as "30" and a boolean as
        // "True" or "False".
        return el.ValueKind == JsonValueKind.String ? el.GetString() : el.ToString();
    }

    private static bool? ReadBool(Dictionary<string, JsonElement>? server, string key)
    {
        if (server == null || !server.TryGetValue(key, out var el))
        {
            return null;
        }

        if (el.ValueKind == JsonValueKind.True)
        {
            return true;
        }

        if (el.ValueKind == JsonValueKind.False)
        {
            return false;
        }

        // Also accepts strings such as "true" or "False". Numbers and other text return null, and
        // callers treat null as "not sent".
        return bool.TryParse(el.ToString(), out var value) ? value : null;
    }

    private static int? ReadInt(Dictionary<string, JsonElement>? server, string key)
    {
        if (server == null || !server.TryGetValue(key, out var el))
        {
            return null;
        }

        if (el.ValueKind == JsonValueKind.Number && el.TryGetInt32(out var value))
        {
            return value;
        }

        // Falls back to parsing the text, so a string "30" gives 30. A value such as 30.5 fails
        // both checks and returns null.
        return int.TryParse(el.ToString(), out value) ? value : null;
    }

    private static bool IsExpired(string dateString)
    {
        if (string.IsNullOrWhiteSpace(dateString))
        {
            return true;
        }

        var sub = dateString.Length >= 10 ? dateString.Substring(0, 10) : dateString;
        // The comparison is textual. It only works because yyyy-MM-dd sorts the same way as the
        // dates it represents, and a date equal to today is not expired.
        return sub.CompareTo(DateTime.Today.ToString("yyyy-MM-dd")) < 0;
    }

    /// <summary>
    /// Prefers the per-machine file. Otherwise the first existing legacy file is copied to the
    /// per-machine path and returned. Any read, parse or write error gives an empty cache, which is
    /// a trial with no install date, so the next evaluation starts a new trial and overwrites the
    /// file.
    /// </summary>
    private static LicenseCache ReadCache()
    {
        try
        {
            var path = GetLicensePath();
            if (File.Exists(path))
            {
                var raw = File.ReadAllText(path, Encoding.UTF8);
                return JsonSerializer.Deserialize<LicenseCache>(raw, JsonOpts) ?? new LicenseCache();
            }

            foreach (var legacyPath in GetLegacyLicensePaths())
            {
                if (!File.Exists(legacyPath))
                {
                    continue;
                }

                var legacyRaw = File.ReadAllText(legacyPath, Encoding.UTF8);
                var legacy = JsonSerializer.Deserialize<LicenseCache>(legacyRaw, JsonOpts) ?? new LicenseCache();
                WriteCache(legacy);
                return legacy;
            }
        }
        catch
        {
        }

        return new LicenseCache();
    }

    /// <summary>
    /// Creates the folder when needed. I/O errors are not caught and propagate to whichever caller
    /// is saving.
    /// </summary>
    private static void WriteCache(LicenseCache cache)
    {
        var path = GetLicensePath();
        var dir = Path.GetDirectoryName(path);
        if (!string.IsNullOrWhiteSpace(dir))
        {
            Directory.CreateDirectory(dir);
        }

        var raw = JsonSerializer.Serialize(cache, new JsonSerializerOptions
        {
            WriteIndented = true,
        });
        File.WriteAllText(path, raw, Encoding.UTF8);
    }

    private static string GetLicensePath()
    {
        var baseDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".beltarel");
        // The dashes are removed, so the file name is the 32-character id plus ".lic".
        var fileName = GetMachineId().Replace("-", "", StringComparison.Ordinal) + ".lic";
        return Path.Combine(baseDirectory, fileName);
    }

    /// <summary>
    /// Checked in this order; ReadCache migrates only the first one found.
    /// </summary>
    private static IEnumerable<string> GetLegacyLicensePaths()
    {
        var baseDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".beltarel");
        yield return Path.Combine(baseDirectory, "saga_manager.lic");
        yield return Path.Combine(baseDirectory, "test_saga_manager.lic");
    }

    private static string GetLocalIp()
    {
        try
        {
            using var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            // Connecting a UDP socket sends no packet. It only picks the local interface that
            // would route there, whose IPv4 address LocalEndPoint then reports.
            socket.Connect("8.8.8.8", 80);
            return socket.LocalEndPoint is System.Net.IPEndPoint ep ? ep.Address.ToString() : "unknown";
        }
        catch
        {
            return "unknown";
        }
    }

    /// <summary>
    /// Accepts only a JSON object. Keys are matched case-insensitively, so a later key that differs
    /// only in case overwrites an earlier one.
    /// </summary>
    private static Dictionary<string, bool> ReadModules(Dictionary<string, JsonElement>? server)
    {
        var list = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
        if (server == null || !server.TryGetValue("modules", out var el) || el.ValueKind != JsonValueKind.Object)
        {
            return list;
        }

        foreach (var item in el.EnumerateObject())
        {
            list[item.Name] = ReadBoolValue(item.Value);
        }

        return list;
    }

    private static bool ReadBoolValue(JsonElement el)
    {
        if (el.ValueKind == JsonValueKind.True)
        {
            return true;
        }

        if (el.ValueKind == JsonValueKind.False)
        {
            return false;
        }

        if (el.ValueKind == JsonValueKind.Number && el.TryGetInt32(out var n))
        {
            return n != 0;
        }

        if (el.ValueKind == JsonValueKind.String)
        {
            var text = el.GetString() ?? "";
            return text == "1" || text.Equals("true", StringComparison.OrdinalIgnoreCase);
        }

        // Any other kind, such as null, an array or a non-integer number, counts as enabled.
        return true;
    }

    /// <summary>
    /// Always returns a new case-insensitive dictionary, so a returned state never shares or
    /// changes the cache's module map.
    /// </summary>
    private static Dictionary<string, bool> CopyModules(Dictionary<string, bool>? source)
    {
        if (source == null || source.Count == 0)
        {
            return new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
        }

        return new Dictionary<string, bool>(source, StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// On-disk cache shape. Its snake_case names match the server's keys, which lets
    /// ApplyServerSnapshot and the file use the same field names.
    /// </summary>
    private sealed class LicenseCache
    {
        [JsonPropertyName("machine_id")]
        public string? MachineId { get; set; }

        [JsonPropertyName("licensed_to")]
        public string? LicensedTo { get; set; }

        [JsonPropertyName("license_key")]
        public string? LicenseKey { get; set; }

        [JsonPropertyName("is_licensed")]
        public bool IsLicensed { get; set; }

        [JsonPropertyName("install_date")]
        public string? InstallDate { get; set; }

        [JsonPropertyName("expiry_date")]
        public string? ExpiryDate { get; set; }

        [JsonPropertyName("days")]
        public int? Days { get; set; }

        [JsonPropertyName("activated_at")]
        public string? ActivatedAt { get; set; }

        [JsonPropertyName("last_check")]
        public string? LastCheck { get; set; }

        [JsonPropertyName("modules")]
        public Dictionary<string, bool>? Modules { get; set; }

        /// <summary>
        /// Defaults to true, so a cache file without "is_trial", or a brand-new empty cache, is
        /// treated as a trial.
        /// </summary>
        [JsonPropertyName("is_trial")]
        public bool IsTrial { get; set; } = true;
    }
}
