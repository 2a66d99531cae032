/*
 * Remembers which company archives were uploaded to the SFTP host, as a small JSON object keyed by
 * the same company key BackupService uses in archive names. It lives in the per-user local app data
 * folder beside the settings file, since Load takes no root path. Load never throws: a missing or
 * corrupt file gives an empty index. Record updates one key and rewrites the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace RENRENOR.Infrastructure.Backup;

public sealed class CloudBackupIndex
{
    private static readonly object SyncRoot = new();

    private static string FilePath => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "RENRENOR",
        "cloud-backup-index.json");

    public sealed class Entry
    {
        public DateTime? LastCloudBackupAt { get; set; }
        /// <summary>Remote path of the last uploaded archive.</summary>
        public string? RemotePath { get; set; }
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

    /// <summary>Called after a successful upload; write errors propagate to the uploader.</summary>
    public static void Record(string companyKey, DateTime uploadedAt, string? remotePath)
    {
        lock (SyncRoot)
        {
            var index = Load();
            index[companyKey] = new Entry { LastCloudBackupAt = uploadedAt, RemotePath = remotePath };
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(index, new JsonSerializerOptions { WriteIndented = true }));
        }
    }
}
