/*
 * Remembers which company archives were uploaded to the SFTP host, as a small JSON index keyed by
 * the same company key BackupService uses in archive names (JsonIndexFile: per-user local app data
 * folder beside the settings file, since Load takes no root path; Load never throws). Record
 * updates one key and rewrites the file.
 */
using System;
using System.Collections.Generic;

namespace RENRENOR.Infrastructure.Backup;

public sealed class CloudBackupIndex
{
    private const string FileName = "cloud-backup-index.json";

    public sealed class Entry
    {
        public DateTime? LastCloudBackupAt { get; set; }
        /// <summary>Remote path of the last uploaded archive.</summary>
        public string? RemotePath { get; set; }
    }

    public static Dictionary<string, Entry> Load() => JsonIndexFile.Load<Entry>(FileName);

    /// <summary>Called after a successful upload; write errors propagate to the uploader.</summary>
    public static void Record(string companyKey, DateTime uploadedAt, string? remotePath) =>
        JsonIndexFile.Update(FileName, companyKey, new Entry { LastCloudBackupAt = uploadedAt, RemotePath = remotePath });
}
