/*
 * Runs every export/import pair of the SAGA transfer services through a zip. A seeded source
 * database is exported for the fixed period and the zip is imported into an empty database. Both
 * databases are then read back with the same queries and compared. Cases maps each entity name to
 * its export delegate, its import delegate and the SELECTs whose sorted dumps must match, and the
 * theory runs once per key. Separate facts cover the bank journal's period and account filter, a
 * clashing production voucher, and refusing a zip made for another table.
 */
using System.Globalization;
using DORVORO.SAGA.Wpf.Models.IesiriValuta;
using FirebirdSql.Data.FirebirdClient;
using RENRENOR.Legacy.Wpf.Models;
using RENRENOR.Legacy.Wpf.Models.IntrariValuta;
using RENRENOR.Services;
using Xunit;
using Export = System.Action<string, System.DateTime, System.DateTime, string, System.Action<string>>;
using Import = System.Action<string, string, System.Action<string>>;

namespace RENRENOR.Tests;

/// <summary>
/// Each export/import pair on real Firebird databases made from Data/io-schema.sql and filled from
/// the matching section of Data/io-seed.sql (documents of March 2024).
/// </summary>
public class ImportExportTests
{
    private static readonly DateTime From = new(2024, 3, 1), To = new(2024, 3, 31);

    /// <summary>
    /// The header query selects the columns SagaTransfer lists for T, minus the skipped ones, which
    /// here are ID columns. Values that are assigned anew on import are therefore not compared.
    /// </summary>
    private static string H<T>(string table, params string[] skip) => $"SELECT {SagaTransfer.Columns<T>("", skip)} FROM {table}";

    /// <summary>Lines with the number of their header, so a line tied to the wrong document shows.</summary>
    private static string L<T>(string table, string header, string id, string nr, params string[] skip)
        => $"SELECT h.{nr}, {SagaTransfer.Columns<T>("d.", [id, .. skip])} FROM {table} d JOIN {header} h ON h.{id} = d.{id}";

    /// <summary>
    /// Adapts the generic nomenclator export to the Export shape. Both dates are dropped, so a
    /// nomenclator is exported whole.
    /// </summary>
    private static Export Nomenclator<T>(string table) where T : new() => (db, _, _, zip, log) => NomenclatorTransferService.ExportToZip<T>(db, table, zip, log);

    private static Import NomenclatorImport<T>(string table) => (db, zip, log) => NomenclatorTransferService.ImportFromZip<T>(db, table, zip, log);

