/*
 * Remembers the last archive test of each company (BackupRestoreService.TestArchive), as a small
 * JSON object keyed by the company key that BackupService uses in archive names, beside the cloud
 * index in the per-user local app data folder. Load never throws: a missing or corrupt file gives
 * an empty index. Record updates one key and rewrites the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace RENRENOR.Infrastructure.Backup;

public sealed class BackupTestIndex
{
    private static readonly object SyncRoot = new();

    private static string FilePath => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "RENRENOR",
        "backup-test-index.json");

    public sealed class Entry
    {
        public DateTime? LastTestAt { get; set; }
        public bool Success { get; set; }
        public string? Message { get; set; }
        /// <summary>Archive that was tested.</summary>
        public string? ArchivePath { get; set; }
    }

    /// <summary>Keys compare case-insensitively, like the archive-name prefix check.</summary>
    public static Dictionary<string, Entry> Load()
    {
        lock (SyncRoot)
        {
            try
            {
                if (File.Exists(FilePath))
                {
                    var loaded = JsonSerializer.Deserialize<Dictionary<string, Entry>>(File.ReadAllText(FilePath));
                    if (loaded is not null)
                    {
                        return new Dictionary<string, Entry>(loaded, StringComparer.OrdinalIgnoreCase);
                    }
                }
            }
            catch
            {
                /* corrupt or unreadable: treat as empty */
            }

            return new Dictionary<string, Entry>(StringComparer.OrdinalIgnoreCase);
        }
    }

    /// <summary>Called after each archive test; write errors propagate to the caller.</summary>
    public static void Record(string companyKey, BackupRestoreService.TestResult result)
    {
        lock (SyncRoot)
        {
            var index = Load();
            index[companyKey] = new Entry
            {
                LastTestAt = DateTime.Now,
                Success = result.Success,
                Message = result.Message,
                ArchivePath = result.ArchivePath,
            };
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(index, new JsonSerializerOptions { WriteIndented = true }));
        }
    }
}
