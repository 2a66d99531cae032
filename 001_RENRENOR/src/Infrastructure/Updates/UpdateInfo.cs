/*
 * Update check against a small JSON version file {version, downloadUrl, notes, mandatory}. The feed
 * address comes from the RENRENOR_UPDATE_URL environment setting; without it the check fails with a
 * clear message. A newer published version (System.Version comparison against the installed 1.8)
 * yields an UpdateInfo, otherwise null. The last notified version is kept in a one-line file in the
 * per-user local app data folder, so a toast is shown once per version across runs.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;

namespace RENRENOR.Infrastructure.Updates;

public sealed class UpdateInfo
{
    [JsonPropertyName("version")]
    public string Version { get; set; } = "";

    [JsonPropertyName("downloadUrl")]
    public string? DownloadUrl { get; set; }

    [JsonPropertyName("notes")]
    public string? Notes { get; set; }

    [JsonPropertyName("mandatory")]
    public bool Mandatory { get; set; }
}

public static class UpdateChecker
{
    public const string UpdateUrlVariable = "RENRENOR_UPDATE_URL";
    public static readonly Version CurrentVersion = new(1, 8);

    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(15) };

    private static string StateFile => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "RENRENOR", "update-notified.txt");

    /// <summary>Returns the published update when it is newer than the installed version, else null.</summary>
    public static async Task<UpdateInfo?> CheckForUpdateAsync()
    {
        var url = Environment.GetEnvironmentVariable(UpdateUrlVariable)?.Trim();
        if (string.IsNullOrEmpty(url))
            throw new InvalidOperationException($"Adresa serverului de actualizări nu este configurată ({UpdateUrlVariable}).");

        var json = await Http.GetStringAsync(url).ConfigureAwait(false);
        var info = JsonSerializer.Deserialize<UpdateInfo>(json);
        if (info == null || !Version.TryParse(info.Version?.Trim(), out var published))
            throw new InvalidDataException("Fișierul de versiune de pe server nu este valid.");

        return published > CurrentVersion ? info : null;
    }

    public static string? LastNotifiedVersion
    {
        get
        {
            try { return File.Exists(StateFile) ? File.ReadAllText(StateFile).Trim() : null; }
            catch { return null; }
        }
        set
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(StateFile)!);
                File.WriteAllText(StateFile, value ?? "");
            }
            catch
            {
                /* ignore */
            }
        }
    }

    /// <summary>Opens an http(s) download link in the default browser; other schemes are ignored.</summary>
    public static void OpenDownload(string url)
    {
        if (!Uri.TryCreate(url, UriKind.Absolute, out var uri) || (uri.Scheme != Uri.UriSchemeHttps && uri.Scheme != Uri.UriSchemeHttp))
            return;
        try { Process.Start(new ProcessStartInfo(uri.AbsoluteUri) { UseShellExecute = true }); }
        catch { /* ignore */ }
    }
}