    /// <summary>
    /// Line queries skip the shared id column and show the header's number instead. PRODUCTIE_PF
    /// also counts distinct PRED_DET ids, so the grouping of rows into documents is compared even
    /// though the ids themselves are not.
    /// </summary>
    private static readonly Dictionary<string, (Export Export, Import Import, string[] Dumps)> Cases = new()
    {
        ["IESIRI"] = (DORVORO.SAGA.Wpf.Services.ExportIesiriService.ExportToZip, ImportIesiriService.ImportFromZip,
            [H<IesireHeader>("IESIRI", "ID_IESIRE"), L<IesireDet>("IES_DET", "IESIRI", "ID_IESIRE", "NR_IESIRE")]),
        ["INTRARI"] = (RENRENOR.Legacy.Wpf.Services.ExportIntrariService.ExportToZip, ImportIntrariService.ImportFromZip,
            [H<IntrareHeader>("INTRARI", "ID_INTRARE"), L<IntrareDet>("INTR_DET", "INTRARI", "ID_INTRARE", "NR_INTRARE")]),
        ["INTRARI_VALUTA"] = (ExportIntrariValutaService.ExportToZip, ImportIntrariValutaService.ImportFromZip,
            [H<IntrariValutaHeaderModel>("INTRARI", "ID_INTRARE"), L<IntrariValutaDetModel>("INTR_DET", "INTRARI", "ID_INTRARE", "NR_INTRARE", "PK")]),
        ["IESIRI_VALUTA"] = (ExportIesiriValutaService.ExportToZip, ImportIesiriValutaService.ImportFromZip,
            [H<ExportValutaHeaderModel>("IESIRI", "ID_IESIRE"), L<ExportValutaDetModel>("IES_DET", "IESIRI", "ID_IESIRE", "NR_IESIRE")]),
        ["PRODUCTIE"] = (DORVORO.SAGA.Wpf.Services.ExportProductieService.ExportToZip, RENRENOR.Legacy.Wpf.Services.ImportProductieService.ImportFromZip,
            [H<ProductieBonHeader>("BONURI", "ID"), L<ProductieBonDet>("BON_DET", "BONURI", "ID", "NR")]),
        ["PRODUCTIE_PF"] = (ExportProductieProduseFiniteService.ExportToZip, ImportProductieProduseFiniteService.ImportFromZip,
            [H<ProductieFinitePredDetRow>("PRED_DET", "ID", "ID_UNIC", "PK"), "SELECT COUNT(DISTINCT ID) FROM PRED_DET",
             H<ProductieRetetarArtAnteRow>("ART_ANTE"), H<ProductieRetetarArtADetRow>("ART_A_DET")]),
        ["JURNAL_BANCA"] = (ExportJurnalBancaService.ExportToZip, ImportJurnalBancaService.ImportFromZip,
            [H<RegistruCasaModel>("REGISTRU", "ID_NOTA"), "SELECT CONT, DENUMIRE FROM CONTURI"]),
        ["REGISTRU_CASA"] = (ExportRegistruCasaService.ExportToZip, ImportRegistruCasaService.ImportFromZip,
            [H<RegistruCasaModel>("REGISTRU", "ID_NOTA")]),
        ["FURNIZORI"] = (Nomenclator<FurnizorRow>("FURNIZORI"), NomenclatorImport<FurnizorRow>("FURNIZORI"), [H<FurnizorRow>("FURNIZORI")]),
        ["CLIENTI"] = (Nomenclator<FurnizorRow>("CLIENTI"), NomenclatorImport<FurnizorRow>("CLIENTI"), [H<FurnizorRow>("CLIENTI")]),
        ["ARTICOLE"] = (Nomenclator<ArticolRow>("ARTICOLE"), NomenclatorImport<ArticolRow>("ARTICOLE"), [H<ArticolRow>("ARTICOLE")]),
    };

    /// <summary>
    /// Building the theory data from the keys gives one theory case per entity.
    /// </summary>
    public static TheoryData<string> CaseNames => new(Cases.Keys);

    [Theory]
    [MemberData(nameof(CaseNames))]
    public void RoundTrip_ReadsBackEqual_AndASecondImportAddsNothing(string name)
    {
        var (export, import, dumps) = Cases[name];
        var source = NewDb(name);
        var target = NewDb();
        var zip = Path.Combine(Path.GetDirectoryName(source)!, name + ".zip");

        export(source, From, To, zip, _ => { });
        import(target, zip, _ => { });
        // Every expected dump must be non-empty, so a case cannot pass by comparing two empty
        // tables.
        var expected = dumps.Select(sql => Dump(source, sql)).ToList();
        Assert.All(expected, rows => Assert.NotEmpty(rows));
        Assert.Equal(expected, dumps.Select(sql => Dump(target, sql)));

        // The target now holds the documents: the existing imports skip what is already there.
        import(target, zip, _ => { });
        // Equal dumps after the second import show that the import recognised every document and
        // added no duplicates.
        Assert.Equal(expected, dumps.Select(sql => Dump(target, sql)));
    }

    [Fact]
    public void Export_LeavesOutRowsOutsideThePeriodAndOtherAccounts()
    {
        // The OUTSIDE seed section adds rows that the export must filter out. Only the two rows
        // whose EXPLICATIE is asserted below may arrive in the target.
        var source = NewDb("JURNAL_BANCA", "OUTSIDE");
        var target = NewDb();
        var zip = Path.Combine(Path.GetDirectoryName(source)!, "banca.zip");

        ExportJurnalBancaService.ExportToZip(source, From, To, zip, _ => { });
        ImportJurnalBancaService.ImportFromZip(target, zip, _ => { });

        Assert.Equal(["Plată FF7", "Retur"], Dump(target, "SELECT EXPLICATIE FROM REGISTRU"));
    }

