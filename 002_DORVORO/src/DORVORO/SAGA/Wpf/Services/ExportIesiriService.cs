/*
 * Reads IESIRI header rows for a date range from a Firebird database file over an embedded
 * connection, then their IES_DET detail rows, and writes both with a manifest as indented JSON
 * entries in a new zip. ExportToZip loads every header first, then fetches details by header ID in
 * batches of up to 800. Only after both reads does it replace any existing zip and write
 * manifest.json, iesiri.json and iesiri_det.json. Progress is reported only through the caller's
 * log callback.
 */
using FirebirdSql.Data.FirebirdClient;
using RENRENOR.Legacy.Wpf.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.Json;

namespace DORVORO.SAGA.Wpf.Services;

public static class ExportIesiriService
{
    /// <summary>
    /// One options instance is shared by every entry, so all three JSON files get the same indented
    /// format.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOpts = new()
    {
        WriteIndented = true
    };

    public static void ExportToZip(string sourceDb, DateTime dateFrom, DateTime dateTo, string zipPath, Action<string> log)
    {
        // Both inputs are checked before any connection is opened, so bad paths fail without
        // touching the database.
        if (string.IsNullOrWhiteSpace(sourceDb) || !File.Exists(sourceDb))
            throw new FileNotFoundException("Calea FDB sursa este invalida.", sourceDb);

        if (string.IsNullOrWhiteSpace(zipPath))
            throw new ArgumentException("zipPath gol.", nameof(zipPath));

        var fbClientPath = FirebirdClientLocator.GetFbClientPath();

        log($"Export IEȘIRI (lei) din: {sourceDb}");
        log($"Interval: {dateFrom:yyyy-MM-dd} - {dateTo:yyyy-MM-dd}");
        log($"Fișier: {zipPath}");

        var headers = new List<IesireHeader>();
        var lines = new List<IesireDet>();

        using (var conn = FirebirdHelper.CreateEmbedded(sourceDb, fbClientPath))
        {
            // HEADER
            using (var cmd = new FbCommand(@"
SELECT
  ID_IESIRE, NR_IESIRE, DATA, SCADENT,
  COD, DENUMIRE,
  BAZA_TVA, TVA, TOTAL,
  CONT_CLI, TVAI,
  VALIDAT, INF_SUPLM
FROM IESIRI
WHERE DATA BETWEEN @D1 AND @D2
ORDER BY ID_IESIRE
", conn))
            {
                // Only the date parts are bound, and BETWEEN includes both ends, so the range
                // covers dateFrom and dateTo as whole days.
                cmd.Parameters.AddWithValue("@D1", dateFrom.Date);
                cmd.Parameters.AddWithValue("@D2", dateTo.Date);

                using var r = cmd.ExecuteReader();
                while (r.Read())
                {
                    // A null SCADENT falls back to DATA, and a null VALIDAT becomes "N". The
                    // numeric columns go through Convert, which throws on DBNull, so a null there
                    // aborts the export.
                    headers.Add(new IesireHeader
                    {
                        ID_IESIRE = Convert.ToInt64(r["ID_IESIRE"]),
                        NR_IESIRE = r["NR_IESIRE"]?.ToString() ?? "",
                        DATA = Convert.ToDateTime(r["DATA"]),
                        SCADENT = r["SCADENT"] == DBNull.Value ? Convert.ToDateTime(r["DATA"]) : Convert.ToDateTime(r["SCADENT"]),

                        COD = r["COD"]?.ToString() ?? "",
                        DENUMIRE = r["DENUMIRE"]?.ToString() ?? "",

                        BAZA_TVA = Convert.ToDecimal(r["BAZA_TVA"]),
                        TVA = Convert.ToDecimal(r["TVA"]),
                        TOTAL = Convert.ToDecimal(r["TOTAL"]),

                        CONT_CLI = r["CONT_CLI"]?.ToString() ?? "",
                        TVAI = Convert.ToInt16(r["TVAI"]),

                        VALIDAT = r["VALIDAT"] == DBNull.Value ? "N" : r["VALIDAT"].ToString() ?? "N",
                        INF_SUPLM = r["INF_SUPLM"]?.ToString() ?? ""
                    });
                }
            }

            log($"Headers: {headers.Count}");

            // With no matching headers, the method returns before the zip step, so no zip is
            // created and any existing file at zipPath is left as it was.
            if (headers.Count == 0)
            {
                return;
            }

            // DETALII
            var ids = headers.Select(h => h.ID_IESIRE).ToList();

            // IDs are written into an IN list rather than bound, and batching keeps each list to
            // at most 800 values. For example, 1,750 headers give three queries of 800, 800 and
            // 150 IDs. The IDs keep the header query's ascending order, so the collected lines
            // stay ordered by ID_IESIRE and then PK.
            foreach (var batch in Batch(ids, 800))
            {
                var inList = string.Join(",", batch);

                // plan is double-quoted, which makes the Firebird identifier case-sensitive, so
                // the column must be named exactly in lowercase.
                using var cmd = new FbCommand($@"
SELECT
  ID_IESIRE,
  GESTIUNE, COD, DENUMIRE, UM,
  TVA_ART, CANTITATE, PRET_UNITAR, VALOARE, TVA_DED, TOTAL,
  CONT,
  ""plan""
FROM IES_DET
WHERE ID_IESIRE IN ({inList})
ORDER BY ID_IESIRE, PK
", conn);

                using var r = cmd.ExecuteReader();
                while (r.Read())
                {
                    lines.Add(new IesireDet
                    {
                        ID_IESIRE = Convert.ToInt64(r["ID_IESIRE"]),

                        GESTIUNE = r["GESTIUNE"]?.ToString() ?? "",
                        COD = r["COD"]?.ToString() ?? "",
                        DENUMIRE = r["DENUMIRE"]?.ToString() ?? "",
                        UM = r["UM"]?.ToString() ?? "",

                        TVA_ART = Convert.ToInt16(r["TVA_ART"]),
                        CANTITATE = Convert.ToDecimal(r["CANTITATE"]),
                        PRET_UNITAR = Convert.ToDecimal(r["PRET_UNITAR"]),
                        VALOARE = Convert.ToDecimal(r["VALOARE"]),
                        TVA_DED = Convert.ToDecimal(r["TVA_DED"]),
                        TOTAL = Convert.ToDecimal(r["TOTAL"]),

                        CONT = r["CONT"]?.ToString() ?? "",
                        plan = r["plan"]?.ToString() ?? ""
                    });
                }
            }

            log($"Detalii: {lines.Count}");

            // MANIFEST + ZIP
            var manifest = new ExportManifest
            {
                ExportType = "IESIRI",
                ExportedAt = DateTime.Now,
                DateFrom = dateFrom.Date,
                DateTo = dateTo.Date,
                SourceDbFile = Path.GetFileName(sourceDb),
                TotalCount = headers.Count,
                FileCounts = new Dictionary<string, int>
                {
                    ["iesiri.json"] = headers.Count,
                    ["iesiri_det.json"] = lines.Count
                }
            };

            // ZipArchiveMode.Create opens the path as a new file and fails if one exists, so an
            // old export is deleted first.
            if (File.Exists(zipPath))
                File.Delete(zipPath);

            using (var zip = ZipFile.Open(zipPath, ZipArchiveMode.Create))
            {
                WriteJson(zip, "manifest.json", manifest);
                WriteJson(zip, "iesiri.json", headers);
                WriteJson(zip, "iesiri_det.json", lines);

                log("Export IEȘIRI OK.");
            }
        }
    }

    /// <summary>
    /// Each entry's stream is disposed before the method returns. A ZipArchive in Create mode
    /// allows only one open entry at a time, so the next CreateEntry call depends on this.
    /// </summary>
    private static void WriteJson<T>(ZipArchive zip, string entryName, T obj)
    {
        var entry = zip.CreateEntry(entryName, CompressionLevel.Optimal);
        using var s = entry.Open();
        JsonSerializer.Serialize(s, obj, JsonOpts);
    }

    /// <summary>
    /// Yields consecutive slices copied with GetRange, and the last slice may be shorter. An empty
    /// list yields nothing.
    /// </summary>
    private static IEnumerable<List<long>> Batch(List<long> src, int batchSize)
    {
        for (int i = 0; i < src.Count; i += batchSize)
            yield return src.GetRange(i, Math.Min(batchSize, src.Count - i));
    }
}
