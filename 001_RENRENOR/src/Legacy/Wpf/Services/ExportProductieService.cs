/*
 * Reads voucher headers from the BONURI table of an embedded Firebird database for an inclusive
 * date range, then reads their line items from BON_DET in batches keyed by header ID. It writes
 * both lists, with a manifest, as indented JSON entries in a new ZIP file. Headers are read first
 * because their IDs drive the line-item queries, and the archive is only created after all reads
 * finish. If no headers match, the method returns early, so no ZIP is created and any existing
 * file at zipPath stays untouched. Each stage's counts go to the log callback.
 */
using System.Text.Json;
using System.IO;
using System.IO.Compression;
using RENRENOR.Legacy.Wpf.Models;
using FirebirdSql.Data.FirebirdClient;

namespace RENRENOR.Legacy.Wpf.Services;

public static class ExportProductieService
{
    public static void ExportToZip(string sourceDb, DateTime dateFrom, DateTime dateTo, string zipPath, Action<string> log)
    {
        if (string.IsNullOrWhiteSpace(sourceDb) || !File.Exists(sourceDb))
            throw new FileNotFoundException("Calea FDB sursa este invalida.", sourceDb);

        if (string.IsNullOrWhiteSpace(zipPath))
            throw new ArgumentException("zipPath gol.", nameof(zipPath));

        var fbClient = FirebirdClientLocator.GetFbClientPath();

        log($"Export PRODUCȚIE din: {sourceDb}");
        log($"Interval: {dateFrom:yyyy-MM-dd} - {dateTo:yyyy-MM-dd}");
        log($"Fișier: {zipPath}");

        var bonuri = new List<ProductieBonHeader>();
        var dets   = new List<ProductieBonDet>();

        using var conn = FirebirdHelper.CreateEmbedded(sourceDb, fbClient);

        using (var cmd = new FbCommand("""
            SELECT
              ID, NR, "DATA",
              GESTIUNE, DEN_GEST,
              DEN_SAL, COD_SAL,
              EXPLICATIE, VALOARE,
              VALIDAT, IS_OI, COMANDA
            FROM BONURI
            WHERE "DATA" BETWEEN @D1 AND @D2
            ORDER BY ID
            """, conn))
        {
            // Only the date parts are bound, and BETWEEN includes both ends, so a range of one day
            // with equal dates still matches that day.
            cmd.Parameters.AddWithValue("@D1", dateFrom.Date);
            cmd.Parameters.AddWithValue("@D2", dateTo.Date);

            using var r = cmd.ExecuteReader();
            while (r.Read())
            {
                // A NULL column comes back as DBNull, whose ToString gives an empty string, so
                // each text field ends up non-null.
                bonuri.Add(new ProductieBonHeader
                {
                    ID         = Convert.ToInt64(r["ID"]),
                    NR         = r["NR"]?.ToString()        ?? "",
                    DATA       = r["DATA"] == DBNull.Value ? null : Convert.ToDateTime(r["DATA"]),
                    GESTIUNE   = r["GESTIUNE"]?.ToString()  ?? "",
                    DEN_GEST   = r["DEN_GEST"]?.ToString()  ?? "",
                    DEN_SAL    = r["DEN_SAL"]?.ToString()   ?? "",
                    COD_SAL    = r["COD_SAL"]?.ToString()   ?? "",
                    EXPLICATIE = r["EXPLICATIE"]?.ToString()?? "",
                    VALOARE    = r["VALOARE"] == DBNull.Value ? 0m : Convert.ToDecimal(r["VALOARE"]),
                    VALIDAT    = r["VALIDAT"]?.ToString()   ?? "",
                    IS_OI      = r["IS_OI"] == DBNull.Value ? (short)0 : Convert.ToInt16(r["IS_OI"]),
                    COMANDA    = r["COMANDA"]?.ToString()   ?? "",
                });
            }
        }

        log($"BONURI (antete): {bonuri.Count}");
        // Returning here skips both the line-item queries and the archive, so a caller sees no new
        // ZIP when the range holds no vouchers.
        if (bonuri.Count == 0)
            return;

        // Header IDs are split into IN lists of at most 800 each, so one query never lists every
        // ID. For example, 1,700 headers give three queries of 800, 800 and 100 IDs. Because
        // headers are ordered by ID, the collected line items stay grouped by ascending header ID.
        foreach (var chunk in Batch(bonuri.Select(b => b.ID).ToList(), 800))
        {
            // The list is built only from long values read from the database, so it holds just
            // digits, minus signs and commas.
            var inIds = string.Join(",", chunk);
            using var cmd = new FbCommand($"""
                SELECT
                  d.ID, d.ID_U, d.VALIDAT, d."DATA",
                  d.GESTIUNE, d.DEN_GEST,
                  d.COD, d.DENUMIRE, d.UM, d.DEN_TIP,
                  d.CANTITATE, d.PRET, d.VALOARE,
                  d.IS_PROD, d.COMANDA,
                  d."plan",
                  d.SECTOR, d.SURSA, d.CAPITOL, d.ARTICOL, d.CATEGORIE, d.EXPLICATIE
                FROM BON_DET d
                WHERE d.ID IN ({inIds})
                ORDER BY d.ID, d.PK
                """, conn);

            using var r = cmd.ExecuteReader();
            while (r.Read())
            {
                dets.Add(new ProductieBonDet
                {
                    ID         = Convert.ToInt64(r["ID"]),
                    ID_U       = r["ID_U"] == DBNull.Value ? null : Convert.ToInt64(r["ID_U"]),
                    VALIDAT    = r["VALIDAT"]?.ToString()    ?? "",
                    DATA       = r["DATA"] == DBNull.Value ? null : Convert.ToDateTime(r["DATA"]),
                    GESTIUNE   = r["GESTIUNE"]?.ToString()  ?? "",
                    DEN_GEST   = r["DEN_GEST"]?.ToString()  ?? "",
                    COD        = r["COD"]?.ToString()        ?? "",
                    DENUMIRE   = r["DENUMIRE"]?.ToString()  ?? "",
                    UM         = r["UM"]?.ToString()         ?? "",
                    DEN_TIP    = r["DEN_TIP"]?.ToString()   ?? "",
                    CANTITATE  = r["CANTITATE"] == DBNull.Value ? 0m : Convert.ToDecimal(r["CANTITATE"]),
                    PRET       = r["PRET"]      == DBNull.Value ? 0m : Convert.ToDecimal(r["PRET"]),
                    VALOARE    = r["VALOARE"]   == DBNull.Value ? 0m : Convert.ToDecimal(r["VALOARE"]),
                    IS_PROD    = r["IS_PROD"] == DBNull.Value ? (short)0 : Convert.ToInt16(r["IS_PROD"]),
                    COMANDA    = r["COMANDA"]?.ToString()   ?? "",
                    plan       = r["plan"]?.ToString()      ?? "",
                    SECTOR     = r["SECTOR"]?.ToString()    ?? "",
                    SURSA      = r["SURSA"]?.ToString()     ?? "",
                    CAPITOL    = r["CAPITOL"]?.ToString()   ?? "",
                    ARTICOL    = r["ARTICOL"]?.ToString()   ?? "",
                    CATEGORIE  = r["CATEGORIE"]?.ToString() ?? "",
                    EXPLICATIE = r["EXPLICATIE"]?.ToString() ?? "",
                });
            }
        }

        log($"BON_DET (poziții): {dets.Count}");

        // TotalCount counts headers only, and the line-item count appears only in FileCounts.
        // ExportedAt uses local time.
        var manifest = new ExportManifest
        {
            ExportType    = "PRODUCTIE",
            ExportedAt    = DateTime.Now,
            DateFrom      = dateFrom.Date,
            DateTo        = dateTo.Date,
            SourceDbFile  = Path.GetFileName(sourceDb),
            TotalCount    = bonuri.Count,
            FileCounts    = new Dictionary<string, int>
            {
                ["productie_bonuri.json"] = bonuri.Count,
                ["productie_bon_det.json"] = dets.Count,
            }
        };

        // ZipArchiveMode.Create fails on an existing file, so any earlier archive at this path is
        // removed first.
        if (File.Exists(zipPath)) File.Delete(zipPath);

        using var zip = ZipFile.Open(zipPath, ZipArchiveMode.Create);

        WriteJson(zip, "manifest.json", manifest);
        WriteJson(zip, "productie_bonuri.json", bonuri);
        WriteJson(zip, "productie_bon_det.json", dets);

        log("Export PRODUCȚIE OK.");
    }

