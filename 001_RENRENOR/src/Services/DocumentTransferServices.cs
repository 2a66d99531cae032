/*
 * Import of the lei invoices (IESIRI/IES_DET) and receipts (INTRARI/INTR_DET) that
 * ExportIesiriService and ExportIntrariService write, and export/import of the foreign-currency
 * ones: the documents of INTRARI and IESIRI whose COD_VALUTA is neither empty nor RON, with their
 * lines, as one JSON entry holding IntrariValutaExportModel / IesiriValutaExportModel. Every import
 * checks the manifest, skips a document that the target already holds (same number, date, partner
 * and total) and gives the others new IDs, in one transaction.
 */
using System;
using System.Collections.Generic;
using DORVORO.SAGA.Wpf.Models.IesiriValuta;
using FirebirdSql.Data.FirebirdClient;
using RENRENOR.Legacy.Wpf.Models;
using RENRENOR.Legacy.Wpf.Models.IntrariValuta;
using Saga.Manager.Data;

namespace RENRENOR.Services
{
    /// <summary>
    /// Reads the header and line lists from the zip and hands both to SagaTransfer.ImportDocuments.
    /// The kind "IESIRI" is the one OpenExport checks the zip against.
    /// </summary>
    public static class ImportIesiriService
    {
        public static void ImportFromZip(string targetDb, string zipPath, Action<string> log)
        {
            using var zip = SagaTransfer.OpenExport(targetDb, zipPath, "IESIRI");
            log($"Import IEȘIRI în: {targetDb}");
            // Both JSON entries are read as arguments before ImportDocuments runs, while the zip
            // is still open. NR_IESIRE, DATA, COD and TOTAL are the columns used to match a
            // document already in the target. ID_IESIRE is the column that ties each IES_DET line
            // to its header, the same column ValutaFilter joins on.
            SagaTransfer.ImportDocuments(targetDb,
                SagaTransfer.Read<List<IesireHeader>>(zip, "iesiri.json"),
                SagaTransfer.Read<List<IesireDet>>(zip, "iesiri_det.json"),
                "IESIRI", "IES_DET", "ID_IESIRE", ["NR_IESIRE", "DATA", "COD", "TOTAL"], log);
            log("Import IEȘIRI OK.");
        }
    }

    /// <summary>
    /// Same path as ImportIesiriService, for INTRARI and INTR_DET keyed by ID_INTRARE, with the zip
    /// kind "INTRARI".
    /// </summary>
    public static class ImportIntrariService
    {
        public static void ImportFromZip(string targetDb, string zipPath, Action<string> log)
        {
            using var zip = SagaTransfer.OpenExport(targetDb, zipPath, "INTRARI");
            log($"Import INTRĂRI în: {targetDb}");
            SagaTransfer.ImportDocuments(targetDb,
                SagaTransfer.Read<List<IntrareHeader>>(zip, "intrari.json"),
                SagaTransfer.Read<List<IntrareDet>>(zip, "intrari_det.json"),
                "INTRARI", "INTR_DET", "ID_INTRARE", ["NR_INTRARE", "DATA", "COD", "TOTAL"], log);
            log("Import INTRĂRI OK.");
        }
    }

    /// <summary>Foreign-currency documents: the filter both exports and the module counts share.</summary>
    internal static class ValutaFilter
    {
        public const string Where = "DATA BETWEEN @D1 AND @D2 AND COALESCE(TRIM(COD_VALUTA), '') NOT IN ('', @LEI)";

        /// <summary>The foreign-currency documents of the period, and their lines in PK order.</summary>
        public static (List<THeader> Headers, List<TLine> Lines) Read<THeader, TLine>(
            FbConnection conn, string headerTable, string lineTable, string id, DateTime from, DateTime to)
            where THeader : new() where TLine : new()
        {
            (string, object)[] args = [("@D1", from.Date), ("@D2", to.Date), ("@LEI", "RON")];
            // Both queries share one argument array. Taking .Date drops the time part, so both
            // bounds are whole days. The line query repeats Where in its subquery, so lines come
            // only from the headers the first query returns. The "d." prefix qualifies the line
            // columns with the table alias. Ordering by id and then PK keeps each document's lines
            // together and in order.
            return (SagaTransfer.Query<THeader>(conn,
                    $"SELECT {SagaTransfer.Columns<THeader>()} FROM {headerTable} WHERE {Where} ORDER BY {id}", args),
                SagaTransfer.Query<TLine>(conn,
                    $"SELECT {SagaTransfer.Columns<TLine>("d.")} FROM {lineTable} d WHERE d.{id} IN " +
                    $"(SELECT {id} FROM {headerTable} WHERE {Where}) ORDER BY d.{id}, d.PK", args));
        }
    }

