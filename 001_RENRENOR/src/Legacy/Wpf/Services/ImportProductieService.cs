/*
 * Reads production vouchers from two JSON entries in a ZIP, one list of headers and one of detail
 * lines, and writes them into the BONURI and BON_DET tables of an embedded Firebird database
 * inside a single transaction. Headers are handled in ascending source ID. One that matches an
 * existing row is skipped; otherwise it gets a fresh ID and a document number unique for its date,
 * and the old-to-new ID pair is recorded. Detail lines are then inserted only for headers that
 * were inserted, pointing at the new ID. Any exception rolls the whole import back and is
 * rethrown.
 */
using RENRENOR.Legacy.Wpf.Models;
using FirebirdSql.Data.FirebirdClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.Json;

namespace RENRENOR.Legacy.Wpf.Services
{
    public static class ImportProductieService
    {
        /// <summary>
        /// Case-insensitive matching lets JSON keys bind to the upper-case model properties
        /// whatever their casing.
        /// </summary>
        private static readonly JsonSerializerOptions JsonOpts = new()
        {
            PropertyNameCaseInsensitive = true
        };

        /// <summary>
        /// Put after EXPLICATIE with the source number when the stored number differs from it;
        /// HeaderExists looks for the same text to find such a header again.
        /// </summary>
        private const string SourceNrMarker = " [IE]NR=";

