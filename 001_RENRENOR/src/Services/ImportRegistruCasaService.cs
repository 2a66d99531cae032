/*
 * Reads registru_casa.json from a ZIP export, keeps only entries whose debit or credit account
 * begins with 531, and inserts them into the REGISTRU table of a Firebird database in one
 * transaction. ImportFromZip runs the whole import: it checks the arguments, deserializes the
 * payload and filters the rows. For each row it asks RowExists whether an equal cash entry is
 * already stored and skips it if so. New rows get consecutive ID_NOTA values starting from the one
 * FirebirdHelper.GetNextIdNota returns. Progress and the final inserted and skipped counts go to
 * the caller's log delegate, and a failure rolls back all work done in the transaction.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text.Json;
using System.Text.Json.Serialization;
using FirebirdSql.Data.FirebirdClient;

namespace RENRENOR.Services
{
    public static class ImportRegistruCasaService
    {
        /// <summary>Import idempotent din ZIP — registru_casa.json (sold casă / 531 din export).</summary>
        public static void ImportFromZip(string dbPath, string zipPath, Action<string> log)
        {
            // All three checks run before anything is opened, so bad arguments fail without
            // touching the archive or the database.
            if (string.IsNullOrWhiteSpace(dbPath))
                throw new ArgumentException("dbPath gol.", nameof(dbPath));
            if (string.IsNullOrWhiteSpace(zipPath))
                throw new ArgumentException("zipPath gol.", nameof(zipPath));
            if (!File.Exists(zipPath))
                throw new FileNotFoundException("Zip inexistent.", zipPath);

            log("Citesc registru_casa.json...");

            RegistruCasaExport payload;
            // The archive is disposed before the connection is opened; only the deserialized
            // payload outlives this block.
            using (var zip = ZipFile.OpenRead(zipPath))
            {
                var entry = zip.GetEntry("registru_casa.json");
                if (entry == null)
                    throw new InvalidOperationException("Lipsește registru_casa.json din zip.");

                using var s = entry.Open();
                // Deserialize returns null only when the JSON is a literal null, which becomes an
                // error here; malformed JSON makes Deserialize throw a JsonException itself.
                payload = JsonSerializer.Deserialize<RegistruCasaExport>(s, JsonOpts())
                          ?? throw new InvalidOperationException("registru_casa.json invalid.");
            }

            // Both a null and an empty Rows end the run here, before any connection is opened.
            if (payload.Rows == null || payload.Rows.Count == 0)
            {
                log("Nimic de importat (0 poziții).");
                return;
            }

            // Either side qualifies the row. A row with CONT_D "5311" and CONT_C "4111" is kept,
            // and one with "5121" and "4111" is dropped. The ordinal prefix test also accepts an
            // account of exactly "531".
            var rows = payload.Rows.FindAll(r =>
                (!string.IsNullOrEmpty(r.CONT_D) && r.CONT_D.StartsWith("531", StringComparison.Ordinal)) ||
                (!string.IsNullOrEmpty(r.CONT_C) && r.CONT_C.StartsWith("531", StringComparison.Ordinal)));

            if (rows.Count == 0)
            {
                log("Nimic de importat (după filtrare 531*).");
                return;
            }

            log($"Poziții de import: {rows.Count}");

            using var conn = new FbConnection(FirebirdHelper.BuildConnectionString(dbPath));
            conn.Open();

            // Lookups, account creation and inserts all share this transaction, so RowExists also
            // sees rows inserted earlier in the same run and a duplicate within the file is
            // skipped.
            using var tx = conn.BeginTransaction();
            try
            {
                // Fetched once, then each inserted row takes the current value and increments it.
                // Three new rows starting at 100 get 100, 101 and 102, and skipped rows consume no
                // number.
                long nota = FirebirdHelper.GetNextIdNota(conn, tx);

                // One command is built with its parameters before the loop, and only the values
                // change per row. The quoted "plan" is a case-sensitive identifier in Firebird, so
                // it names a lowercase column rather than the keyword PLAN.
                using var cmd = new FbCommand(@"
INSERT INTO REGISTRU (
  ID_NOTA, VALIDAT, IP,
  CONT_D, CONT_C, SUMA, COD_VALUTA, CURS, SUMA_VAL, TVA,
  EXPLICATIE, DATA,
  ID_CONT_D, ID_CONT_C,
  CATEGORIE, NDP, FEL_D, TIP, COD, TIP_O,
  ""plan"", SECTOR, SURSA, CAPITOL, ARTICOL,
  TIP_TAXA_D, COD_TAXA_D, TIP_TAXA_C, COD_TAXA_C
) VALUES (
  @ID_NOTA, @VALIDAT, @IP,
  @CONT_D, @CONT_C, @SUMA, @COD_VALUTA, @CURS, @SUMA_VAL, @TVA,
  @EXPLICATIE, @DATA,
  @ID_CONT_D, @ID_CONT_C,
  @CATEGORIE, @NDP, @FEL_D, @TIP, @COD, @TIP_O,
  @PLAN, @SECTOR, @SURSA, @CAPITOL, @ARTICOL,
  @TIP_TAXA_D, @COD_TAXA_D, @TIP_TAXA_C, @COD_TAXA_C
)", conn, tx);

                cmd.Parameters.Add("@ID_NOTA", FbDbType.Numeric);
                cmd.Parameters.Add("@VALIDAT", FbDbType.Char);
                cmd.Parameters.Add("@IP", FbDbType.VarChar);
                cmd.Parameters.Add("@CONT_D", FbDbType.VarChar);
                cmd.Parameters.Add("@CONT_C", FbDbType.VarChar);
                cmd.Parameters.Add("@SUMA", FbDbType.Numeric);
                cmd.Parameters.Add("@COD_VALUTA", FbDbType.VarChar);
                cmd.Parameters.Add("@CURS", FbDbType.Numeric);
                cmd.Parameters.Add("@SUMA_VAL", FbDbType.Numeric);
                cmd.Parameters.Add("@TVA", FbDbType.Numeric);
                cmd.Parameters.Add("@EXPLICATIE", FbDbType.VarChar);
                cmd.Parameters.Add("@DATA", FbDbType.Date);
                cmd.Parameters.Add("@ID_CONT_D", FbDbType.VarChar);
                cmd.Parameters.Add("@ID_CONT_C", FbDbType.VarChar);
                cmd.Parameters.Add("@CATEGORIE", FbDbType.VarChar);
                cmd.Parameters.Add("@NDP", FbDbType.VarChar);
                cmd.Parameters.Add("@FEL_D", FbDbType.VarChar);
                cmd.Parameters.Add("@TIP", FbDbType.Char);
                cmd.Parameters.Add("@COD", FbDbType.VarChar);
                cmd.Parameters.Add("@TIP_O", FbDbType.VarChar);
                cmd.Parameters.Add("@PLAN", FbDbType.VarChar);
                cmd.Parameters.Add("@SECTOR", FbDbType.VarChar);
                cmd.Parameters.Add("@SURSA", FbDbType.VarChar);
                cmd.Parameters.Add("@CAPITOL", FbDbType.VarChar);
                cmd.Parameters.Add("@ARTICOL", FbDbType.VarChar);
                cmd.Parameters.Add("@TIP_TAXA_D", FbDbType.VarChar);
                cmd.Parameters.Add("@COD_TAXA_D", FbDbType.VarChar);
                cmd.Parameters.Add("@TIP_TAXA_C", FbDbType.VarChar);
                cmd.Parameters.Add("@COD_TAXA_C", FbDbType.VarChar);

                int inserted = 0, skipped = 0;

                foreach (var r in rows)
                {
                    // The duplicate check comes before EnsureCont, so a skipped row creates no
                    // accounts.
                    if (RowExists(conn, tx, r))
                    {
                        skipped++;
                        continue;
                    }

                    // Ensure conturi exist (idempotent)
                    FirebirdHelper.EnsureCont(conn, tx, r.CONT_D, null, null);
                    FirebirdHelper.EnsureCont(conn, tx, r.CONT_C, null, null);

                    // An empty or missing ID_CONT_D falls back to the account code itself. For
                    // example, CONT_D "5311" with no ID_CONT_D stores "5311" in both columns.
                    var idContD = string.IsNullOrEmpty(r.ID_CONT_D) ? r.CONT_D : r.ID_CONT_D;
                    var idContC = string.IsNullOrEmpty(r.ID_CONT_C) ? r.CONT_C : r.ID_CONT_C;

                    cmd.Parameters["@ID_NOTA"].Value = nota++;
                    // Null strings are sent as DBNull. The decimal amounts can't be null and
                    // arrive as 0 when the JSON omits them.
                    cmd.Parameters["@VALIDAT"].Value = (object?)r.VALIDAT ?? DBNull.Value;
                    cmd.Parameters["@IP"].Value = (object?)r.IP ?? DBNull.Value;
                    cmd.Parameters["@CONT_D"].Value = (object?)r.CONT_D ?? DBNull.Value;
                    cmd.Parameters["@CONT_C"].Value = (object?)r.CONT_C ?? DBNull.Value;
                    cmd.Parameters["@SUMA"].Value = r.SUMA;
                    cmd.Parameters["@COD_VALUTA"].Value = (object?)r.COD_VALUTA ?? DBNull.Value;
                    cmd.Parameters["@CURS"].Value = r.CURS;
                    cmd.Parameters["@SUMA_VAL"].Value = r.SUMA_VAL;
                    cmd.Parameters["@TVA"].Value = r.TVA;
                    cmd.Parameters["@EXPLICATIE"].Value = (object?)r.EXPLICATIE ?? DBNull.Value;
                    // A DATA left at default(DateTime), as when the JSON omits it, is stored as
                    // NULL; otherwise any time of day is dropped and only the date is kept.
                    cmd.Parameters["@DATA"].Value = r.DATA == default ? DBNull.Value : r.DATA.Date;
                    cmd.Parameters["@ID_CONT_D"].Value = (object?)idContD ?? DBNull.Value;
                    cmd.Parameters["@ID_CONT_C"].Value = (object?)idContC ?? DBNull.Value;
                    cmd.Parameters["@CATEGORIE"].Value = (object?)r.CATEGORIE ?? DBNull.Value;
                    cmd.Parameters["@NDP"].Value = (object?)r.NDP ?? DBNull.Value;
                    cmd.Parameters["@FEL_D"].Value = (object?)r.FEL_D ?? DBNull.Value;
                    cmd.Parameters["@TIP"].Value = (object?)r.TIP ?? DBNull.Value;
                    cmd.Parameters["@COD"].Value = (object?)r.COD ?? DBNull.Value;
                    cmd.Parameters["@TIP_O"].Value = (object?)r.TIP_O ?? DBNull.Value;
                    cmd.Parameters["@PLAN"].Value = (object?)r.PLAN ?? DBNull.Value;
                    cmd.Parameters["@SECTOR"].Value = (object?)r.SECTOR ?? DBNull.Value;
                    cmd.Parameters["@SURSA"].Value = (object?)r.SURSA ?? DBNull.Value;
                    cmd.Parameters["@CAPITOL"].Value = (object?)r.CAPITOL ?? DBNull.Value;
                    cmd.Parameters["@ARTICOL"].Value = (object?)r.ARTICOL ?? DBNull.Value;
                    cmd.Parameters["@TIP_TAXA_D"].Value = (object?)r.TIP_TAXA_D ?? DBNull.Value;
                    cmd.Parameters["@COD_TAXA_D"].Value = (object?)r.COD_TAXA_D ?? DBNull.Value;
                    cmd.Parameters["@TIP_TAXA_C"].Value = (object?)r.TIP_TAXA_C ?? DBNull.Value;
                    cmd.Parameters["@COD_TAXA_C"].Value = (object?)r.COD_TAXA_C ?? DBNull.Value;

                    cmd.ExecuteNonQuery();
                    inserted++;
                }

                // The commit comes after the loop, so the counts logged next describe rows that
                // are actually persisted.
                tx.Commit();
                log($"Import REGISTRU CASĂ OK. Inserate: {inserted}, sărite: {skipped}");
            }
            catch
            {
                // A failing rollback is swallowed, so the bare throw still passes the original
                // exception to the caller with its stack trace.
                try { tx.Rollback(); } catch { }
                throw;
            }
        }

        /// <summary>
        /// A new options object is built on each call. Case-insensitive matching lets JSON keys
        /// such as "rows" or "suma" bind to Rows and SUMA.
        /// </summary>
        private static JsonSerializerOptions JsonOpts()
        {
            return new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true,
                DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
            };
        }

        /// <summary>
        /// The SQL narrows candidates by date, by the four amounts and by a 531 account on either
        /// side. The six text fields are then compared in C#: nulls become "", both sides are
        /// trimmed, and each field must match exactly, case included. Stored NULL amounts count as
        /// 0 through COALESCE.
        /// </summary>
        private static bool RowExists(FbConnection conn, FbTransaction tx, RegistruCasaModel row)
        {
            // Null and blank values normalize alike, so a JSON EXPLICATIE of null, "" or "  "
            // matches a stored NULL or empty value, and " Incasare " matches "Incasare".
            var KEY_CONT_D = (row.CONT_D ?? "").Trim();
            var KEY_CONT_C = (row.CONT_C ?? "").Trim();
            var KEY_COD_VALUTA = (row.COD_VALUTA ?? "").Trim();
            var KEY_EXPLICATIE = (row.EXPLICATIE ?? "").Trim();
            var KEY_COD = (row.COD ?? "").Trim();
            var KEY_TIP_O = (row.TIP_O ?? "").Trim();

            using var cmd = new FbCommand(@"
SELECT
  COALESCE(CONT_D, ''),
  COALESCE(CONT_C, ''),
  COALESCE(COD_VALUTA, ''),
  COALESCE(EXPLICATIE, ''),
  COALESCE(COD, ''),
  COALESCE(TIP_O, '')
FROM REGISTRU
WHERE COALESCE(DATA, DATE '1900-01-01') = @DATA
  AND COALESCE(SUMA, 0) = @SUMA
  AND COALESCE(CURS, 0) = @CURS
  AND COALESCE(SUMA_VAL, 0) = @SUMA_VAL
  AND COALESCE(TVA, 0) = @TVA
  AND (CONT_D STARTING WITH '531' OR CONT_C STARTING WITH '531')
", conn, tx);

            // A default date maps to the same fallback date that COALESCE gives a NULL column, so
            // a row stored earlier without DATA is found again on the next import.
            cmd.Parameters.AddWithValue("@DATA", (row.DATA == default ? new DateTime(1900, 1, 1) : row.DATA.Date));
            cmd.Parameters.AddWithValue("@SUMA", row.SUMA);
            cmd.Parameters.AddWithValue("@CURS", row.CURS);
            cmd.Parameters.AddWithValue("@SUMA_VAL", row.SUMA_VAL);
            cmd.Parameters.AddWithValue("@TVA", row.TVA);

            using var r = cmd.ExecuteReader();
            while (r.Read())
            {
                var cd = (r.GetString(0) ?? "").Trim();
                var cc = (r.GetString(1) ?? "").Trim();
                var cv = (r.GetString(2) ?? "").Trim();
                var ex = (r.GetString(3) ?? "").Trim();
                var cod = (r.GetString(4) ?? "").Trim();
                var to = (r.GetString(5) ?? "").Trim();

                // One fully matching candidate is enough; if none matches all six fields, the loop
                // ends and false is returned.
                if (string.Equals(cd, KEY_CONT_D, StringComparison.Ordinal)
                    && string.Equals(cc, KEY_CONT_C, StringComparison.Ordinal)
                    && string.Equals(cv, KEY_COD_VALUTA, StringComparison.Ordinal)
                    && string.Equals(ex, KEY_EXPLICATIE, StringComparison.Ordinal)
                    && string.Equals(cod, KEY_COD, StringComparison.Ordinal)
                    && string.Equals(to, KEY_TIP_O, StringComparison.Ordinal))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Root object of registru_casa.json; the import reads only Rows from it.
        /// </summary>
        private sealed class RegistruCasaExport
        {
            public int Version { get; set; }
            public DateTime ExportedAtUtc { get; set; }
            public DateTime DateFrom { get; set; }
            public DateTime DateTo { get; set; }
            /// <summary>
            /// The initializer turns an omitted Rows property into an empty list. An explicit null
            /// still replaces it, which is why the caller checks for both.
            /// </summary>
            public List<RegistruCasaModel> Rows { get; set; } = new();
        }

        private sealed class RegistruCasaModel
        {
            public string? VALIDAT { get; set; }
            public string? IP { get; set; }
            public string? CONT_D { get; set; }
            public string? CONT_C { get; set; }
            public decimal SUMA { get; set; }
            public string? COD_VALUTA { get; set; }
            public decimal CURS { get; set; }
            public decimal SUMA_VAL { get; set; }
            public decimal TVA { get; set; }
            public string? EXPLICATIE { get; set; }
            /// <summary>
            /// An absent date stays default(DateTime), which both the insert and RowExists treat as
            /// having no date.
            /// </summary>
            public DateTime DATA { get; set; }
            public string? ID_CONT_D { get; set; }
            public string? ID_CONT_C { get; set; }
            public string? CATEGORIE { get; set; }
            public string? NDP { get; set; }
            public string? FEL_D { get; set; }
            public string? TIP { get; set; }
            public string? COD { get; set; }
            public string? TIP_O { get; set; }
            public string? PLAN { get; set; }
            public string? SECTOR { get; set; }
            public string? SURSA { get; set; }
            public string? CAPITOL { get; set; }
            public string? ARTICOL { get; set; }
            public string? TIP_TAXA_D { get; set; }
            public string? COD_TAXA_D { get; set; }
            public string? TIP_TAXA_C { get; set; }
            public string? COD_TAXA_C { get; set; }
        }
    }
}