    /// <summary>
    /// Each entry stream is disposed before the next CreateEntry call, because an archive in create
    /// mode allows only one open entry stream at a time.
    /// </summary>
    private static void WriteJson<T>(ZipArchive zip, string entryName, T obj)
    {
        using var stream = zip.CreateEntry(entryName, CompressionLevel.Optimal).Open();
        JsonSerializer.Serialize(stream, obj, JsonOpts);
    }

    /// <summary>
    /// GetRange copies each slice, and Math.Min trims the last one. With 1,700 IDs and a size of
    /// 800, i takes the values 0, 800 and 1600, giving counts of 800, 800 and 100. An empty list
    /// yields no batches.
    /// </summary>
    private static IEnumerable<List<long>> Batch(List<long> src, int batchSize)
    {
        for (int i = 0; i < src.Count; i += batchSize)
            yield return src.GetRange(i, Math.Min(batchSize, src.Count - i));
    }

    /// <summary>
    /// A single options instance is shared by all three WriteJson calls.
    /// </summary>
    static readonly JsonSerializerOptions JsonOpts = new() { WriteIndented = true };
}

// Helper to locate the Firebird client library
public static class FirebirdClientLocator
{
    /// <summary>
    /// The path may be null, and it is passed unchanged to FirebirdHelper.CreateEmbedded.
    /// </summary>
    public static string? GetFbClientPath()
        => Saga.Manager.Data.FirebirdEmbeddedRuntime.GetFbClientPath();
}