        /// <summary>
        /// Both paths are checked before any work starts, and each missing or blank one throws
        /// FileNotFoundException. log is called without a null check, so callers must supply it.
        /// </summary>
        public static void ImportFromZip(string targetDb, string zipPath, Action<string> log)
        {
            if (string.IsNullOrWhiteSpace(targetDb) || !File.Exists(targetDb))
                throw new FileNotFoundException("Calea FDB țintă este invalida.", targetDb);
            if (string.IsNullOrWhiteSpace(zipPath) || !File.Exists(zipPath))
                throw new FileNotFoundException("Fișier ZIP invalid.", zipPath);

            string fbClientPath = FirebirdClientLocator.GetFbClientPath();

            log($"Import PRODUCȚIE în: {targetDb}");
            log($"Din ZIP: {zipPath}");

            using var zip = ZipFile.OpenRead(zipPath);

            var bonuri = ReadJson<List<ProductieBonHeader>>(zip, "productie_bonuri.json");
            var det = ReadJson<List<ProductieBonDet>>(zip, "productie_bon_det.json");

            log($"BONURI (antete): {bonuri.Count}");
            log($"BON_DET (poziții): {det.Count}");

            // With no headers nothing can be mapped, so the method returns before opening the
            // database even when detail lines are present.
            if (bonuri.Count == 0)
            {
                return;
            }

            using var conn = FirebirdHelper.CreateEmbedded(targetDb, fbClientPath);
            using var tx = conn.BeginTransaction();

            try
            {
                // mapare ID_BON_vechi -> ID_BON_nou
                var map = new Dictionary<long, long>(bonuri.Count);

                // 1) INSERT antete
                int skipped = 0;
                // Ascending source ID order hands out new IDs in the same relative order. NewId
                // reads MAX(ID) inside this transaction and sees rows already inserted: with a
                // current maximum of 500, the first inserted header gets 501 and the next gets
                // 502.
                foreach (var b in bonuri.OrderBy(x => x.ID))
                {
                    // A missing date falls back to today. The time part is dropped so the dedup
                    // and number checks compare whole days.
                    DateTime data = (b.DATA ?? DateTime.Today).Date;

                    // DEDUP: dacă există deja identic, NU mai insera
                    if (HeaderExists(conn, tx, b, data))
                    {
                        // Skipped headers get no entry in map, so their detail lines are dropped
                        // in the second pass too.
                        skipped++;
                        continue;
                    }

                    long newId = NewId(conn, tx);
                    string nr = MakeUniqueNr(conn, tx, b.NR ?? "", data);

                    // AJUSTARE IE: păstrăm NR original în “EXPLICATIE”, fără să spargem unicitatea
                    string expl = b.EXPLICATIE ?? "";
                    // nr also differs from the source when the original had surrounding spaces or
                    // more than 10 characters, not only when a suffix was added. Example:
                    // EXPLICATIE "Bon" with NR "5" renumbered gives "Bon [IE]NR=5".
                    if (!string.IsNullOrWhiteSpace(b.NR) && nr != b.NR)
                    {
                        string suffix = SourceNrMarker + b.NR;
                        // header e VARCHAR(48)
                        expl = Trunc48(expl + suffix);
                    }

                    using var cmdH = new FbCommand(@"
INSERT INTO BONURI
(ID, NR, ""DATA"", GESTIUNE, DEN_GEST, DEN_SAL, COD_SAL, EXPLICATIE, VALOARE, VALIDAT, IS_OI, COMANDA)
VALUES
(@ID, @NR, @DATA, @GESTIUNE, @DEN_GEST, @DEN_SAL, @COD_SAL, @EXPLICATIE, @VALOARE, @VALIDAT, @IS_OI, @COMANDA)
", conn, tx);

                    cmdH.Parameters.AddWithValue("@ID", newId);
                    cmdH.Parameters.AddWithValue("@NR", nr);
                    cmdH.Parameters.AddWithValue("@DATA", data);
                    cmdH.Parameters.AddWithValue("@GESTIUNE", b.GESTIUNE ?? "");
                    cmdH.Parameters.AddWithValue("@DEN_GEST", b.DEN_GEST ?? "");
                    cmdH.Parameters.AddWithValue("@DEN_SAL", b.DEN_SAL ?? "");
                    cmdH.Parameters.AddWithValue("@COD_SAL", b.COD_SAL ?? "");
                    cmdH.Parameters.AddWithValue("@EXPLICATIE", expl ?? "");
                    cmdH.Parameters.AddWithValue("@VALOARE", b.VALOARE);
                    cmdH.Parameters.AddWithValue("@VALIDAT", (b.VALIDAT ?? "").Length > 0 ? b.VALIDAT : "");
                    cmdH.Parameters.AddWithValue("@IS_OI", b.IS_OI);
                    cmdH.Parameters.AddWithValue("@COMANDA", b.COMANDA ?? "");
                    cmdH.ExecuteNonQuery();

                    map[b.ID] = newId;
                }

                log($"Mapări ID create: {map.Count}");
                if (skipped > 0)
                    log($"BONURI sărite: {skipped}");

                // 2) INSERT detalii
                foreach (var d in det)
                {
                    // Detail lines whose source header ID is unknown or was skipped as a duplicate
                    // are ignored without logging.
                    if (!map.TryGetValue(d.ID, out long newHeaderId))
                        continue;
                    
                    using var cmdD = new FbCommand(@"
INSERT INTO BON_DET
(ID, ID_U, VALIDAT, ""DATA"", GESTIUNE, DEN_GEST, COD, DENUMIRE, UM, DEN_TIP,
 CANTITATE, PRET, VALOARE, IS_PROD, COMANDA, ""plan"", SECTOR, SURSA, CAPITOL, ARTICOL, CATEGORIE, EXPLICATIE)
VALUES
(@ID, @ID_U, @VALIDAT, @DATA, @GESTIUNE, @DEN_GEST, @COD, @DENUMIRE, @UM, @DEN_TIP,
 @CANTITATE, @PRET, @VALOARE, @IS_PROD, @COMANDA, @PLAN, @SECTOR, @SURSA, @CAPITOL, @ARTICOL, @CATEGORIE, @EXPLICATIE)
", conn, tx);

                    // BON_DET.ID carries the new header ID, so every line of one voucher shares
                    // the same value.
                    cmdD.Parameters.AddWithValue("@ID", newHeaderId);

                    // Nullable ID_U and DATA are written as database NULL rather than a default,
                    // and only the date part of DATA is kept.
                    cmdD.Parameters.AddWithValue("@ID_U", d.ID_U is null ? DBNull.Value : d.ID_U.Value);
                    cmdD.Parameters.AddWithValue("@VALIDAT", d.VALIDAT ?? "");
                    cmdD.Parameters.AddWithValue("@DATA", (d.DATA?.Date) is null ? DBNull.Value : d.DATA.Value.Date);

                    cmdD.Parameters.AddWithValue("@GESTIUNE", d.GESTIUNE ?? "");
                    cmdD.Parameters.AddWithValue("@DEN_GEST", d.DEN_GEST ?? "");
                    cmdD.Parameters.AddWithValue("@COD", d.COD ?? "");
                    cmdD.Parameters.AddWithValue("@DENUMIRE", d.DENUMIRE ?? "");
                    cmdD.Parameters.AddWithValue("@UM", d.UM ?? "");
                    cmdD.Parameters.AddWithValue("@DEN_TIP", d.DEN_TIP ?? "");

                    cmdD.Parameters.AddWithValue("@CANTITATE", d.CANTITATE);
                    cmdD.Parameters.AddWithValue("@PRET", d.PRET);
                    cmdD.Parameters.AddWithValue("@VALOARE", d.VALOARE);
                    cmdD.Parameters.AddWithValue("@IS_PROD", d.IS_PROD);

                    cmdD.Parameters.AddWithValue("@COMANDA", d.COMANDA ?? "");
                    cmdD.Parameters.AddWithValue("@PLAN", d.plan ?? "");

                    cmdD.Parameters.AddWithValue("@SECTOR", d.SECTOR ?? "");
                    cmdD.Parameters.AddWithValue("@SURSA", d.SURSA ?? "");
                    cmdD.Parameters.AddWithValue("@CAPITOL", d.CAPITOL ?? "");
                    cmdD.Parameters.AddWithValue("@ARTICOL", d.ARTICOL ?? "");
                    cmdD.Parameters.AddWithValue("@CATEGORIE", d.CATEGORIE ?? "");
                    cmdD.Parameters.AddWithValue("@EXPLICATIE", d.EXPLICATIE ?? "");

                    cmdD.ExecuteNonQuery();
                }

                tx.Commit();
                log("Import PRODUCȚIE OK.");
            }
            catch
            {
                // A failing rollback is swallowed so the original exception reaches the caller.
                // The using declarations then dispose the transaction and connection.
                try { tx.Rollback(); } catch { }
                throw;
            }
        }

        /// <summary>
        /// A missing entry or a literal JSON null raises InvalidDataException. Malformed JSON
        /// surfaces as the serializer's own JsonException. The entry stream is closed on return.
        /// </summary>
        private static T ReadJson<T>(ZipArchive zip, string entryName)
        {
            var entry = zip.GetEntry(entryName)
                        ?? throw new InvalidDataException($"Lipsește {entryName} din ZIP.");

            using var s = entry.Open();
            var obj = JsonSerializer.Deserialize<T>(s, JsonOpts);
            if (obj is null) throw new InvalidDataException($"JSON invalid: {entryName}");
            return obj;
        }

        /// <summary>
        /// Returns one above the current maximum, or 1 for an empty table. Because it runs inside
        /// tx, it counts headers inserted earlier in the same import.
        /// </summary>
        private static long NewId(FbConnection conn, FbTransaction tx)
        {
            using var cmd = new FbCommand("SELECT COALESCE(MAX(ID),0)+1 FROM BONURI", conn, tx);
            return Convert.ToInt64(cmd.ExecuteScalar());
        }

        /// <summary>
        /// Returns the trimmed, 10-character number if no header has it on the same date. Otherwise
        /// it tries up to 99 suffixed candidates of 10 characters from a 7-character base. As a
        /// last resort it takes the first 10 hex digits of a new GUID, which is not checked against
        /// the table.
        /// </summary>
        private static string MakeUniqueNr(FbConnection conn, FbTransaction tx, string nrOrig, DateTime data)
        {
            nrOrig ??= "";
            string nr = Trunc10(nrOrig);

            if (!NrExists(conn, tx, nr, data))
                return nr;

            // The base is exactly 7 characters, so the base, a hyphen and two digits fit in 10:
            // longer numbers are cut and shorter ones padded with underscores, so "1234" becomes
            // "1234___" and "ABCDEFGHIJ" becomes "ABCDEFG".
            string baseNr = nr.Length > 7 ? nr.Substring(0, 7) : nr.PadRight(7, '_');

            for (int i = 1; i <= 99; i++)
            {
                string candidate = $"{baseNr}-{i:00}";
                candidate = Trunc10(candidate);
                if (!NrExists(conn, tx, candidate, data))
                    return candidate;
            }

            return Trunc10(Guid.NewGuid().ToString("N"));
        }

        /// <summary>
        /// Uniqueness is per pair of number and calendar day, so the same number on another date is
        /// not a clash.
        /// </summary>
        private static bool NrExists(FbConnection conn, FbTransaction tx, string nr, DateTime data)
        {
            using var cmd = new FbCommand(@"
SELECT COUNT(*) 
FROM BONURI 
WHERE NR = @NR AND ""DATA"" = @DATA
", conn, tx);
            cmd.Parameters.AddWithValue("@NR", nr);
            cmd.Parameters.AddWithValue("@DATA", data.Date);
            return Convert.ToInt32(cmd.ExecuteScalar()) > 0;
        }

        /// <summary>
        /// A header counts as present when a row shares its date, GESTIUNE and exact VALOARE, and
        /// either its number as stored (trimmed, cut to 10) or, for a header that was renumbered,
        /// the EXPLICATIE that kept its source number, with NULL columns compared as empty string
        /// or zero. ROWS 1 stops at the first hit, and an empty result gives null, which is
        /// reported as false.
        /// </summary>
        private static bool HeaderExists(FbConnection conn, FbTransaction tx, ProductieBonHeader header, DateTime data)
        {
            using var cmd = new FbCommand(@"
SELECT 1
FROM BONURI
WHERE ""DATA"" = @DATA
  AND (COALESCE(NR, '') = @NR OR COALESCE(EXPLICATIE, '') = @EXPLICATIE)
  AND COALESCE(GESTIUNE, '') = @GESTIUNE
  AND COALESCE(VALOARE, 0) = @VALOARE
ROWS 1
", conn, tx);

            cmd.Parameters.AddWithValue("@DATA", data);
            cmd.Parameters.AddWithValue("@NR", Trunc10(header.NR ?? ""));
            cmd.Parameters.AddWithValue("@EXPLICATIE", Trunc48((header.EXPLICATIE ?? "") + SourceNrMarker + header.NR));
            cmd.Parameters.AddWithValue("@GESTIUNE", header.GESTIUNE ?? "");
            cmd.Parameters.AddWithValue("@VALOARE", header.VALOARE);

            object? v = cmd.ExecuteScalar();
            return v is not null && v != DBNull.Value;
        }

        /// <summary>
        /// Trims before cutting, so leading spaces never use up the 10-character limit.
        /// </summary>
        private static string Trunc10(string s)
        {
            s ??= "";
            s = s.Trim();
            return s.Length > 10 ? s.Substring(0, 10) : s;
        }

        /// <summary>
        /// Unlike Trunc10 this does not trim, so the end of the text is what gets cut past 48
        /// characters.
        /// </summary>
        private static string Trunc48(string s)
        {
            s ??= "";
            return s.Length > 48 ? s.Substring(0, 48) : s;
        }
    }
}
