/*
 * Export/import of a whole nomenclature list (FURNIZORI, CLIENTI with the columns of FurnizorRow;
 * ARTICOLE with those of ArticolRow). A list has no period, so the manifest carries none. The
 * import adds the entries whose COD the target does not hold yet and leaves the existing ones as
 * they are, in one transaction.
 */
using System;
using System.Collections.Generic;
using Saga.Manager.Data;

namespace RENRENOR.Services
{
    public static class NomenclatorTransferService
    {
        /// <summary>The list goes to table.json (e.g. furnizori.json); the manifest names the table.</summary>
        public static void ExportToZip<T>(string sourceDb, string table, string zipPath, Action<string> log) where T : new()
        {
            SagaTransfer.CheckExport(sourceDb, zipPath);
            log($"Export {table} din: {sourceDb}");

            List<T> rows;
            using (var conn = FirebirdHelper.OpenEmbedded(sourceDb))
                rows = SagaTransfer.Query<T>(conn, $"SELECT {SagaTransfer.Columns<T>()} FROM {table} ORDER BY COD");

            log($"{table}: {rows.Count}");
            if (rows.Count == 0) return;

            SagaTransfer.WriteZip(zipPath, table, sourceDb, null, null, (table.ToLowerInvariant() + ".json", rows, rows.Count));
            log($"Export {table} OK.");
        }

        public static void ImportFromZip<T>(string targetDb, string table, string zipPath, Action<string> log)
        {
            List<T> rows;
            using (var zip = SagaTransfer.OpenExport(targetDb, zipPath, table))
                rows = SagaTransfer.Read<List<T>>(zip, table.ToLowerInvariant() + ".json");
            log($"Import {table} în: {targetDb} ({rows.Count} poziții)");

            SagaTransfer.InTransaction(targetDb, (conn, tx) =>
            {
                int inserted = 0, skipped = 0;
                foreach (var row in rows)
                {
                    if (SagaTransfer.Exists(conn, tx, table, row!, "COD"))
                    {
                        skipped++;
                        continue;
                    }
                    SagaTransfer.Insert(conn, tx, table, row!);
                    inserted++;
                }
                log($"Import {table} OK. Inserate: {inserted}, existente: {skipped}");
            });
        }
    }
}
