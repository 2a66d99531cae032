/*
 * Reads the rows of table INTRARI whose DATA falls in a date range from an embedded Firebird
 * database, then their lines from INTR_DET, and writes both lists plus a manifest as indented JSON
 * entries into a new ZIP file. ExportToZip drives the whole flow: it checks its inputs, loads the
 * headers in ID order, returns without a ZIP if none match, fetches the detail lines in ID
 * batches, then builds the archive. WriteJson puts each object in its own ZIP entry, and Batch
 * splits the header IDs into groups. Progress is reported only through the caller's log callback.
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
    /// Export INTRARI(+INTR_DET) pentru un interval [dateFrom, dateTo], inclusiv.
    /// Output ZIP: manifest.json + intrari.json + intrari_det.json.
    /// </summary>
    public static class ExportIntrariService
    {
        /// <summary>
        /// Shared by every WriteJson call, so all three entries are written as indented JSON.
        /// </summary>
        private static readonly JsonSerializerOptions JsonOpts = new()
        {
            WriteIndented = true
        };

        /// <summary>
        /// The source file must exist and zipPath must not be blank, or it throws before opening
        /// anything. Time parts of both dates are dropped, and log is called with no null check, so
        /// it must be given.
        /// </summary>
        public static void ExportToZip(string sourceDb, DateTime dateFrom, DateTime dateTo, string zipPath, Action<string> log)
        {
            if (string.IsNullOrWhiteSpace(sourceDb) || !File.Exists(sourceDb))
                throw new FileNotFoundException("Calea FDB sursa este invalida.", sourceDb);
            if (string.IsNullOrWhiteSpace(zipPath))
                throw new ArgumentException("zipPath gol.", nameof(zipPath));

            // The client library path is resolved first because the embedded connection below is
            // opened with it.
            var fbClient = FirebirdClientLocator.GetFbClientPath();

            log("Export INTRĂRI (lei)...");
            log($"Interval: {dateFrom:yyyy-MM-dd} - {dateTo:yyyy-MM-dd}");
            var headers = new List<IntrareHeader>(4096);
            var det = new List<IntrareDet>(16384);

            using (var conn = FirebirdHelper.CreateEmbedded(sourceDb, fbClient))
            {
                // Header (LEI)
                // Compatibilitate cu schema: NU selectam KEY_NIR/KEY_NIR_D
                using (var cmdH = new FbCommand(@"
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
                    // Both bounds are cut to midnight and BETWEEN includes both ends, so both the
                    // first and last day of the range are covered as long as DATA holds whole
                    // dates.
                    cmdH.Parameters.AddWithValue("@D1", dateFrom.Date);
                    cmdH.Parameters.AddWithValue("@D2", dateTo.Date);

                    using var r = cmdH.ExecuteReader();
                    while (r.Read())
                    {
                        // A null DATA is stored as the range start rather than as null.
                        var d = r["DATA"] == DBNull.Value ? dateFrom.Date : Convert.ToDateTime(r["DATA"]);
                        headers.Add(new IntrareHeader
                        {
                            ID_INTRARE = Convert.ToInt64(r["ID_INTRARE"]),
                            NR_INTRARE = r["NR_INTRARE"]?.ToString() ?? "",
                            NR_NIR = r["NR_NIR"]?.ToString() ?? "",
                            DATA = d,
                            SCADENT = r["SCADENT"] == DBNull.Value ? null : Convert.ToDateTime(r["SCADENT"]),
                            COD = r["COD"]?.ToString() ?? "",
                            DENUMIRE = r["DENUMIRE"]?.ToString() ?? "",
                            NEACHITAT = r["NEACHITAT"] == DBNull.Value ? null : Convert.ToDecimal(r["NEACHITAT"]),
                            BAZA_TVA = r["BAZA_TVA"] == DBNull.Value ? null : Convert.ToDecimal(r["BAZA_TVA"]),
                            TRANSP_LEI = r["TRANSP_LEI"] == DBNull.Value ? null : Convert.ToDecimal(r["TRANSP_LEI"]),
                            TVA = r["TVA"] == DBNull.Value ? null : Convert.ToDecimal(r["TVA"]),
                            TOTAL = r["TOTAL"] == DBNull.Value ? null : Convert.ToDecimal(r["TOTAL"]),
                            CONT_FUR = r["CONT_FUR"]?.ToString() ?? "",
                            TVAI = r["TVAI"] == DBNull.Value ? (short)0 : Convert.ToInt16(r["TVAI"]),
                            VALIDAT = r["VALIDAT"] == DBNull.Value ? "N" : r["VALIDAT"].ToString() ?? "N",
                            TIP = r["TIP"]?.ToString() ?? "",
                            AGENT = r["AGENT"]?.ToString() ?? "",
                            DEN_AGENT = r["DEN_AGENT"]?.ToString() ?? "",
                            DATA_DOC = r["DATA_DOC"] == DBNull.Value ? null : Convert.ToDateTime(r["DATA_DOC"]),
                            INF_SUPLM = r["INF_SUPLM"]?.ToString() ?? "",
                            RECIPISA = r["RECIPISA"]?.ToString() ?? "",
                            ID_SOLICIT = r["ID_SOLICIT"]?.ToString() ?? "",
                            TIP_O = r["TIP_O"]?.ToString() ?? ""
                        });
                    }
                }

                // With no headers, the method returns before touching zipPath, so no archive is
                // made and any existing file there is left as it was.
                if (headers.Count == 0)
                {
                    log("0 documente în interval.");
                    return;
                }

                log($"Documente: {headers.Count}");

                // Details in batch funcție de ID_INTRARE
                // FALLBACK (compat schema): folosim coloana "plan" (ghilimele + lowercase) in loc de KEY_NI

                foreach (var batch in Batch(headers.Select(h => h.ID_INTRARE).ToList(), 800))
                {
                    // The IDs are longs read from the header query, so joining them puts only
                    // digits and commas into the SQL. With 2000 headers the batches hold 800, 800
                    // and 400 IDs, which keeps each IN list bounded.
                    var inList = string.Join(",", batch);

                    // The quoted "plan" is a case-sensitive identifier in Firebird, so the
                    // lowercase spelling must match the column exactly. Headers are read in ID
                    // order and each batch is sorted by ID_INTRARE and PK, so det ends up in that
                    // same order across all batches.
                    using var cmdD = new FbCommand(@"
SELECT
  ID_INTRARE,
  GESTIUNE, DEN_GEST,
  COD, DENUMIRE, DEN_TIP, UM,
  TVA_ART, CANTITATE, PRET_UNITAR, VALOARE, TRANSP_LEI, TVA_DED, TOTAL,
  CONT,
  ""plan""
FROM INTR_DET
WHERE ID_INTRARE IN (" + inList + @")
ORDER BY ID_INTRARE, PK
", conn);

                    // This reader and cmdD are scoped to the loop body, so both are disposed
                    // before the next batch runs.
                    using var r = cmdD.ExecuteReader();
                    while (r.Read())
                    {
                        // Unlike the header fields, null numeric detail fields become 0 instead of
                        // null.
                        det.Add(new IntrareDet
                        {
                            ID_INTRARE = Convert.ToInt64(r["ID_INTRARE"]),
                            GESTIUNE = r["GESTIUNE"]?.ToString() ?? "",
                            DEN_GEST = r["DEN_GEST"]?.ToString() ?? "",
                            COD = r["COD"]?.ToString() ?? "",
                            DENUMIRE = r["DENUMIRE"]?.ToString() ?? "",
                            DEN_TIP = r["DEN_TIP"]?.ToString() ?? "",
                            UM = r["UM"]?.ToString() ?? "",
                            TVA_ART = r["TVA_ART"] == DBNull.Value ? (short)0 : Convert.ToInt16(r["TVA_ART"]),
                            CANTITATE = r["CANTITATE"] == DBNull.Value ? 0m : Convert.ToDecimal(r["CANTITATE"]),
                            PRET_UNITAR = r["PRET_UNITAR"] == DBNull.Value ? 0m : Convert.ToDecimal(r["PRET_UNITAR"]),
                            VALOARE = r["VALOARE"] == DBNull.Value ? 0m : Convert.ToDecimal(r["VALOARE"]),
                            TRANSP_LEI = r["TRANSP_LEI"] == DBNull.Value ? 0m : Convert.ToDecimal(r["TRANSP_LEI"]),
                            TVA_DED = r["TVA_DED"] == DBNull.Value ? 0m : Convert.ToDecimal(r["TVA_DED"]),
                            TOTAL = r["TOTAL"] == DBNull.Value ? 0m : Convert.ToDecimal(r["TOTAL"]),
                            CONT = r["CONT"]?.ToString() ?? "",
                            plan = r["plan"]?.ToString() ?? ""
                        });
                    }
                }

                log($"Poziții: {det.Count}");

                // ExportedAt uses local time. FileCounts repeats the list sizes so a reader can
                // check each entry against them.
                var manifest = new ExportManifest
                {
                    ExportType = "INTRARI",
                    ExportedAt = DateTime.Now,
                    DateFrom = dateFrom.Date,
                    DateTo = dateTo.Date,
                    SourceDbFile = Path.GetFileName(sourceDb),
                    TotalCount = headers.Count,
                    FileCounts = new Dictionary<string, int>
                    {
                        ["intrari.json"] = headers.Count,
                        ["intrari_det.json"] = det.Count
                    }
                };

                // ZipFile.Open in Create mode fails if the file already exists, so any old archive
                // is deleted first.
                if (File.Exists(zipPath)) File.Delete(zipPath);

                // The archive is finished when it is disposed at the end of the enclosing block,
                // which comes after the success message is logged.
                using var zip = ZipFile.Open(zipPath, ZipArchiveMode.Create);
                WriteJson(zip, "manifest.json", manifest);
                WriteJson(zip, "intrari.json", headers);
                WriteJson(zip, "intrari_det.json", det);

                log("Export INTRĂRI OK.");
            }
        }

        /// <summary>
        /// Each call adds one entry and serializes obj straight into its stream. The stream is
        /// closed before the next entry is created, which ZipArchive in Create mode requires.
        /// </summary>
        private static void WriteJson<T>(ZipArchive zip, string entryName, T obj)
        {
            var e = zip.CreateEntry(entryName, CompressionLevel.Optimal);
            using var s = e.Open();
            JsonSerializer.Serialize(s, obj, JsonOpts);
        }

        /// <summary>
        /// Yields copies of consecutive slices in order, and the last slice may be shorter. An
        /// empty list yields nothing, and batchSize must be positive, since with zero the index
        /// never advances.
        /// </summary>
        private static IEnumerable<List<long>> Batch(List<long> src, int batchSize)
        {
            for (int i = 0; i < src.Count; i += batchSize)
                yield return src.GetRange(i, Math.Min(batchSize, src.Count - i));
        }
    }
}
