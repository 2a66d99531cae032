/*
 * The bank journal and the cash register, both kept in REGISTRU: ExportJurnalBancaService writes
 * the notes of the period with a 512 account on either side (jurnal_banca.json, BankJournalRow with
 * the account names from CONTURI); ImportJurnalBancaService brings them back, or the rows that the
 * bank statement page maps, with the rules of ImportRegistruCasaService (an equal note is skipped,
 * the accounts are created when missing, new notes take consecutive ID_NOTA). ExportRegistruCasaService
 * writes the 531 notes as registru_casa.json in the shape ImportRegistruCasaService reads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Saga.Manager.Data;

namespace RENRENOR.Services
{
    /// <summary>
    /// Unlike the other exports, this one also writes each note's debit and credit account names,
    /// which it reads from CONTURI, so an import can create accounts the target lacks.
    /// </summary>
    public static class ExportJurnalBancaService
    {
        public static void ExportToZip(string sourceDb, DateTime dateFrom, DateTime dateTo, string zipPath, Action<string> log)
        {
            SagaTransfer.CheckExport(sourceDb, zipPath);
            log($"Export JURNAL BANCĂ din: {sourceDb}");
            log($"Interval: {dateFrom:yyyy-MM-dd} - {dateTo:yyyy-MM-dd}");

            using var conn = FirebirdHelper.OpenEmbedded(sourceDb);
            // Columns skips Plan because the quoted "Plan" would not match the lowercase "plan"
            // column, so r."plan" is added by hand and Query maps it back to Plan by its
            // case-insensitive fallback. The LEFT JOINs keep a note whose account is not in
            // CONTURI, and its name is then read as "". STARTING WITH matches both 512 and its
            // analytics such as 5121.
            var rows = SagaTransfer.Query<BankJournalRow>(conn, $@"
SELECT {SagaTransfer.Columns<BankJournalRow>("r.", "Plan", "CONT_D_NAME", "CONT_C_NAME")}, r.""plan"",
  cd.DENUMIRE AS CONT_D_NAME, cc.DENUMIRE AS CONT_C_NAME
FROM REGISTRU r
LEFT JOIN CONTURI cd ON TRIM(cd.CONT) = TRIM(r.CONT_D)
LEFT JOIN CONTURI cc ON TRIM(cc.CONT) = TRIM(r.CONT_C)
WHERE r.DATA BETWEEN @D1 AND @D2 AND (r.CONT_D STARTING WITH @BANCA OR r.CONT_C STARTING WITH @BANCA)
ORDER BY r.DATA, r.ID_NOTA", ("@D1", dateFrom.Date), ("@D2", dateTo.Date), ("@BANCA", "512"));

            log($"Note bancă: {rows.Count}");
            // An empty period writes no archive, so any earlier file at zipPath stays as it was.
            if (rows.Count == 0) return;

            SagaTransfer.WriteZip(zipPath, "JURNAL_BANCA", sourceDb, dateFrom, dateTo, ("jurnal_banca.json", rows, rows.Count));
            log("Export JURNAL BANCĂ OK.");
        }
    }

    public static class ImportJurnalBancaService
    {
        public static void ImportFromZip(string targetDb, string zipPath, Action<string> log)
        {
            List<BankJournalRow> rows;
            // The archive is closed before the transaction opens, so no zip handle stays open
            // while the database is written.
            using (var zip = SagaTransfer.OpenExport(targetDb, zipPath, "JURNAL_BANCA"))
                rows = SagaTransfer.Read<List<BankJournalRow>>(zip, "jurnal_banca.json");
            ImportFromRows(targetDb, rows, log);
        }

        /// <summary>
        /// This method repeats the target check itself because it can be called with rows that were
        /// never read from an archive.
        /// </summary>
        public static void ImportFromRows(string targetDb, List<BankJournalRow> rows, Action<string> log)
        {
            if (string.IsNullOrWhiteSpace(targetDb) || !File.Exists(targetDb))
                throw new FileNotFoundException("Calea FDB țintă este invalida.", targetDb);
            log($"Import JURNAL BANCĂ în: {targetDb} ({rows.Count} poziții)");
            if (rows.Count == 0) return;

            SagaTransfer.InTransaction(targetDb, (conn, tx) =>
            {
                // The next ID_NOTA is read once and then counted up only for inserted notes. If it
                // is 100 and the second of three notes is skipped, the other two get 100 and 101.
                long nota = FirebirdHelper.GetNextIdNota(conn, tx);
                int inserted = 0, skipped = 0;
                foreach (var r in rows)
                {
                    // IS NOT DISTINCT FROM treats NULLs as equal. The check runs inside the same
                    // transaction, so a note repeated within rows is skipped once the first copy
                    // is inserted.
                    if (SagaTransfer.Exists(conn, tx, "REGISTRU", r,
                            "DATA", "SUMA", "CURS", "SUMA_VAL", "TVA", "CONT_D", "CONT_C", "COD_VALUTA", "EXPLICATIE", "COD", "TIP_O"))
                    {
                        skipped++;
                        continue;
                    }

                    FirebirdHelper.EnsureCont(conn, tx, r.CONT_D, r.CONT_D_NAME, null);
                    FirebirdHelper.EnsureCont(conn, tx, r.CONT_C, r.CONT_C_NAME, null);
                    // Plan must be skipped by name because the "plan" key does not match it.
                    // Without that, both columns would be written. The name properties are skipped
                    // because they come from CONTURI and are not REGISTRU columns.
                    SagaTransfer.Insert(conn, tx, "REGISTRU", r, new Dictionary<string, object?>
                    {
                        ["ID_NOTA"] = nota++,
                        ["plan"] = r.Plan,
                        // As in the cash register import: no analytic id means the account itself.
                        ["ID_CONT_D"] = string.IsNullOrEmpty(r.ID_CONT_D) ? r.CONT_D : r.ID_CONT_D,
                        ["ID_CONT_C"] = string.IsNullOrEmpty(r.ID_CONT_C) ? r.CONT_C : r.ID_CONT_C,
                    }, "Plan", "CONT_D_NAME", "CONT_C_NAME");
                    inserted++;
                }
                log($"Import JURNAL BANCĂ OK. Inserate: {inserted}, sărite: {skipped}");
            });
        }
    }

    /// <summary>
    /// Unlike the bank journal, this export writes its rows inside a root object rather than as a
    /// bare list.
    /// </summary>
    public static class ExportRegistruCasaService
    {
        public static void ExportToZip(string sourceDb, DateTime dateFrom, DateTime dateTo, string zipPath, Action<string> log)
        {
            SagaTransfer.CheckExport(sourceDb, zipPath);
            log($"Export REGISTRU CASĂ din: {sourceDb}");
            log($"Interval: {dateFrom:yyyy-MM-dd} - {dateTo:yyyy-MM-dd}");

            using var conn = FirebirdHelper.OpenEmbedded(sourceDb);
            var rows = SagaTransfer.Query<RegistruCasaModel>(conn,
                $"SELECT {SagaTransfer.Columns<RegistruCasaModel>()} FROM REGISTRU WHERE DATA BETWEEN @D1 AND @D2 " +
                "AND (CONT_D STARTING WITH @CASA OR CONT_C STARTING WITH @CASA) ORDER BY DATA, ID_NOTA",
                ("@D1", dateFrom.Date), ("@D2", dateTo.Date), ("@CASA", "531"));

            log($"Note casă: {rows.Count}");
            if (rows.Count == 0) return;

            // The root object that ImportRegistruCasaService reads.
            var payload = new { Version = 1, ExportedAtUtc = DateTime.UtcNow, DateFrom = dateFrom.Date, DateTo = dateTo.Date, Rows = rows };
            // The count is passed separately because the payload is an object, not the list
            // itself.
            SagaTransfer.WriteZip(zipPath, "REGISTRU_CASA", sourceDb, dateFrom, dateTo, ("registru_casa.json", payload, rows.Count));
            log("Export REGISTRU CASĂ OK.");
        }
    }
}
