/*
 * Creates and inspects zip backups of company databases in a fixed folder under the accounting
 * package root. CreateBackup streams the database into a single archive entry while hashing it. It
 * then reopens the archive, hashes the decompressed entry, and only on a match moves the temp
 * archive to its final name "<key>__<yyyyMMdd_HHmmss>.zip". ScanStatus and RefreshOne read those
 * names back: for each company they pick the file with its key prefix and the newest timestamp.
 * They then merge entries from the cloud and verification indexes, which are keyed by the same
 * company key, so GetCompanyKey links writing backups to finding them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using RENRENOR.Core;

namespace RENRENOR.Infrastructure.Backup;

public static class BackupService
{
    private const string BackupFolderName = "Backup_Arhive";
    // Numele intrării bazei de date în arhiva ZIP.
    private const string ArchivedDbEntryName = "cont_baza.fdb";
    /// <summary>
    /// Matches only names ending in a double underscore, a timestamp and .zip, so temp files ending
    /// in .tmp never count as backups.
    /// </summary>
    private static readonly Regex TimestampSuffix = new(@"__(\d{8}_\d{6})\.zip$", RegexOptions.IgnoreCase);

    /// <summary>
    /// Trims spaces and trailing slashes before combining the paths. A blank root throws
    /// ArgumentException, which the status methods catch.
    /// </summary>
    public static string GetBackupRoot(string sagaRootPath)
    {
        var root = (sagaRootPath ?? string.Empty).Trim().TrimEnd('\\', '/');
        if (string.IsNullOrWhiteSpace(root))
        {
            throw new ArgumentException("Calea SAGA este goală.", nameof(sagaRootPath));
        }

        return Path.Combine(root, BackupFolderName);
    }

    /// <summary>Key used in archive filename: database folder name (e.g. "db bucuresti").</summary>
    public static string GetCompanyKey(SagaCompany company)
    {
        if (company is null)
        {
            throw new ArgumentNullException(nameof(company));
        }

        // The key is the name of the folder that holds the database file: ...\Firma A\base.fdb
        // gives "Firma A", which becomes "Firma_A". Without a usable path, the company name is
        // used instead.
        var dbPath = (company.DatabasePath ?? string.Empty).Trim();
        var folderName = string.IsNullOrWhiteSpace(dbPath)
            ? null
            : Path.GetFileName(Path.GetDirectoryName(dbPath)?.TrimEnd('\\', '/'));

        if (string.IsNullOrWhiteSpace(folderName))
        {
            folderName = company.Name;
        }

        return Sanitize(folderName);
    }

    /// <summary>
    /// Replaces invalid file-name characters, then spaces, with underscores. A blank value gives
    /// the fixed fallback "FIRMA", so all companies without a name share that key.
    /// </summary>
    private static string Sanitize(string value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return "FIRMA";
        }

        var invalid = Path.GetInvalidFileNameChars();
        var cleaned = new string(value.Trim().Select(c => invalid.Contains(c) ? '_' : c).ToArray());
        cleaned = cleaned.Replace(' ', '_');
        return cleaned.Length > 0 ? cleaned : "FIRMA";
    }

    /// <summary>
    /// Scans the SAGA root's Backup_Arhive folder and returns backup status per company.
    /// </summary>
    public static List<CompanyBackupInfo> ScanStatus(string sagaRootPath, IEnumerable<SagaCompany> companies)
    {
        var result = new List<CompanyBackupInfo>();

        // Any failure to locate or list the backup folder leaves the file list empty. Every
        // company is then reported without a local backup instead of the method throwing.
        string? backupRoot;
        try
        {
            backupRoot = GetBackupRoot(sagaRootPath);
        }
        catch
        {
            backupRoot = null;
        }

        var existingFiles = Array.Empty<string>();
        if (!string.IsNullOrEmpty(backupRoot) && Directory.Exists(backupRoot))
        {
            try
            {
                existingFiles = Directory.GetFiles(backupRoot, "*.zip");
            }
            catch
            {
                existingFiles = Array.Empty<string>();
            }
        }

        var cloudIndex = CloudBackupIndex.Load();
        var verifyIndex = BackupTestIndex.Load();
        var fiscalByCompanyCode = SagaCompanyFiscalCodeService.LoadCodFiscalByCompanyCode(sagaRootPath);

        // A null companies sequence yields an empty result.
        foreach (var company in companies ?? Enumerable.Empty<SagaCompany>())
        {
            var key = GetCompanyKey(company);
            var info = new CompanyBackupInfo(company, key);
            info.CodFiscal = SagaCompanyFiscalCodeService.Lookup(fiscalByCompanyCode, company?.Code);
            ApplyLatestBackup(info, existingFiles);
            ApplyCloudIndex(info, cloudIndex);
            // Verification data is looked up by the same sanitized key that archive file names
            // use.
            info.ApplyVerifyIndex(verifyIndex.TryGetValue(key, out var vEntry) ? vEntry : null);
            result.Add(info);
        }

        return result;
    }

    /// <summary>
    /// Updates one existing info object in place. Unlike ScanStatus, errors from listing the folder
    /// propagate here, and the fiscal code is not refreshed. A blank root returns with the info
    /// unchanged.
    /// </summary>
    public static void RefreshOne(string sagaRootPath, CompanyBackupInfo info)
    {
        if (info is null)
        {
            return;
        }

        string backupRoot;
        try
        {
            backupRoot = GetBackupRoot(sagaRootPath);
        }
        catch
        {
            return;
        }

        var existingFiles = Directory.Exists(backupRoot)
            ? Directory.GetFiles(backupRoot, "*.zip")
            : Array.Empty<string>();

        ApplyLatestBackup(info, existingFiles);
        ApplyCloudIndex(info, CloudBackupIndex.Load());
        var verifyIndex = BackupTestIndex.Load();
        info.ApplyVerifyIndex(verifyIndex.TryGetValue(info.CompanyKey, out var vEntry) ? vEntry : null);
    }

    /// <summary>
    /// Clears the cloud fields when the key is absent, so a value from an earlier scan does not
    /// remain.
    /// </summary>
    private static void ApplyCloudIndex(CompanyBackupInfo info, IReadOnlyDictionary<string, CloudBackupIndex.Entry> cloudIndex)
    {
        if (info is null || cloudIndex is null)
        {
            return;
        }

        if (cloudIndex.TryGetValue(info.CompanyKey, out var entry) && entry is not null)
        {
            info.HasCloudBackup = true;
            info.LastCloudBackupAt = entry.LastCloudBackupAt;
        }
        else
        {
            info.HasCloudBackup = false;
            info.LastCloudBackupAt = null;
        }
    }

    private static void ApplyLatestBackup(CompanyBackupInfo info, string[] existingFiles)
    {
        // The double underscore in the prefix stops key "A" from matching files of key "AB", and
        // the prefix check ignores case. The timestamp comes from the file name, not from the
        // file's dates.
        var prefix = info.CompanyKey + "__";
        var latest = existingFiles
            .Select(path => new { Path = path, FileName = Path.GetFileName(path) })
            .Where(x => x.FileName.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            .Select(x => new { x.Path, Match = TimestampSuffix.Match(x.FileName) })
            .Where(x => x.Match.Success)
            .Select(x => new
            {
                x.Path,
                Timestamp = DateTime.ParseExact(
                    x.Match.Groups[1].Value,
                    "yyyyMMdd_HHmmss",
                    CultureInfo.InvariantCulture),
            })
            .OrderByDescending(x => x.Timestamp)
            .FirstOrDefault();

        // When no file matches, all four fields are reset, which also clears values left from an
        // earlier call.
        if (latest is null)
        {
            info.HasBackup = false;
            info.LastBackupAt = null;
            info.LastBackupSizeBytes = 0;
            info.LastBackupFilePath = null;
            return;
        }

        // A file whose size cannot be read still counts as a backup, with a size of 0.
        long size = 0;
        try
        {
            size = new FileInfo(latest.Path).Length;
        }
        catch
        {
            /* ignore */
        }

        info.HasBackup = true;
        info.LastBackupAt = latest.Timestamp;
        info.LastBackupSizeBytes = size;
        info.LastBackupFilePath = latest.Path;
    }

    /// <summary>
    /// Throws when the database file is missing or the root is blank. Read or archive errors are
    /// rethrown as IOException after the temp archive is removed. Returns the final archive path.
    /// </summary>
    public static string CreateBackup(string sagaRootPath, SagaCompany company, Action<string>? log = null)
    {
        if (company is null)
        {
            throw new ArgumentNullException(nameof(company));
        }

        var dbFile = (company.DatabasePath ?? string.Empty).Trim();
        if (string.IsNullOrWhiteSpace(dbFile) || !File.Exists(dbFile))
        {
            throw new FileNotFoundException("Baza de date a firmei nu a fost găsită.", dbFile);
        }

        var backupRoot = GetBackupRoot(sagaRootPath);
        Directory.CreateDirectory(backupRoot);

        var companyKey = GetCompanyKey(company);
        // Uses local clock time at one-second resolution, so a second backup of the same company
        // within the same second replaces the first one below.
        var timestamp = DateTime.Now.ToString("yyyyMMdd_HHmmss");
        var fileName = $"{companyKey}__{timestamp}.zip";
        var zipPath = Path.Combine(backupRoot, fileName);
        // The archive is built under a .tmp name, so a failed or unverified run never leaves a
        // file that status scans would count.
        var tempZipPath = Path.Combine(backupRoot, fileName + ".tmp");

        log?.Invoke($"Backup: citire bază de date pentru „{company.Name}”...");

        // SHA256 calculat pe fluxul bazei de date în timp ce e scris în arhivă.
        string fileHash;
        try
        {
            if (File.Exists(tempZipPath))
            {
                File.Delete(tempZipPath);
            }

            // ReadWrite and Delete sharing lets this read open a database that another process
            // holds open for writing.
            using (var dbStream = new FileStream(
                       dbFile,
                       FileMode.Open,
                       FileAccess.Read,
                       FileShare.ReadWrite | FileShare.Delete))
            using (var sha = SHA256.Create())
            using (var zipStream = new FileStream(tempZipPath, FileMode.Create, FileAccess.Write, FileShare.None))
            using (var archive = new ZipArchive(zipStream, ZipArchiveMode.Create))
            {
                var entry = archive.CreateEntry(ArchivedDbEntryName, CompressionLevel.Optimal);
                using var entryStream = entry.Open();
                // The hash is taken over the uncompressed bytes as they pass into the entry, so
                // the database is read only once.
                using var hashingStream = new CryptoStream(entryStream, sha, CryptoStreamMode.Write);
                dbStream.CopyTo(hashingStream);
                // Finalizes the hash, so sha.Hash is only read after this call.
                hashingStream.FlushFinalBlock();
                fileHash = BitConverter.ToString(sha.Hash!).Replace("-", string.Empty);
            }
        }
        catch (Exception ex)
        {
            TryDelete(tempZipPath);
            throw new IOException($"Nu s-a putut citi/arhiva baza de date: {ex.Message}", ex);
        }

        log?.Invoke("Backup: verificare integritate arhivă...");

        // Re-reads the finished archive and hashes the decompressed entry. A mismatch means the
        // stored data does not round-trip, so the temp file is discarded. Both hashes are
        // uppercase hex with no dashes.
        var zippedHash = ComputeZipEntryHash(tempZipPath);
        if (!string.Equals(fileHash, zippedHash, StringComparison.OrdinalIgnoreCase))
        {
            TryDelete(tempZipPath);
            throw new IOException("Verificarea checksum a eșuat — arhiva de backup nu a fost păstrată.");
        }

        // File.Move without overwrite fails on an existing target, so an archive with the same
        // name is deleted first.
        if (File.Exists(zipPath))
        {
            File.Delete(zipPath);
        }

        File.Move(tempZipPath, zipPath);

        log?.Invoke($"Backup: arhivă creată — {fileName}.");
        return zipPath;
    }

    private static string ComputeZipEntryHash(string zipPath)
    {
        using var zipStream = new FileStream(zipPath, FileMode.Open, FileAccess.Read, FileShare.Read);
        using var archive = new ZipArchive(zipStream, ZipArchiveMode.Read);
        var entry = archive.GetEntry(ArchivedDbEntryName) ?? throw new IOException($"Arhiva de backup nu conține {ArchivedDbEntryName}.");
        using var entryStream = entry.Open();
        using var sha = SHA256.Create();
        var hash = sha.ComputeHash(entryStream);
        return BitConverter.ToString(hash).Replace("-", string.Empty);
    }

    /// <summary>
    /// Deletion failures are ignored so that the caller sees the original error.
    /// </summary>
    private static void TryDelete(string path)
    {
        try
        {
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }
        catch { }
    }
}
