/*
 * Remembers the last archive test of each company (BackupRestoreService.TestArchive), as a small
 * JSON index keyed by the company key that BackupService uses in archive names, beside the cloud
 * index (JsonIndexFile; Load never throws). Record updates one key and rewrites the file.
 */
using System;
using System.Collections.Generic;

namespace RENRENOR.Infrastructure.Backup;

public sealed class BackupTestIndex
{
    private const string FileName = "backup-test-index.json";

    public sealed class Entry
    {
        public DateTime? LastTestAt { get; set; }
        public bool Success { get; set; }
        public string? Message { get; set; }
        /// <summary>Archive that was tested.</summary>
        public string? ArchivePath { get; set; }
    }

    public static Dictionary<string, Entry> Load() => JsonIndexFile.Load<Entry>(FileName);

    /// <summary>Called after each archive test; write errors propagate to the caller.</summary>
    public static void Record(string companyKey, BackupRestoreService.TestResult result) =>
        JsonIndexFile.Update(FileName, companyKey, new Entry
        {
            LastTestAt = DateTime.Now,
            Success = result.Success,
            Message = result.Message,
            ArchivePath = result.ArchivePath,
        });
}