    public static class ExportIntrariValutaService
    {
        public static void ExportToZip(string sourceDb, DateTime dateFrom, DateTime dateTo, string zipPath, Action<string> log)
        {
            // CheckExport runs before any database is opened or read.
            SagaTransfer.CheckExport(sourceDb, zipPath);
            log($"Export INTRĂRI VALUTĂ din: {sourceDb}");
            log($"Interval: {dateFrom:yyyy-MM-dd} - {dateTo:yyyy-MM-dd}");

            // The connection stays open until the method returns, which is after the zip is
            // written.
            using var conn = FirebirdHelper.OpenEmbedded(sourceDb);
            var (headers, lines) = ValutaFilter.Read<IntrariValutaHeaderModel, IntrariValutaDetModel>(conn, "INTRARI", "INTR_DET", "ID_INTRARE", dateFrom, dateTo);
            var model = new IntrariValutaExportModel { Headers = headers, Details = lines };

            log($"Documente: {model.Headers.Count}, poziții: {model.Details.Count}");
            // As the Legacy.Wpf exports: an empty period writes no zip.
            if (model.Headers.Count == 0) return;

            // The kind "INTRARI_VALUTA" written here is the one ImportIntrariValutaService
            // requires from OpenExport. The entry count passed is the number of documents, not of
            // lines.
            SagaTransfer.WriteZip(zipPath, "INTRARI_VALUTA", sourceDb, dateFrom, dateTo,
                ("intrari_valuta.json", model, model.Headers.Count));
            log("Export INTRĂRI VALUTĂ OK.");
        }
    }

    public static class ImportIntrariValutaService
    {
        public static void ImportFromZip(string targetDb, string zipPath, Action<string> log)
        {
            // The whole model is read from the zip before the import starts; the zip is disposed
            // when the method returns.
            using var zip = SagaTransfer.OpenExport(targetDb, zipPath, "INTRARI_VALUTA");
            var model = SagaTransfer.Read<IntrariValutaExportModel>(zip, "intrari_valuta.json");
            log($"Import INTRĂRI VALUTĂ în: {targetDb}");
            // PK of the lines is the target's own.
            SagaTransfer.ImportDocuments(targetDb, model.Headers, model.Details,
                "INTRARI", "INTR_DET", "ID_INTRARE", ["NR_INTRARE", "DATA", "COD", "TOTAL"], log, ["PK"]);
            log("Import INTRĂRI VALUTĂ OK.");
        }
    }

    public static class ExportIesiriValutaService
    {
        public static void ExportToZip(string sourceDb, DateTime dateFrom, DateTime dateTo, string zipPath, Action<string> log)
        {
            // Same flow as ExportIntrariValutaService, over IESIRI and IES_DET keyed by ID_IESIRE.
            SagaTransfer.CheckExport(sourceDb, zipPath);
            log($"Export IEȘIRI VALUTĂ din: {sourceDb}");
            log($"Interval: {dateFrom:yyyy-MM-dd} - {dateTo:yyyy-MM-dd}");

            using var conn = FirebirdHelper.OpenEmbedded(sourceDb);
            var (headers, lines) = ValutaFilter.Read<ExportValutaHeaderModel, ExportValutaDetModel>(conn, "IESIRI", "IES_DET", "ID_IESIRE", dateFrom, dateTo);
            var model = new IesiriValutaExportModel { Headers = headers, Details = lines };

            log($"Documente: {model.Headers.Count}, poziții: {model.Details.Count}");
            // A period with no documents returns here without writing a zip, so callers cannot
            // count on the file existing after the call.
            if (model.Headers.Count == 0) return;

            // The kind "IESIRI_VALUTA" must match the one ImportIesiriValutaService passes to
            // OpenExport.
            SagaTransfer.WriteZip(zipPath, "IESIRI_VALUTA", sourceDb, dateFrom, dateTo,
                ("iesiri_valuta.json", model, model.Headers.Count));
            log("Export IEȘIRI VALUTĂ OK.");
        }
    }

    public static class ImportIesiriValutaService
    {
        public static void ImportFromZip(string targetDb, string zipPath, Action<string> log)
        {
            using var zip = SagaTransfer.OpenExport(targetDb, zipPath, "IESIRI_VALUTA");
            var model = SagaTransfer.Read<IesiriValutaExportModel>(zip, "iesiri_valuta.json");
            log($"Import IEȘIRI VALUTĂ în: {targetDb}");
            // Unlike the INTRARI VALUTĂ import, no list of excluded line columns is passed here.
            SagaTransfer.ImportDocuments(targetDb, model.Headers, model.Details,
                "IESIRI", "IES_DET", "ID_IESIRE", ["NR_IESIRE", "DATA", "COD", "TOTAL"], log);
            log("Import IEȘIRI VALUTĂ OK.");
        }
    }
}
