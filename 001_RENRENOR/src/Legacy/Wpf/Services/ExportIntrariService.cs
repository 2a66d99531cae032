/*
 * Reads receipt headers from INTRARI for a date range over an embedded Firebird connection, then
 * loads their line items from INTR_DET in groups of header IDs. Both lists and a manifest are
 * written as separate indented JSON entries into a new zip. ExportToZip drives the whole flow,
 * Batch splits the IDs into groups, and WriteJson serializes each object through the shared
 * JsonOpts. When the range holds no headers, the method logs that fact and returns without
 * creating or replacing the zip.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.Json;

namespace RENRENOR.Legacy.Wpf.Services
{
    public static class ExportIntrariService
    {
        /// <summary>
        /// Shared by every WriteJson call, so all three entries are indented the same way.
        /// </summary>
        private static readonly JsonSerializerOptions JsonOpts = new() { WriteIndented = true };

        /// <summary>
        /// Fails before touching the database if sourceDb is blank or missing, or if zipPath is
        /// blank. Only the day part of both dates is used.
        /// </summary>
        public static void ExportToZip(string sourceDb, DateTime dateFrom, DateTime dateTo, string zipPath, Action<string> log)
        {
            if (string.IsNullOrWhiteSpace(sourceDb) || !File.Exists(sourceDb))
                throw new FileNotFoundException("Calea FDB sursa este invalida.", sourceDb);
            if (string.IsNullOrWhiteSpace(zipPath))
                throw new ArgumentException("zipPath gol.", nameof(zipPath));

            // The client library path goes to CreateEmbedded, which opens the database file
            // directly rather than through a server.
            var fbClient = FirebirdClientLocator.GetFbClientPath();

            log("Export INTRĂRI (lei)...");
            log($"Interval: {dateFrom:yyyy-MM-dd} - {dateTo:yyyy-MM-dd}");

            // These capacities only preallocate space; the lists grow past them as needed.
            var headers = new List<Models.IntrareHeader>(4096);
            var details = new List<Models.IntrareDet>(16384);

            using (var conn = FirebirdHelper.CreateEmbedded(sourceDb, fbClient))
            {
                // HEADERS
                using (var cmd = new FirebirdSql.Data.FirebirdClient.FbCommand(@"
SELECT
  ID_INTRARE, NR_INTRARE, NR_NIR, DATA, SCADENT,
  COD, DENUMIRE,
  NEACHITAT,
  BAZA_TVA, TRANSP_LEI, TVA, TOTAL,
  CONT_FUR, TVAI,
  VALIDAT,
  TIP, AGENT, DEN_AGENT, DATA_DOC,
  INF_SUPLM,
  RECIPISA, ID_SOLICIT, TIP_O
FROM INTRARI
WHERE DATA BETWEEN @D1 AND @D2
ORDER BY ID_INTRARE
", conn))
                {
                    // .Date strips the time of day. If DATA carries a time, a row later than
                    // midnight on dateTo's day falls outside BETWEEN.
                    cmd.Parameters.AddWithValue("@D1", dateFrom.Date);
                    cmd.Parameters.AddWithValue("@D2", dateTo.Date);

                    using (var rd = cmd.ExecuteReader())
                    {
                        while (rd.Read())
                        {
                            var docDate = rd["DATA"] == DBNull.Value ? dateFrom.Date : Convert.ToDateTime(rd["DATA"]);

                            // A NULL text column comes back as DBNull, whose ToString gives an
                            // empty string. Nullable amounts stay null, while TVAI becomes 0.
                            headers.Add(new Models.IntrareHeader
                            {
                                ID_INTRARE = Convert.ToInt64(rd["ID_INTRARE"]),
                                NR_INTRARE = rd["NR_INTRARE"]?.ToString() ?? "",
                                NR_NIR = rd["NR_NIR"]?.ToString() ?? "",
                                DATA = docDate,
                                SCADENT = rd["SCADENT"] == DBNull.Value ? null : Convert.ToDateTime(rd["SCADENT"]),

                                COD = rd["COD"]?.ToString() ?? "",
                                DENUMIRE = rd["DENUMIRE"]?.ToString() ?? "",

                                NEACHITAT = rd["NEACHITAT"] == DBNull.Value ? null : Convert.ToDecimal(rd["NEACHITAT"]),

                                BAZA_TVA = rd["BAZA_TVA"] == DBNull.Value ? null : Convert.ToDecimal(rd["BAZA_TVA"]),
                                TRANSP_LEI = rd["TRANSP_LEI"] == DBNull.Value ? null : Convert.ToDecimal(rd["TRANSP_LEI"]),
                                TVA = rd["TVA"] == DBNull.Value ? null : Convert.ToDecimal(rd["TVA"]),
                                TOTAL = rd["TOTAL"] == DBNull.Value ? null : Convert.ToDecimal(rd["TOTAL"]),

                                CONT_FUR = rd["CONT_FUR"]?.ToString() ?? "",
                                TVAI = rd["TVAI"] == DBNull.Value ? (short)0 : Convert.ToInt16(rd["TVAI"]),
                                VALIDAT = rd["VALIDAT"] == DBNull.Value ? "N" : rd["VALIDAT"].ToString() ?? "N",

                                TIP = rd["TIP"]?.ToString() ?? "",
                                AGENT = rd["AGENT"]?.ToString() ?? "",
                                DEN_AGENT = rd["DEN_AGENT"]?.ToString() ?? "",
                                DATA_DOC = rd["DATA_DOC"] == DBNull.Value ? null : Convert.ToDateTime(rd["DATA_DOC"]),

                                INF_SUPLM = rd["INF_SUPLM"]?.ToString() ?? "",
                                RECIPISA = rd["RECIPISA"]?.ToString() ?? "",
                                ID_SOLICIT = rd["ID_SOLICIT"]?.ToString() ?? "",
                                TIP_O = rd["TIP_O"]?.ToString() ?? ""
                            });
                        }
                    }
                }

                // With no headers there is nothing to export, so neither the details query nor the
                // zip step runs.
                if (headers.Count == 0)
                {
                    log("0 documente în interval.");
                }
                else
                {
                    log($"Documente: {headers.Count}");

                    // DETAILS (INTR_DET)
                    foreach (var batch in Batch(headers.Select(h => h.ID_INTRARE).ToList(), 800))
                    {
                        // The IDs are longs read from the database and are joined as literals, for
                        // example "5,6,9".
                        var inClause = string.Join(",", batch);

                        // The quoted "plan" column name is kept exactly as written, and the reader
                        // looks it up with the same lowercase name.
                        using var cmd = new FirebirdSql.Data.FirebirdClient.FbCommand(@"
SELECT
  ID_INTRARE,
  GESTIUNE, DEN_GEST,
  COD, DENUMIRE, DEN_TIP, UM,
  TVA_ART, CANTITATE, PRET_UNITAR, VALOARE, TRANSP_LEI, TVA_DED, TOTAL,
  CONT,
  ""plan""
FROM INTR_DET
WHERE ID_INTRARE IN (" + inClause + @")
ORDER BY ID_INTRARE, PK
", conn);

                        // These using declarations dispose the command and the reader at the end
                        // of each group, before the next query runs.
                        using var rd = cmd.ExecuteReader();
                        while (rd.Read())
                        {
                            // Unlike header amounts, NULL line amounts become 0 instead of null.
                            details.Add(new Models.IntrareDet
                            {
                                ID_INTRARE = Convert.ToInt64(rd["ID_INTRARE"]),

                                GESTIUNE = rd["GESTIUNE"]?.ToString() ?? "",
                                DEN_GEST = rd["DEN_GEST"]?.ToString() ?? "",

                                COD = rd["COD"]?.ToString() ?? "",
                                DENUMIRE = rd["DENUMIRE"]?.ToString() ?? "",
                                DEN_TIP = rd["DEN_TIP"]?.ToString() ?? "",
                                UM = rd["UM"]?.ToString() ?? "",

                                TVA_ART = rd["TVA_ART"] == DBNull.Value ? (short)0 : Convert.ToInt16(rd["TVA_ART"]),
                                CANTITATE = rd["CANTITATE"] == DBNull.Value ? 0m : Convert.ToDecimal(rd["CANTITATE"]),
                                PRET_UNITAR = rd["PRET_UNITAR"] == DBNull.Value ? 0m : Convert.ToDecimal(rd["PRET_UNITAR"]),
                                VALOARE = rd["VALOARE"] == DBNull.Value ? 0m : Convert.ToDecimal(rd["VALOARE"]),
                                TRANSP_LEI = rd["TRANSP_LEI"] == DBNull.Value ? 0m : Convert.ToDecimal(rd["TRANSP_LEI"]),
                                TVA_DED = rd["TVA_DED"] == DBNull.Value ? 0m : Convert.ToDecimal(rd["TVA_DED"]),
                                TOTAL = rd["TOTAL"] == DBNull.Value ? 0m : Convert.ToDecimal(rd["TOTAL"]),

                                CONT = rd["CONT"]?.ToString() ?? "",
                                plan = rd["plan"]?.ToString() ?? ""
                            });
                        }
                    }

                    log($"Poziții: {details.Count}");

                    // TotalCount counts headers only, while FileCounts gives the row count of each
                    // data entry. ExportedAt is in local time.
                    var manifest = new Models.ExportManifest
                    {
                        ExportType = "INTRARI",
                        ExportedAt = DateTime.Now,
                        DateFrom = dateFrom.Date,
                        DateTo = dateTo.Date,
                        SourceDbFile = Path.GetFileName(sourceDb),
                        TotalCount = headers.Count,
                        FileCounts = new() { ["intrari.json"] = headers.Count, ["intrari_det.json"] = details.Count }
                    };

                    // ZipFile.Open in Create mode refuses a path that already exists, so any
                    // earlier file is removed first.
                    if (File.Exists(zipPath)) File.Delete(zipPath);

                    // The archive is disposed at the end of this block, which is when the zip is
                    // finalized on disk. Entries appear in the order manifest, headers, details.
                    using var zip = ZipFile.Open(zipPath, ZipArchiveMode.Create);
                    WriteJson(zip, "manifest.json", manifest);
                    WriteJson(zip, "intrari.json", headers);
                    WriteJson(zip, "intrari_det.json", details);

                    log("Export INTRĂRI OK.");
                }
            }
        }

        /// <summary>
        /// Serializes obj straight into a new entry's stream and closes that stream before
        /// returning. This matters because an archive in Create mode allows only one open entry at
        /// a time.
        /// </summary>
        private static void WriteJson<T>(ZipArchive zip, string entryName, T obj)
        {
            var entry = zip.CreateEntry(entryName, CompressionLevel.Optimal);
            using var s = entry.Open();
            JsonSerializer.Serialize(s, obj, JsonOpts);
        }

        /// <summary>
        /// Lazily yields copied slices of src. For example, a Count of 1700 with a batchSize of 800
        /// gives i=0 with 800 items, i=800 with 800 items and i=1600 with 100 items. An empty list
        /// yields nothing.
        /// </summary>
        private static IEnumerable<List<long>> Batch(List<long> src, int batchSize)
        {
            for (int i = 0; i < src.Count; i += batchSize)
                yield return src.GetRange(i, Math.Min(batchSize, src.Count - i));
        }
    }
}
