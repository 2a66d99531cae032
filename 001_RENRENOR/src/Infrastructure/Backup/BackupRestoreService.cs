/*
 * Checks and restores zip backups that hold the company database file. ExtractDatabase is the
 * shared step: it finds the database entry and streams it to a destination file while computing
 * its SHA-256. TestArchive extracts into a throwaway temp folder, opens the copy with embedded
 * Firebird to count tables and key records, then deletes it. RestoreToFolder extracts into an
 * empty folder. RestoreReplacingLive extracts beside the live file, moves the live file aside as a
 * .bak copy, moves the new file into its place, and moves the copy back if a step fails. The three
 * archive operations report failures in their result objects instead of throwing, and log each
 * step through the optional callback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using Saga.Manager.Data;

namespace RENRENOR.Infrastructure.Backup;

/// <summary>
/// Test arhivă .zip și restaurare (cont nou în Backup_Restaurari sau înlocuire bază live).
/// </summary>
public static class BackupRestoreService
{
    /// <summary>
    /// Folder name that GetRestoreRoot appends to the root path.
    /// </summary>
    public const string RestoreFolderName = "Backup_Restaurari";
    /// <summary>
    /// Entry looked for inside the archive, and the file name given to the extracted copy in
    /// TestArchive and RestoreToFolder.
    /// </summary>
    public const string ArchivedDbEntryName = "cont_baza.fdb";

    /// <summary>Subfolder sigur pentru restaurare lângă baza de bază (…\Baza de date\Backup_Restaurari\{firma}\…).</summary>
    public static string GetRestoreRoot(string sagaRootPath)
    {
        // Null becomes empty, and trailing separators are dropped so that "D:\SAGA\" and "D:\SAGA"
        // give the same root; a blank result throws instead of combining with an empty root.
        var root = (sagaRootPath ?? string.Empty).Trim().TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        if (string.IsNullOrWhiteSpace(root))
        {
            throw new ArgumentException("Calea SAGA este goală.", nameof(sagaRootPath));
        }

        return Path.Combine(root, RestoreFolderName);
    }

    /// <summary>Creează un folder nou sub Backup_Restaurari pentru firma curentă.</summary>
    public static string BuildSafeRestoreFolder(string sagaRootPath, string companyKey)
    {
        var company = SanitizePathSegment(companyKey, "FIRMA");
        // The stamp is to the second, so two calls for the same company within one second return
        // the same folder; RestoreToFolder then refuses it once cont_baza.fdb is there.
        var stamp = DateTime.Now.ToString("yyyyMMdd_HHmmss");
        return Path.Combine(GetRestoreRoot(sagaRootPath), company, stamp);
    }

    /// <summary>
    /// Reduces a key to one folder name by removing invalid file-name characters and separators and
    /// trimming dots and spaces. Blank input, or input such as "...", falls back to the given
    /// default, and the result is capped at 80 characters.
    /// </summary>
    private static string SanitizePathSegment(string value, string fallback)
    {
        var raw = (value ?? string.Empty).Trim();
        var invalid = Path.GetInvalidFileNameChars();
        var clean = new string(raw.Where(c => !invalid.Contains(c) && c != Path.DirectorySeparatorChar && c != Path.AltDirectorySeparatorChar).ToArray()).Trim('.', ' ');
        if (string.IsNullOrWhiteSpace(clean) || clean is "." or "..")
        {
            return fallback;
        }

        // The cut can expose trailing dots or spaces, so they are trimmed again; leading ones were
        // already removed, so the result cannot become empty.
        return clean.Length <= 80 ? clean : clean[..80].TrimEnd('.', ' ');
    }

    /// <summary>
    /// Filled step by step by TestArchive; a count stays null when its query failed.
    /// </summary>
    public sealed class TestResult
    {
        public bool Success { get; set; }
        public string Message { get; set; } = "";
        public string? ArchivePath { get; set; }
        public string? Sha256 { get; set; }
        public long ExtractedBytes { get; set; }
        /// <summary>
        /// Number of relations whose system flag is null or 0, meaning user tables.
        /// </summary>
        public int UserRelationCount { get; set; }
        public int? Articole { get; set; }
        public int? Clienti { get; set; }
        public int? Furnizori { get; set; }
    }

    public sealed class RestoreResult
    {
        public bool Success { get; set; }
        public string Message { get; set; } = "";
        public string? DestinationPath { get; set; }
        /// <summary>
        /// Set at the start of RestoreReplacingLive, so it marks the mode used, not that the
        /// replacement succeeded.
        /// </summary>
        public bool ReplacedLive { get; set; }
        /// <summary>
        /// Set only when a live file existed and was moved aside.
        /// </summary>
        public string? LiveBackupPath { get; set; }
    }

    public static TestResult TestArchive(string? zipPath, Action<string>? log = null)
    {
        var result = new TestResult { ArchivePath = zipPath };
        if (string.IsNullOrWhiteSpace(zipPath) || !File.Exists(zipPath))
        {
            result.Message = "Arhiva locală nu există.";
            return result;
        }

        // A new GUID folder per call keeps concurrent tests apart; the finally block removes it.
        var temp = Path.Combine(Path.GetTempPath(), "RENRENOR-backup-test", Guid.NewGuid().ToString("N"));
        var fdbPath = Path.Combine(temp, ArchivedDbEntryName);
        try
        {
            log?.Invoke("Test: verificare arhivă " + Path.GetFileName(zipPath) + "…");
            Directory.CreateDirectory(temp);
            // The hash covers the extracted database bytes, not the zip file.
            result.Sha256 = ExtractDatabase(zipPath, fdbPath);
            result.ExtractedBytes = new FileInfo(fdbPath).Length;

            log?.Invoke("Test: deschidere FDB extras (Firebird embedded)…");
            // Throws when the copy has no user tables, which lands in the catch with Success
            // false.
            ProbeDatabase(fdbPath, result);
            result.Success = true;
            result.Message = BuildTestOkMessage(result);
            log?.Invoke("Test OK: " + result.Message);
        }
        catch (Exception ex)
        {
            result.Success = false;
            result.Message = ex.Message;
            log?.Invoke("Test eșuat: " + ex.Message);
        }
        finally
        {
            TryDeleteDirectory(temp);
        }

        return result;
    }

    public static RestoreResult RestoreToFolder(string? zipPath, string destFolder, Action<string>? log = null)
    {
        var result = new RestoreResult();
        if (string.IsNullOrWhiteSpace(zipPath) || !File.Exists(zipPath))
        {
            result.Message = "Arhiva locală nu există.";
            return result;
        }

        if (string.IsNullOrWhiteSpace(destFolder))
        {
            result.Message = "Folderul de restaurare este gol.";
            return result;
        }

        try
        {
            Directory.CreateDirectory(destFolder);
            var destFile = Path.Combine(destFolder, ArchivedDbEntryName);
            // Checked before extracting, because ExtractDatabase opens with FileMode.Create and
            // would overwrite an existing database.
            if (File.Exists(destFile))
            {
                result.Message = "În folder există deja cont_baza.fdb. Alege un folder gol.";
                return result;
            }

            log?.Invoke("Restaurare: extragere în " + destFolder + "…");
            ExtractDatabase(zipPath, destFile);
            result.DestinationPath = destFile;
            result.Success = true;
            result.Message = "Restaurat: " + destFile;
            log?.Invoke(result.Message);
        }
        catch (Exception ex)
        {
            result.Message = ex.Message;
            log?.Invoke("Restaurare eșuată: " + ex.Message);
        }

        return result;
    }

    /// <summary>
    /// Înlocuiește fișierul FDB activ. Închide mai întâi SAGA și alte conexiuni la această bază.
    /// Copia anterioară: cont_baza.fdb.bak-yyyyMMdd_HHmmss
    /// </summary>
    public static RestoreResult RestoreReplacingLive(string? zipPath, string liveDbPath, Action<string>? log = null)
    {
        var result = new RestoreResult { ReplacedLive = true };
        if (string.IsNullOrWhiteSpace(zipPath) || !File.Exists(zipPath))
        {
            result.Message = "Arhiva locală nu există.";
            return result;
        }

        if (string.IsNullOrWhiteSpace(liveDbPath))
        {
            result.Message = "Calea bazei live lipsește.";
            return result;
        }

        var liveDir = Path.GetDirectoryName(liveDbPath);
        if (string.IsNullOrEmpty(liveDir))
        {
            result.Message = "Calea bazei live este invalidă.";
            return result;
        }

        var stamp = DateTime.Now.ToString("yyyyMMdd_HHmmss");
        // The temp file sits in the live file's own directory, so both moves stay within one
        // folder; a leftover from an earlier run is deleted first.
        var tempFile = Path.Combine(liveDir, "cont_baza.fdb.restore-tmp");
        // The backup name is the full live path plus ".bak-" and the stamp, kept in the same
        // folder.
        var bakFile = liveDbPath + ".bak-" + stamp;

        try
        {
            if (File.Exists(tempFile))
            {
                File.Delete(tempFile);
            }

            log?.Invoke("Restaurare live: extragere temporară…");
            // Extraction runs before the live file is touched, so an archive with no database
            // entry leaves the live file untouched.
            ExtractDatabase(zipPath, tempFile);

            if (File.Exists(liveDbPath))
            {
                log?.Invoke("Restaurare live: păstrare copie " + Path.GetFileName(bakFile) + "…");
                // If the live file is locked or the backup name exists, this throws; the rollback
                // then finds the live file still present and does nothing.
                File.Move(liveDbPath, bakFile);
                result.LiveBackupPath = bakFile;
            }

            // If this move fails, the live path is empty and the .bak file exists, which is the
            // case TryRollbackLive's condition restores.
            File.Move(tempFile, liveDbPath);
            result.DestinationPath = liveDbPath;
            result.Success = true;
            result.Message = "Baza live a fost înlocuită. Copia anterioară: " + (result.LiveBackupPath ?? "—");
            log?.Invoke(result.Message);
        }
        catch (Exception ex)
        {
            TryRollbackLive(liveDbPath, bakFile, tempFile, log);
            result.Message = "Nu s-a putut înlocui baza live (închide SAGA pe această firmă): " + ex.Message;
            log?.Invoke(result.Message);
        }
        finally
        {
            // On success the temp file was already moved, so this only cleans up after failures.
            TryDeleteFile(tempFile);
        }

        return result;
    }

    private static void TryRollbackLive(string liveDbPath, string bak, string tmp, Action<string>? log)
    {
        try
        {
            // Moves the backup back only when the live path is empty, so a live file that was
            // already replaced or never moved is left alone.
            if (!File.Exists(liveDbPath) && File.Exists(bak))
            {
                File.Move(bak, liveDbPath);
                log?.Invoke("Rollback: baza live a fost readusă din " + Path.GetFileName(bak) + ".");
            }
        }
        catch (Exception rollback)
        {
            log?.Invoke("Rollback eșuat: " + rollback.Message);
        }

        // The caller's finally block deletes the same temp file again; the second delete finds
        // nothing.
        TryDeleteFile(tmp);
    }

    private static string ExtractDatabase(string zipPath, string destFile)
    {
        using var fs = new FileStream(zipPath, FileMode.Open, FileAccess.Read, FileShare.Read);
        using var archive = new ZipArchive(fs, ZipArchiveMode.Read);
        // Throws IOException when no matching entry exists, so callers get one error path for a
        // bad archive.
        var entry = FindDbEntry(archive);
        if (entry == null)
        {
            throw new IOException("Arhiva nu conține cont_baza.fdb.");
        }

        var destDir = Path.GetDirectoryName(destFile);
        if (!string.IsNullOrEmpty(destDir))
        {
            Directory.CreateDirectory(destDir);
        }

        using var input = entry.Open();
        // FileMode.Create truncates any existing destination file.
        using var output = new FileStream(destFile, FileMode.Create, FileAccess.Write, FileShare.None);
        using var sha = SHA256.Create();
        // Bytes written through the CryptoStream reach the output file and are hashed on the way.
        using var crypto = new CryptoStream(output, sha, CryptoStreamMode.Write);
        input.CopyTo(crypto);
        // Completes the hash so that sha.Hash is set; the result is 64 uppercase hex characters.
        crypto.FlushFinalBlock();
        return Convert.ToHexString(sha.Hash!);
    }

    private static ZipArchiveEntry? FindDbEntry(ZipArchive archive)
    {
        // GetEntry matches only the exact path at the archive root.
        var direct = archive.GetEntry(ArchivedDbEntryName);
        if (direct != null)
        {
            return direct;
        }

        // Fallback: the first entry, in archive order, whose file name matches in any folder,
        // ignoring case.
        return archive.Entries.FirstOrDefault(e =>
            string.Equals(Path.GetFileName(e.FullName), ArchivedDbEntryName, StringComparison.OrdinalIgnoreCase));
    }

    private static void ProbeDatabase(string fdbPath, TestResult result)
    {
        // The embedded runtime is prepared before a connection is opened.
        FirebirdEmbeddedRuntime.EnsureRuntime();
        using var con = FirebirdHelper.OpenEmbedded(fdbPath);

        result.UserRelationCount = FirebirdHelper.ScalarInt(con, "SELECT COUNT(*) FROM RDB$RELATIONS WHERE COALESCE(RDB$SYSTEM_FLAG, 0) = 0");
        // Any failure, such as a missing table, makes a count null instead of failing the test.
        result.Articole = TryCount(con, "ARTICOLE");
        result.Clienti = TryCount(con, "CLIENTI");
        result.Furnizori = TryCount(con, "FURNIZORI");

        // Checked after the counts, so an exception here still carries the counts in the result
        // object.
        if (result.UserRelationCount <= 0)
        {
            throw new IOException("FDB-ul extras s-a deschis, dar nu conține tabele utilizator.");
        }
    }

    private static int? TryCount(global::FirebirdSql.Data.FirebirdClient.FbConnection con, string table)
    {
        try
        {
            return FirebirdHelper.ScalarInt(con, "SELECT COUNT(*) FROM " + table);
        }
        catch
        {
            return null;
        }
    }

    private static string BuildTestOkMessage(TestResult r)
    {
        // For example, 1,572,864 bytes gives "1.5 MB" and 512,000 bytes gives "500 KB".
        var size = r.ExtractedBytes >= 1024 * 1024
            ? (r.ExtractedBytes / 1024.0 / 1024.0).ToString("0.0") + " MB"
            : (r.ExtractedBytes / 1024.0).ToString("0") + " KB";
        // The record counts are added only when at least one is known; unknown ones show as a
        // dash.
        var tables = r.Articole.HasValue || r.Clienti.HasValue || r.Furnizori.HasValue
            ? " · articole " + (r.Articole?.ToString() ?? "—")
              + ", clienți " + (r.Clienti?.ToString() ?? "—")
              + ", furnizori " + (r.Furnizori?.ToString() ?? "—")
            : "";

        return "arhivă validă, " + size + ", " + r.UserRelationCount + " tabele" + tables;
    }

    /// <summary>
    /// Gives one retry after 250 ms; a second failure is ignored and leaves the folder behind.
    /// </summary>
    private static void TryDeleteDirectory(string? dir)
    {
        if (string.IsNullOrWhiteSpace(dir) || !Directory.Exists(dir))
        {
            return;
        }

        try
        {
            Directory.Delete(dir, recursive: true);
        }
        catch
        {
            try
            {
                Thread.Sleep(250);
                Directory.Delete(dir, recursive: true);
            }
            catch
            {
                // best effort
            }
        }
    }

    /// <summary>
    /// Missing paths and delete errors are ignored, so cleanup never hides the caller's real
    /// result.
    /// </summary>
    private static void TryDeleteFile(string? path)
    {
        try
        {
            if (!string.IsNullOrWhiteSpace(path) && File.Exists(path))
            {
                File.Delete(path);
            }
        }
        catch
        {
            // best effort
        }
    }
}
