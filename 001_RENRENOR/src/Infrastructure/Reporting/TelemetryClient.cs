/*
 * Posts one usage report as JSON to a telemetry endpoint without blocking the caller. Send starts
 * SendAsync and discards its task. SendAsync builds the payload, serializes it once, then makes up
 * to three POSTs, retrying only after server errors, 429 responses, network exceptions or
 * timeouts. Any exception ends in the outer catch, so nothing reaches the caller. The endpoint is
 * the RENRENOR_TELEMETRY_URL setting when set (e.g. the stand-in under stubs/telemetry).
 */
using System;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace RENRENOR.Infrastructure.Reporting;

public static class TelemetryClient
{
    /// <summary>Environment setting that points at another telemetry endpoint (e.g. the stand-in).</summary>
    public const string UrlVariable = "RENRENOR_TELEMETRY_URL";

    /// <summary>
    /// One client is shared by all reports; when its four-second timeout runs out, the request
    /// fails with TaskCanceledException, which is retried.
    /// </summary>
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(4) };

    public static void Send(
        string eventName,
        string module,
        bool success,
        string? details = null,
        string? companyName = null,
        long? processedRecords = null,
        long? processedBytes = null,
        double? durationMs = null)
    {
        // SendAsync runs synchronously up to its first await, so the machine-id lookup and
        // serialization happen on the caller's thread.
        _ = SendAsync(eventName, module, success, details, companyName, processedRecords, processedBytes, durationMs);
    }

    private static async Task SendAsync(
        string eventName,
        string module,
        bool success,
        string? details,
        string? companyName,
        long? processedRecords,
        long? processedBytes,
        double? durationMs)
    {
        try
        {
            var url = (Environment.GetEnvironmentVariable(UrlVariable)?.Trim() is { Length: > 0 } configured
                ? configured : "https://reports.vendor.example/api").TrimEnd('/') + "/telemetry";
            // A null event name becomes "operation"; @event serializes as "event", and null counts
            // or duration are written as JSON null.
            var payload = new
            {
                event_id = Guid.NewGuid().ToString("N"),
                machine_id = Licensing.LicensingService.GetMachineId(),
                @event = eventName ?? "operation",
                module = module ?? "",
                success,
                details = details ?? "",
                app_version = Updates.UpdateChecker.CurrentVersion.ToString(),
                hostname = Environment.MachineName,
                company_name = companyName,
                processed_records = processedRecords,
                processed_bytes = processedBytes,
                duration_ms = durationMs
            };
            var json = JsonSerializer.Serialize(payload);
            const int maxRetries = 3;
            for (var attempt = 0; attempt < maxRetries; attempt++)
            {
                try
                {
                    // A fresh request is built for each attempt, since a sent HttpRequestMessage
                    // cannot be sent again.
                    using var request = new HttpRequestMessage(HttpMethod.Post, url);
                    request.Content = new StringContent(json, Encoding.UTF8, "application/json");
                    using var response = await Http.SendAsync(request).ConfigureAwait(false);
                    if (response.IsSuccessStatusCode) return;
                    // Other 4xx codes end the loop without retrying.
                    if ((int)response.StatusCode < 500 && response.StatusCode != System.Net.HttpStatusCode.TooManyRequests)
                        return;
                }
                catch (HttpRequestException)
                {
                    // low-level network failures are retried
                }
                catch (TaskCanceledException)
                {
                    // timeout - retry
                }

                // Waits 1 s after the first failed attempt and 2 s after the second; after the
                // third the loop simply ends.
                if (attempt < maxRetries - 1)
                    await Task.Delay(1000 * (attempt + 1)).ConfigureAwait(false);
            }
        }
        catch
        {
            // fire-and-forget: ignore
        }
    }
}
