/*
 * Exports production vouchers from a Firebird database file into a new zip of indented JSON
 * entries. It first reads the vouchers in BONURI whose "DATA" falls in the requested range. It
 * then uses their IDs to read the matching BON_DET detail lines, in batches of parameterised IN
 * queries. Finally it writes a manifest, the headers and the details to the zip. If no headers
 * match, no detail query runs and the zip file is neither deleted nor written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.Json;
using FirebirdSql.Data.FirebirdClient;
using RENRENOR.Legacy.Wpf.Models;

namespace DORVORO.SAGA.Wpf.Services
{
    /// <summary>
    /// Export probe PRODUCȚIE: BONURI + BON_DET, NU tipărire.
    ///
    /// Proiecție BONURI: COLOANE EXPLICITE (inclusiv "DATA") — fără SELECT *.
    /// </summary>
    public static class ExportProductieService
    {
        /// <summary>
        /// Shared by every WriteJson call, so all three entries come out with the same indented
        /// layout.
        /// </summary>
        private static readonly JsonSerializerOptions JsonOpts = new JsonSerializerOptions
        {
            WriteIndented = true
        };

        public static void ExportToZip(string sourceDb, DateTime dateFrom, DateTime dateTo, string zipPath, Action<string> log)
        {
            // Validation runs before the client path lookup, any logging and any connection, so
            // bad arguments fail without touching the database.
            if (string.IsNullOrWhiteSpace(sourceDb) || !File.Exists(sourceDb))
                throw new FileNotFoundException("Calea FDB sursa este invalida.", sourceDb);

            if (string.IsNullOrWhiteSpace(zipPath))
                throw new ArgumentException("zipPath gol.", nameof(zipPath));

            var fbClientPath = FirebirdClientLocator.GetFbClientPath();

            log("Export PRODUCȚIE din: " + sourceDb);
            log($"Interval: {dateFrom:yyyy-MM-dd} - {dateTo:yyyy-MM-dd}");
            log("Fișier: " + zipPath);

            var headers = new List<ProductieBonHeader>();
            var dets = new List<ProductieBonDet>();

            // This one connection serves the header query and every detail batch. It is declared
            // before the zip, so it is disposed after the zip is closed.
            using var fb = FirebirdHelper.CreateEmbedded(sourceDb, fbClientPath);

            // --- BONURI ---
            // NUMELE COLOANEI ESTE "DATA" (cu ghilimele), NU DATA_DOC.
            // Coloanele sunt explicite.
            const string sqlBon = @"
SELECT
  ID, NR, ""DATA"",
  GESTIUNE, DEN_GEST,
  DEN_SAL, COD_SAL,
  EXPLICATIE, VALOARE,
  VALIDAT, IS_OI, COMANDA
FROM BONURI
WHERE ""DATA"" BETWEEN @D1 AND @D2
ORDER BY ID
";

            using (var cmd = new FbCommand(sqlBon, fb))
            {
                // Both bounds are truncated to midnight and BETWEEN is inclusive. A dateTo
                // carrying an afternoon time therefore still binds as the start of that day.
                cmd.Parameters.AddWithValue("@D1", dateFrom.Date);
                cmd.Parameters.AddWithValue("@D2", dateTo.Date);

                using var rd = cmd.ExecuteReader();
                while (rd.Read())
                {
                    // A NULL text column becomes "" because DBNull.ToString() is empty. NULL
                    // VALOARE and IS_OI become 0, and only DATA keeps NULL as null.
                    headers.Add(new ProductieBonHeader
                    {
                        ID       = Convert.ToInt64(rd["ID"]),
                        NR       = rd["NR"]?.ToString() ?? "",
                        DATA     = rd["DATA"] == DBNull.Value
                                    ? null
                                    : Convert.ToDateTime(rd["DATA"]),
                        GESTIUNE = rd["GESTIUNE"]?.ToString() ?? "",
                        DEN_GEST = rd["DEN_GEST"]?.ToString() ?? "",
                        DEN_SAL  = rd["DEN_SAL"]?.ToString() ?? "",
                        COD_SAL  = rd["COD_SAL"]?.ToString() ?? "",
                        EXPLICATIE = rd["EXPLICATIE"]?.ToString() ?? "",
                        VALOARE  = rd["VALOARE"] == DBNull.Value
                                    ? 0m
                                    : Convert.ToDecimal(rd["VALOARE"]),
                        VALIDAT  = rd["VALIDAT"]?.ToString() ?? "",
                        IS_OI    = rd["IS_OI"] == DBNull.Value
                                    ? (short)0
                                    : Convert.ToInt16(rd["IS_OI"]),
                        COMANDA  = rd["COMANDA"]?.ToString() ?? ""
                    });
                }
            }

            log($"BONURI (antete): {headers.Count}");

            // With no headers, nothing is written, an existing zip at zipPath is left in place,
            // and the OK line is not logged.
            if (headers.Count > 0)
            {
                // --- BON_DET ---
                // Doar BON_DET cu ID în lista de BONURI selectate.
                var ids = headers.Select(b => b.ID).ToList();

                // IDs are sent in groups of 800, so 2000 headers give three queries of 800, 800
                // and 400 IDs.
                foreach (var chunk in Batch(ids, 800))
                {
                    // Placeholders are named by position (@P0, @P1, …) and restart in each chunk.
                    // Only names go into the SQL text, while the ID values are bound as
                    // parameters.
                    var paramNames = chunk.Select((id, i) => "@P" + i).ToList();
                    var inList = string.Join(",", paramNames);

                    var sqlDet = @"
SELECT
  d.ID, d.ID_U, d.VALIDAT, d.""DATA"",
  d.GESTIUNE, d.DEN_GEST,
  d.COD, d.DENUMIRE, d.UM, d.DEN_TIP,
  d.CANTITATE, d.PRET, d.VALOARE,
  d.IS_PROD, d.COMANDA,
  d.""plan"",
  d.SECTOR, d.SURSA, d.CAPITOL, d.ARTICOL, d.CATEGORIE, d.EXPLICATIE
FROM BON_DET d
WHERE d.ID IN (" + inList + @")
ORDER BY d.ID, d.PK
";

                    // These using declarations sit inside the loop body, so the command and reader
                    // are disposed at the end of each chunk, before the next query opens.
                    using var cmd = new FbCommand(sqlDet, fb);
                    for (int i = 0; i < chunk.Count; i++)
                        cmd.Parameters.AddWithValue(paramNames[i], chunk[i]);

                    using var rd = cmd.ExecuteReader();
                    while (rd.Read())
                    {
                        // The header IDs come in ascending order and the chunks keep that order.
                        // Each chunk is ordered by ID then PK, so the combined list is ordered the
                        // same way.
                        dets.Add(new ProductieBonDet
                        {
                            ID        = Convert.ToInt64(rd["ID"]),
                            ID_U      = rd["ID_U"] == DBNull.Value ? null : Convert.ToInt64(rd["ID_U"]),
                            VALIDAT   = rd["VALIDAT"]?.ToString() ?? "",
                            DATA      = rd["DATA"] == DBNull.Value ? null : Convert.ToDateTime(rd["DATA"]),
                            GESTIUNE  = rd["GESTIUNE"]?.ToString() ?? "",
                            DEN_GEST  = rd["DEN_GEST"]?.ToString() ?? "",
                            COD       = rd["COD"]?.ToString() ?? "",
                            DENUMIRE  = rd["DENUMIRE"]?.ToString() ?? "",
                            UM        = rd["UM"]?.ToString() ?? "",
                            DEN_TIP   = rd["DEN_TIP"]?.ToString() ?? "",
                            CANTITATE = rd["CANTITATE"] == DBNull.Value ? 0m : Convert.ToDecimal(rd["CANTITATE"]),
                            PRET      = rd["PRET"]      == DBNull.Value ? 0m : Convert.ToDecimal(rd["PRET"]),
                            VALOARE   = rd["VALOARE"]   == DBNull.Value ? 0m : Convert.ToDecimal(rd["VALOARE"]),
                            IS_PROD   = rd["IS_PROD"] == DBNull.Value ? (short)0 : Convert.ToInt16(rd["IS_PROD"]),
                            COMANDA   = rd["COMANDA"]?.ToString() ?? "",
                            plan      = rd["plan"]?.ToString() ?? "",
                            SECTOR    = rd["SECTOR"]?.ToString() ?? "",
                            SURSA     = rd["SURSA"]?.ToString() ?? "",
                            CAPITOL   = rd["CAPITOL"]?.ToString() ?? "",
                            ARTICOL   = rd["ARTICOL"]?.ToString() ?? "",
                            CATEGORIE = rd["CATEGORIE"]?.ToString() ?? "",
                            EXPLICATIE = rd["EXPLICATIE"]?.ToString() ?? ""
                        });
                    }
                }

                log($"BON_DET (poziții): {dets.Count}");

                // TotalCount counts headers only; the detail count appears only in FileCounts.
                // ExportedAt uses local time.
                var manifest = new ExportManifest
                {
                    ExportType = "PRODUCTIE",
                    ExportedAt = DateTime.Now,
                    DateFrom = dateFrom.Date,
                    DateTo = dateTo.Date,
                    SourceDbFile = Path.GetFileName(sourceDb),
                    TotalCount = headers.Count,
                    FileCounts = new Dictionary<string, int>
                    {
                        ["productie_bonuri.json"] = headers.Count,
                        ["productie_bon_det.json"] = dets.Count,
                    }
                };

                // ZipArchiveMode.Create cannot open over an existing file, so any previous export
                // at this path is removed first.
                if (File.Exists(zipPath))
                    File.Delete(zipPath);

                // The archive is completed when it is disposed at the end of this block. The
                // entries are written in order: manifest, headers, details.
                using var zip = ZipFile.Open(zipPath, ZipArchiveMode.Create);

                WriteJson(zip, "manifest.json", manifest);
                WriteJson(zip, "productie_bonuri.json", headers);
                WriteJson(zip, "productie_bon_det.json", dets);

                log("Export PRODUCȚIE OK.");
            }
        }

        /// <summary>
        /// Each entry's stream is closed before returning, which matters because Create mode allows
        /// only one open entry at a time.
        /// </summary>
        private static void WriteJson<T>(ZipArchive zip, string entryName, T obj)
        {
            var entry = zip.CreateEntry(entryName, CompressionLevel.Optimal);
            using var s = entry.Open();
            JsonSerializer.Serialize(s, obj, JsonOpts);
        }

        /// <summary>
        /// Lazily yields copied slices: the last slice holds the remainder, and an empty source
        /// yields nothing.
        /// </summary>
        private static IEnumerable<List<long>> Batch(List<long> src, int batchSize)
        {
            for (int i = 0; i < src.Count; i += batchSize)
                yield return src.GetRange(i, Math.Min(batchSize, src.Count - i));
        }
    }
}
