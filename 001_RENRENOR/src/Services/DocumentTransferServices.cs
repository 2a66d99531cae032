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
using RENRENOR.Legacy.Wpf.Models;
using RENRENOR.Legacy.Wpf.Models.IntrariValuta;
using Saga.Manager.Data;

namespace RENRENOR.Services
{
    public static class ImportIesiriService
    {
        public static void ImportFromZip(string targetDb, string zipPath, Action<string> log)
        {
            using var zip = SagaTransfer.OpenExport(targetDb, zipPath, "IESIRI");
            log($"Import IEȘIRI în: {targetDb}");
            SagaTransfer.ImportDocuments(targetDb,
                SagaTransfer.Read<List<IesireHeader>>(zip, "iesiri.json"),
                SagaTransfer.Read<List<IesireDet>>(zip, "iesiri_det.json"),
                "IESIRI", "IES_DET", "ID_IESIRE", ["NR_IESIRE", "DATA", "COD", "TOTAL"], log);
            log("Import IEȘIRI OK.");
        }
    }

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

    /// <summary>Foreign-currency documents: the filter both exports share.</summary>
    internal static class ValutaFilter
    {
        public const string Where = "DATA BETWEEN @D1 AND @D2 AND COALESCE(TRIM(COD_VALUTA), '') NOT IN ('', @LEI)";

        public static (string, object)[] Args(DateTime from, DateTime to) => [("@D1", from.Date), ("@D2", to.Date), ("@LEI", "RON")];
    }

    public static class ExportIntrariValutaService
    {
        public static void ExportToZip(string sourceDb, DateTime dateFrom, DateTime dateTo, string zipPath, Action<string> log)
        {
            SagaTransfer.CheckExport(sourceDb, zipPath);
            log($"Export INTRĂRI VALUTĂ din: {sourceDb}");
            log($"Interval: {dateFrom:yyyy-MM-dd} - {dateTo:yyyy-MM-dd}");

            using var conn = FirebirdHelper.OpenEmbedded(sourceDb);
            var args = ValutaFilter.Args(dateFrom, dateTo);
            var model = new IntrariValutaExportModel
            {
                Headers = SagaTransfer.Query<IntrdHeaderModel>(conn,
                    $"SELECT {SagaTransfer.Columns<IntrdHeaderModel>()} FROM INTRARI WHERE {ValutaFilter.Where} ORDER BY ID_INTRARE", args),
                Details = SagaTransfer.Query<IntrdDetModel>(conn,
                    $"SELECT {SagaTransfer.Columns<IntrdDetModel>("d.")} FROM INTR_DET d WHERE d.ID_INTRARE IN " +
                    $"(SELECT ID_INTRARE FROM INTRARI WHERE {ValutaFilter.Where}) ORDER BY d.ID_INTRARE, d.PK", args)
            };

            log($"Documente: {model.Headers.Count}, poziții: {model.Details.Count}");
            // As the first exports: an empty period writes no zip.
            if (model.Headers.Count == 0) return;

            SagaTransfer.WriteZip(zipPath, "INTRARI_VALUTA", sourceDb, dateFrom, dateTo,
                ("intrari_valuta.json", model, model.Headers.Count));
            log("Export INTRĂRI VALUTĂ OK.");
        }
    }

    public static class ImportIntrariValutaService
    {
        public static void ImportFromZip(string targetDb, string zipPath, Action<string> log)
        {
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
            SagaTransfer.CheckExport(sourceDb, zipPath);
            log($"Export IEȘIRI VALUTĂ din: {sourceDb}");
            log($"Interval: {dateFrom:yyyy-MM-dd} - {dateTo:yyyy-MM-dd}");

            using var conn = FirebirdHelper.OpenEmbedded(sourceDb);
            var args = ValutaFilter.Args(dateFrom, dateTo);
            var model = new IesiriValutaExportModel
            {
                Headers = SagaTransfer.Query<ExportValutaHeaderModel>(conn,
                    $"SELECT {SagaTransfer.Columns<ExportValutaHeaderModel>()} FROM IESIRI WHERE {ValutaFilter.Where} ORDER BY ID_IESIRE", args),
                Details = SagaTransfer.Query<ExportValutaDetModel>(conn,
                    $"SELECT {SagaTransfer.Columns<ExportValutaDetModel>("d.")} FROM IES_DET d WHERE d.ID_IESIRE IN " +
                    $"(SELECT ID_IESIRE FROM IESIRI WHERE {ValutaFilter.Where}) ORDER BY d.ID_IESIRE, d.PK", args)
            };

            log($"Documente: {model.Headers.Count}, poziții: {model.Details.Count}");
            if (model.Headers.Count == 0) return;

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
            SagaTransfer.ImportDocuments(targetDb, model.Headers, model.Details,
                "IESIRI", "IES_DET", "ID_IESIRE", ["NR_IESIRE", "DATA", "COD", "TOTAL"], log);
            log("Import IEȘIRI VALUTĂ OK.");
        }
    }
}
