/*
 * Plumbing shared by the import/export services of the Services namespace: the zip with
 * manifest.json (ExportManifest) and one indented JSON entry per list, the check that an archive
 * holds the export an import expects, and the mapping between the rows of a SAGA table and a DTO
 * whose property names are the column names. Column names come from the DTO's properties and are
 * quoted, so the lowercase "plan" stays itself; every value travels as a parameter.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.Json;
using FirebirdSql.Data.FirebirdClient;
using RENRENOR.Legacy.Wpf.Models;
using Saga.Manager.Data;

namespace RENRENOR.Services
{
    internal static class SagaTransfer
    {
        private static readonly JsonSerializerOptions WriteOpts = new() { WriteIndented = true };
        private static readonly JsonSerializerOptions ReadOpts = new() { PropertyNameCaseInsensitive = true };

        /// <summary>The same argument checks as the Legacy.Wpf export services.</summary>
        public static void CheckExport(string sourceDb, string zipPath)
        {
            if (string.IsNullOrWhiteSpace(sourceDb) || !File.Exists(sourceDb))
                throw new FileNotFoundException("Calea FDB sursa este invalida.", sourceDb);
            if (string.IsNullOrWhiteSpace(zipPath))
                throw new ArgumentException("zipPath gol.", nameof(zipPath));
        }

        /// <summary>
        /// Writes manifest.json then each entry; TotalCount is the count of the first entry, as in
        /// the Legacy.Wpf services. An earlier file at zipPath is replaced.
        /// </summary>
        public static void WriteZip(string zipPath, string exportType, string sourceDb, DateTime? from, DateTime? to,
            params (string Entry, object Data, int Count)[] entries)
        {
            var manifest = new ExportManifest
            {
                ExportType = exportType,
                ExportedAt = DateTime.Now,
                DateFrom = from?.Date ?? DateTime.MinValue,
                DateTo = to?.Date ?? DateTime.MinValue,
                SourceDbFile = Path.GetFileName(sourceDb),
                TotalCount = entries[0].Count,
                FileCounts = entries.ToDictionary(e => e.Entry, e => e.Count)
            };

            if (File.Exists(zipPath)) File.Delete(zipPath);
            using var zip = ZipFile.Open(zipPath, ZipArchiveMode.Create);
            Write(zip, "manifest.json", manifest);
            foreach (var (entry, data, _) in entries)
                Write(zip, entry, data);
        }

        private static void Write(ZipArchive zip, string entryName, object obj)
        {
            using var s = zip.CreateEntry(entryName, CompressionLevel.Optimal).Open();
            JsonSerializer.Serialize(s, obj, obj.GetType(), WriteOpts);
        }

        /// <summary>
        /// Opens an export for import after checking both paths and that its manifest names the
        /// entity the caller imports; an archive of another entity (or with no manifest) is refused
        /// before the database is touched.
        /// </summary>
        public static ZipArchive OpenExport(string targetDb, string zipPath, string exportType)
        {
            if (string.IsNullOrWhiteSpace(targetDb) || !File.Exists(targetDb))
                throw new FileNotFoundException("Calea FDB țintă este invalida.", targetDb);
            if (string.IsNullOrWhiteSpace(zipPath) || !File.Exists(zipPath))
                throw new FileNotFoundException("Fișier ZIP invalid.", zipPath);

            var zip = ZipFile.OpenRead(zipPath);
            try
            {
                var manifest = Read<ExportManifest>(zip, "manifest.json");
                if (!string.Equals(manifest.ExportType, exportType, StringComparison.OrdinalIgnoreCase))
                    throw new InvalidDataException($"Arhiva conține un export {manifest.ExportType}, nu {exportType}.");
                return zip;
            }
            catch
            {
                zip.Dispose();
                throw;
            }
        }

        public static T Read<T>(ZipArchive zip, string entryName)
        {
            var entry = zip.GetEntry(entryName) ?? throw new InvalidDataException($"Lipsește {entryName} din ZIP.");
            using var s = entry.Open();
            return JsonSerializer.Deserialize<T>(s, ReadOpts) ?? throw new InvalidDataException($"JSON invalid: {entryName}");
        }

        /// <summary>The DTO's properties as a quoted column list, each prefixed with alias when given.</summary>
        public static string Columns<T>(string alias = "", params string[] skip)
            => string.Join(", ", typeof(T).GetProperties().Where(p => !skip.Contains(p.Name)).Select(p => alias + Quote(p.Name)));

        private static string Quote(string column) => "\"" + column + "\"";

        /// <summary>
        /// Runs the query and fills one DTO per row by column name (exact, then ignoring case). A NULL
        /// text becomes "", as in the Legacy.Wpf export services; other NULLs leave the default.
        /// </summary>
        public static List<T> Query<T>(FbConnection conn, string sql, params (string Name, object Value)[] args) where T : new()
        {
            var props = typeof(T).GetProperties();
            using var cmd = new FbCommand(sql, conn);
            foreach (var (name, value) in args)
                cmd.Parameters.AddWithValue(name, value);

            var list = new List<T>();
            using var r = cmd.ExecuteReader();
            while (r.Read())
            {
                var row = new T();
                for (int i = 0; i < r.FieldCount; i++)
                {
                    var col = r.GetName(i);
                    var p = Array.Find(props, x => x.Name == col)
                            ?? Array.Find(props, x => string.Equals(x.Name, col, StringComparison.OrdinalIgnoreCase));
                    if (p is null) continue;
                    var type = Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType;
                    if (r.IsDBNull(i))
                    {
                        if (type == typeof(string)) p.SetValue(row, "");
                        continue;
                    }
                    var v = r.GetValue(i);
                    p.SetValue(row, type == typeof(string) ? v.ToString() : Convert.ChangeType(v, type, CultureInfo.InvariantCulture));
                }
                list.Add(row);
            }
            return list;
        }

        /// <summary>
        /// Inserts the DTO's properties as columns, less skip; set overrides or adds columns (the new
        /// ID, a column whose DTO name differs). Null goes in as NULL.
        /// </summary>
        public static void Insert(FbConnection conn, FbTransaction tx, string table, object row,
            IReadOnlyDictionary<string, object?>? set = null, params string[] skip)
        {
            var values = row.GetType().GetProperties()
                .Where(p => !skip.Contains(p.Name) && (set is null || !set.ContainsKey(p.Name)))
                .Select(p => (Col: p.Name, Val: p.GetValue(row)))
                .Concat(set?.Select(kv => (Col: kv.Key, Val: kv.Value)) ?? [])
                .ToList();

            var sql = $"INSERT INTO {table} ({string.Join(", ", values.Select(v => Quote(v.Col)))}) " +
                      $"VALUES ({string.Join(", ", values.Select((_, i) => "@P" + i))})";
            using var cmd = new FbCommand(sql, conn, tx);
            for (int i = 0; i < values.Count; i++)
                cmd.Parameters.AddWithValue("@P" + i, values[i].Val ?? DBNull.Value);
            cmd.ExecuteNonQuery();
        }

        /// <summary>True when the table already holds a row equal to this one on the key columns.</summary>
        public static bool Exists(FbConnection conn, FbTransaction tx, string table, object row, params string[] keys)
        {
            var where = string.Join(" AND ", keys.Select((k, i) => $"{Quote(k)} IS NOT DISTINCT FROM @P{i}"));
            using var cmd = new FbCommand($"SELECT 1 FROM {table} WHERE {where} ROWS 1", conn, tx);
            for (int i = 0; i < keys.Length; i++)
                cmd.Parameters.AddWithValue("@P" + i, row.GetType().GetProperty(keys[i])!.GetValue(row) ?? DBNull.Value);
            return cmd.ExecuteScalar() is not null and not DBNull;
        }

        /// <summary>One above the current maximum, read inside tx so rows inserted earlier count.</summary>
        public static long NextId(FbConnection conn, FbTransaction tx, string table, string column)
        {
            using var cmd = new FbCommand($"SELECT COALESCE(MAX({Quote(column)}), 0) + 1 FROM {table}", conn, tx);
            return Convert.ToInt64(cmd.ExecuteScalar());
        }

        /// <summary>
        /// Runs work in one transaction on the target database; any failure rolls it all back and is
        /// rethrown, as in ImportProductieService.
        /// </summary>
        public static void InTransaction(string targetDb, Action<FbConnection, FbTransaction> work)
        {
            using var conn = FirebirdHelper.OpenEmbedded(targetDb);
            using var tx = conn.BeginTransaction();
            try
            {
                work(conn, tx);
                tx.Commit();
            }
            catch
            {
                try { tx.Rollback(); } catch { }
                throw;
            }
        }

        /// <summary>
        /// Imports documents of a header table and its line table: headers in ascending source ID;
        /// one equal on the key columns to a stored header is skipped with its lines (as
        /// ImportProductieService does); the others get a new ID, which their lines take.
        /// </summary>
        public static void ImportDocuments<TH, TD>(string targetDb, List<TH> headers, List<TD> lines,
            string headerTable, string lineTable, string idColumn, string[] keys, Action<string> log,
            string[]? lineSkip = null)
        {
            var headerId = typeof(TH).GetProperty(idColumn)!;
            var lineId = typeof(TD).GetProperty(idColumn)!;
            log($"Antete: {headers.Count}, poziții: {lines.Count}");
            if (headers.Count == 0) return;

            InTransaction(targetDb, (conn, tx) =>
            {
                var map = new Dictionary<long, long>();
                int skipped = 0, inserted = 0;
                foreach (var h in headers.OrderBy(h => Convert.ToInt64(headerId.GetValue(h))))
                {
                    if (Exists(conn, tx, headerTable, h!, keys))
                    {
                        skipped++;
                        continue;
                    }
                    long newId = NextId(conn, tx, headerTable, idColumn);
                    Insert(conn, tx, headerTable, h!, new Dictionary<string, object?> { [idColumn] = newId });
                    map[Convert.ToInt64(headerId.GetValue(h))] = newId;
                }

                foreach (var d in lines)
                {
                    if (!map.TryGetValue(Convert.ToInt64(lineId.GetValue(d)), out var newId)) continue;
                    Insert(conn, tx, lineTable, d!, new Dictionary<string, object?> { [idColumn] = newId }, lineSkip ?? []);
                    inserted++;
                }

                log($"Documente importate: {map.Count}, poziții: {inserted}, sărite (existente): {skipped}");
            });
        }
    }
}
