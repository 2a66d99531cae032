/*
 * Finished-goods hand-overs (PRED_DET, one row per line, ID shared by the lines of one document) of
 * a period, together with the recipes of the goods handed over (ART_ANTE operations and ART_A_DET
 * components, keyed by COD_ART). The import skips a document whose first line the target already
 * holds (same number, date, article and quantity) and a recipe the target already has for that
 * article; the rest get new IDs, in one transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RENRENOR.Legacy.Wpf.Models;
using Saga.Manager.Data;

namespace RENRENOR.Services
{
    public static class ExportProductieProduseFiniteService
    {
        public static void ExportToZip(string sourceDb, DateTime dateFrom, DateTime dateTo, string zipPath, Action<string> log)
        {
            SagaTransfer.CheckExport(sourceDb, zipPath);
            log($"Export PRODUCȚIE (PF) din: {sourceDb}");
            log($"Interval: {dateFrom:yyyy-MM-dd} - {dateTo:yyyy-MM-dd}");

            using var conn = FirebirdHelper.OpenEmbedded(sourceDb);
            (string, object)[] args = [("@D1", dateFrom.Date), ("@D2", dateTo.Date)];
            const string goods = @"(SELECT COD FROM PRED_DET WHERE ""DATA"" BETWEEN @D1 AND @D2)";
            var lines = SagaTransfer.Query<ProductieFinitePredDetRow>(conn,
                $@"SELECT {SagaTransfer.Columns<ProductieFinitePredDetRow>()} FROM PRED_DET WHERE ""DATA"" BETWEEN @D1 AND @D2 ORDER BY ID, PK", args);
            var ante = SagaTransfer.Query<ProductieRetetarArtAnteRow>(conn,
                $"SELECT {SagaTransfer.Columns<ProductieRetetarArtAnteRow>()} FROM ART_ANTE WHERE COD_ART IN {goods} ORDER BY COD_ART", args);
            var det = SagaTransfer.Query<ProductieRetetarArtADetRow>(conn,
                $"SELECT {SagaTransfer.Columns<ProductieRetetarArtADetRow>()} FROM ART_A_DET WHERE COD_ART IN {goods} ORDER BY COD_ART, COD_R", args);

            log($"Predări (poziții): {lines.Count}, rețete: {ante.Count} operații, {det.Count} componente");
            if (lines.Count == 0) return;

            SagaTransfer.WriteZip(zipPath, "PRODUCTIE_PF", sourceDb, dateFrom, dateTo,
                ("productie_pf.json", lines, lines.Count), ("retetar_ante.json", ante, ante.Count), ("retetar_det.json", det, det.Count));
            log("Export PRODUCȚIE (PF) OK.");
        }
    }

    public static class ImportProductieProduseFiniteService
    {
        public static void ImportFromZip(string targetDb, string zipPath, Action<string> log)
        {
            using var zip = SagaTransfer.OpenExport(targetDb, zipPath, "PRODUCTIE_PF");
            var lines = SagaTransfer.Read<List<ProductieFinitePredDetRow>>(zip, "productie_pf.json");
            var ante = SagaTransfer.Read<List<ProductieRetetarArtAnteRow>>(zip, "retetar_ante.json");
            var det = SagaTransfer.Read<List<ProductieRetetarArtADetRow>>(zip, "retetar_det.json");
            log($"Import PRODUCȚIE (PF) în: {targetDb}");

            SagaTransfer.InTransaction(targetDb, (conn, tx) =>
            {
                int docs = 0, skipped = 0, recipes = 0;
                foreach (var doc in lines.GroupBy(l => l.ID).OrderBy(g => g.Key))
                {
                    if (SagaTransfer.Exists(conn, tx, "PRED_DET", doc.First(), "NR", "DATA", "COD", "CANTITATE"))
                    {
                        skipped++;
                        continue;
                    }
                    long newId = SagaTransfer.NextId(conn, tx, "PRED_DET", "ID");
                    foreach (var l in doc)
                    {
                        // PK is the target's own; invoice, order and cost-centre ids point into the
                        // source database, so they are left out.
                        SagaTransfer.Insert(conn, tx, "PRED_DET", l, new Dictionary<string, object?>
                        {
                            ["ID"] = newId,
                            ["ID_UNIC"] = SagaTransfer.NextId(conn, tx, "PRED_DET", "ID_UNIC"),
                        }, "PK", "ID_FACTURA", "ID_COM", "ID_CP");
                    }
                    docs++;
                }

                foreach (var art in ante.GroupBy(a => a.COD_ART))
                {
                    if (SagaTransfer.Exists(conn, tx, "ART_ANTE", art.First(), "COD_ART")) continue;
                    foreach (var a in art) SagaTransfer.Insert(conn, tx, "ART_ANTE", a);
                    foreach (var d in det.Where(d => d.COD_ART == art.Key)) SagaTransfer.Insert(conn, tx, "ART_A_DET", d);
                    recipes++;
                }
                log($"Import PRODUCȚIE (PF) OK. Documente: {docs}, sărite (existente): {skipped}, rețete noi: {recipes}");
            });
        }
    }
}
