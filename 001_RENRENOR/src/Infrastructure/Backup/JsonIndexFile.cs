/*
 * The small JSON index files of the backup page (uploads, archive tests): one object keyed by the
 * company key that BackupService uses in archive names, in the per-user local app data folder
 * beside the settings file. Load never throws: a missing or corrupt file gives an empty index.
 * Update changes one key and rewrites the file; write errors propagate to the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace RENRENOR.Infrastructure.Backup;

internal static class JsonIndexFile
{
    private static readonly object SyncRoot = new();

    private static string PathOf(string fileName) => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "RENRENOR",
        fileName);

    /// <summary>Keys compare case-insensitively, like the archive-name prefix check.</summary>
    public static Dictionary<string, TEntry> Load<TEntry>(string fileName)
    {
        lock (SyncRoot)
        {
            try
            {
                var path = PathOf(fileName);
                if (File.Exists(path))
                {
                    var loaded = JsonSerializer.Deserialize<Dictionary<string, TEntry>>(File.ReadAllText(path));
                    if (loaded is not null)
                    {
                        return new Dictionary<string, TEntry>(loaded, StringComparer.OrdinalIgnoreCase);
                    }
                }
            }
            catch
            {
                /* corrupt or unreadable: treat as empty */
            }

            return new Dictionary<string, TEntry>(StringComparer.OrdinalIgnoreCase);
        }
    }

    public static void Update<TEntry>(string fileName, string companyKey, TEntry entry)
    {
        lock (SyncRoot)
        {
            var index = Load<TEntry>(fileName);
            index[companyKey] = entry;
            var path = PathOf(fileName);
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            File.WriteAllText(path, JsonSerializer.Serialize(index, new JsonSerializerOptions { WriteIndented = true }));
        }
    }
}
