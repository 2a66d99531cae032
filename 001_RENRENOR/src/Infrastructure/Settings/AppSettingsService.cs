/*
 * Loads and saves one JSON settings object in the per-user local app data folder and keeps it in
 * memory. Load reads the file once and caches the result. Save replaces the cache and rewrites the
 * file, so every later Load returns the instance last saved rather than re-reading the disk. Both
 * normalize the object first, keeping the accounting root path and the stale-backup threshold in
 * their allowed forms. A single lock serializes loads and saves, and read or write errors never
 * reach the caller. ProtectSecret / UnprotectSecret turn the VPS and SMTP passwords into the
 * DPAPI-protected Base64 text that the settings object stores.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace RENRENOR.Infrastructure.Settings;

/// <summary>
/// Persistă setările globale ale aplicației (module, preferințe).
/// </summary>
public static class AppSettingsService
{
    /// <summary>
    /// The path is recomputed on each access.
    /// </summary>
    private static string FilePath
    {
        get
        {
            var folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            return Path.Combine(folder, "RENRENOR", "app-settings.json");
        }
    }

    private static AppSettings? _cached;
    private static readonly object SyncRoot = new();

    public static AppSettings Load()
    {
        lock (SyncRoot)
        {
            // Once the settings are cached, the file is not read again in this process, even if it
            // changes on disk.
            if (_cached is not null)
            {
                return _cached;
            }

            try
            {
                var path = FilePath;
                if (File.Exists(path))
                {
                    var json = File.ReadAllText(path);
                    var loaded = JsonSerializer.Deserialize<AppSettings>(json);
                    // A file holding JSON null deserializes to null and, like a corrupt file,
                    // falls through to defaults. The defaults are then cached, and the file is
                    // left untouched until the next Save.
                    if (loaded is not null)
                    {
                        Normalize(loaded);
                        _cached = loaded;
                        return _cached;
                    }
                }
            }
            catch
            {
                // setări corupte — folosim defaults
            }

            _cached = new AppSettings();
            return _cached;
        }
    }

    public static void Save(AppSettings settings)
    {
        if (settings is null) return;
        lock (SyncRoot)
        {
            // Normalizes the caller's own object in place. The cache is updated before writing, so
            // the in-memory settings stay current even when the disk write fails.
            Normalize(settings);
            _cached = settings;
            try
            {
                var path = FilePath;
                var dir = Path.GetDirectoryName(path);
                if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
                var json = JsonSerializer.Serialize(settings, new JsonSerializerOptions { WriteIndented = true });
                WriteAllTextAtomic(path, json);
            }
            catch
            {
                // best-effort — dacă nu putem salva, pornim cu ce e în memorie pentru sesiunea curentă
            }
        }
    }

    /// <summary>
    /// Writes a uniquely named temp file beside the target, then moves it over the target, so the
    /// settings file is replaced whole rather than left half-written. After a successful move the
    /// temp file no longer exists, so the cleanup only removes it when the write or the move
    /// failed.
    /// </summary>
    private static void WriteAllTextAtomic(string path, string contents)
    {
        var tmp = path + ".tmp-" + Guid.NewGuid().ToString("N");
        try
        {
            File.WriteAllText(tmp, contents);
            File.Move(tmp, path, overwrite: true);
        }
        finally
        {
            // Never leave an orphan tmp file behind.
            if (File.Exists(tmp))
            {
                File.Delete(tmp);
            }
        }
    }

    /// <summary>
    /// Turns a password into the Base64 text kept in the *PasswordProtected fields: on Windows it
    /// is encrypted with DPAPI for the current user, elsewhere (tests, no DPAPI) only Base64
    /// encoded. A blank password gives "", which means no stored password.
    /// </summary>
    public static string ProtectSecret(string? plain)
    {
        if (string.IsNullOrEmpty(plain)) return "";
        var bytes = Encoding.UTF8.GetBytes(plain);
        if (OperatingSystem.IsWindows())
            bytes = ProtectedData.Protect(bytes, SecretEntropy, DataProtectionScope.CurrentUser);
        return Convert.ToBase64String(bytes);
    }

    /// <summary>
    /// Reverses ProtectSecret. A value that cannot be read back (corrupt, or encrypted by another
    /// Windows user or machine) gives "", so the password simply has to be typed again.
    /// </summary>
    public static string UnprotectSecret(string? stored)
    {
        if (string.IsNullOrWhiteSpace(stored)) return "";
        try
        {
            var bytes = Convert.FromBase64String(stored);
            if (OperatingSystem.IsWindows())
                bytes = ProtectedData.Unprotect(bytes, SecretEntropy, DataProtectionScope.CurrentUser);
            return Encoding.UTF8.GetString(bytes);
        }
        catch
        {
            return "";
        }
    }

    private static readonly byte[] SecretEntropy = Encoding.UTF8.GetBytes("RENRENOR.AppSettings");

    /// <summary>
    /// A blank root path gets the default. Otherwise surrounding spaces and trailing slashes are
    /// removed, so " D:\Acc\ " becomes "D:\Acc". Any stale-days value other than 7, 15 or 30, such
    /// as 0 or 10, becomes 15.
    /// </summary>
    private static void Normalize(AppSettings settings)
    {
        if (string.IsNullOrWhiteSpace(settings.SagaRootPath))
        {
            settings.SagaRootPath = @"C:\SAGA C.3.0";
        }
        else
        {
            settings.SagaRootPath = settings.SagaRootPath.Trim().TrimEnd('\\', '/');
        }

        if (settings.BackupStaleDays is not (7 or 15 or 30))
        {
            settings.BackupStaleDays = 15;
        }
    }
}

/// <summary>
/// A plain data object that is serialized as is. Its property initializers supply the defaults for
/// a new instance and for any property missing from the JSON file.
/// </summary>
public sealed class AppSettings
{
    public bool ModulePortfolioEnabled { get; set; }
    public bool ModuleCloneEnabled { get; set; }
    public bool BackupScheduleEnabled { get; set; }
    public int BackupScheduleScopeIndex { get; set; }
    public int BackupScheduleIntervalDays { get; set; } = 1;
    public int BackupDestinationIndex { get; set; } = 2;
    public DateTime? LastScheduledBackupUtc { get; set; }

    // ── SAGA & Notifications ──
    public string SagaRootPath { get; set; } = @"C:\SAGA C.3.0";
    public bool MinimizeToTrayEnabled { get; set; } = true;
    public bool NotifyOnActionComplete { get; set; } = true;
    public bool NotifyMissingBackup { get; set; } = true;
    public bool NotifyLicenseExpiringSoon { get; set; } = true;
    public int BackupStaleDays { get; set; } = 15;          // 7 / 15 / 30

    // ── VPS / SFTP ──
    public string VpsHost { get; set; } = "";
    public int VpsPort { get; set; } = 22;
    public string VpsUsername { get; set; } = "";
    /// <summary>DPAPI‑encrypted password (Base64). Empty = no stored password.</summary>
    public string VpsPasswordProtected { get; set; } = "";
    public string VpsPrivateKeyPath { get; set; } = "";
    public string VpsRemotePath { get; set; } = "/backups/saga";

    // ── SMTP mail (send reports / archives) ──
    public string MailSmtpHost { get; set; } = "";
    public int MailSmtpPort { get; set; } = 587;
    public string MailSmtpUsername { get; set; } = "";
    /// <summary>DPAPI‑encrypted SMTP password (Base64). Empty = no stored password.</summary>
    public string MailSmtpPasswordProtected { get; set; } = "";
    public string MailFrom { get; set; } = "";
    public bool MailSmtpUseSsl { get; set; } = true;
    public string MailSmtpSecurity { get; set; } = "tls";
}