    [Fact]
    public void Import_SkipsAProductionVoucherThatWasRenumberedTheFirstTime()
    {
        var source = NewDb("PRODUCTIE");
        var target = NewDb();
        var zip = Path.Combine(Path.GetDirectoryName(source)!, "productie.zip");
        // Pre-inserting voucher B1 in the target makes the first import clash and store the
        // incoming voucher under a new number. The second import must recognise that renumbered
        // voucher rather than add a third, leaving a single detail line.
        using (var conn = Saga.Manager.Data.FirebirdHelper.OpenEmbedded(target))
        using (var cmd = new FbCommand("INSERT INTO BONURI (ID, NR, DATA, GESTIUNE, VALOARE) VALUES (1, 'B1', '2024-03-15', '02', 10)", conn))
            cmd.ExecuteNonQuery();

        DORVORO.SAGA.Wpf.Services.ExportProductieService.ExportToZip(source, From, To, zip, _ => { });
        RENRENOR.Legacy.Wpf.Services.ImportProductieService.ImportFromZip(target, zip, _ => { });
        RENRENOR.Legacy.Wpf.Services.ImportProductieService.ImportFromZip(target, zip, _ => { });

        Assert.Equal(["B1", "B1_____-01"], Dump(target, "SELECT NR FROM BONURI"));
        Assert.Single(Dump(target, "SELECT ID FROM BON_DET"));
    }

    [Fact]
    public void Import_RefusesAZipOfAnotherEntity()
    {
        var source = NewDb("FURNIZORI");
        var target = NewDb();
        var zip = Path.Combine(Path.GetDirectoryName(source)!, "furnizori.zip");
        NomenclatorTransferService.ExportToZip<FurnizorRow>(source, "FURNIZORI", zip, _ => { });

        // The zip was exported for FURNIZORI, so importing it as CLIENTI must throw and leave both
        // target tables empty.
        var ex = Assert.Throws<InvalidDataException>(() =>
            NomenclatorTransferService.ImportFromZip<FurnizorRow>(target, "CLIENTI", zip, _ => { }));
        Assert.Contains("FURNIZORI", ex.Message);
        Assert.Empty(Dump(target, "SELECT COD FROM CLIENTI"));
        Assert.Empty(Dump(target, "SELECT COD FROM FURNIZORI"));
    }

    /// <summary>A fresh database with the schema, filled from the named seed sections.</summary>
    private static string NewDb(params string[] sections)
    {
        // Seed sections start with "-- @" and the section name on its own line. Splitting on "--
        // @" and matching the name followed by a newline picks the requested sections. The "--"
        // put back in front turns each name line into a comment, which is dropped later.
        var seed = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", "io-seed.sql")).Split("-- @");
        var sql = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", "io-schema.sql"))
                  + string.Concat(seed.Where(s => sections.Any(n => s.StartsWith(n + "\n"))).Select(s => "--" + s));
        // Statements are split on a semicolon at the end of a line, comment lines are removed, and
        // blank statements are dropped before NewDatabase runs them.
        return TestEnvironment.NewDatabase(Path.Combine(TestEnvironment.NewFolder("io-"), "BAZA.FDB"),
            sql.Split(";\n").Select(s => string.Join("\n", s.Split('\n').Where(l => !l.StartsWith("--"))))
                .Where(s => !string.IsNullOrWhiteSpace(s)).ToArray());
    }

    /// <summary>
    /// The rows as sorted text; NULL, "" and 0 read alike (the exports write a NULL text as "" and a
    /// NULL amount of a non-nullable DTO field as 0), amounts without trailing zeros.
    /// </summary>
    private static List<string> Dump(string db, string sql)
    {
        using var conn = Saga.Manager.Data.FirebirdHelper.OpenEmbedded(db);
        using var cmd = new FbCommand(sql, conn);
        using var r = cmd.ExecuteReader();
        var rows = new List<string>();
        while (r.Read())
        {
            // Each row becomes one pipe-joined string, and dates keep only the day. Numbers use
            // G29 in the invariant culture, so 10.50 and 10.5 both give 10.5, while zero reads as
            // empty.
            rows.Add(string.Join("|", Enumerable.Range(0, r.FieldCount).Select(i => r.GetValue(i) switch
            {
                DateTime d => d.ToString("yyyy-MM-dd"),
                string s => s,
                DBNull => "",
                var n => Convert.ToDecimal(n) is var m && m == 0 ? "" : m.ToString("G29", CultureInfo.InvariantCulture),
            })));
        }
        // Ordinal sorting makes the comparison independent of row order and culture.
        rows.Sort(StringComparer.Ordinal);
        return rows;
    }
}
