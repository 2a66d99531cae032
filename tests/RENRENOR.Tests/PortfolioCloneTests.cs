/*
 * Tests CloneService, which compares nomenclature tables of a source company with target
 * companies. Preview lists the per-code differences and changes nothing; Run writes them and
 * returns the written rows, after which Preview is empty. It also tests PortfolioService, which
 * builds alerts from BackupService.ScanStatus rows and per-CUI fiscal states and filters them.
 * NewDb creates a company over a fresh database, and Read returns the first column of each row as
 * text.
 */
using FirebirdSql.Data.FirebirdClient;
using RENRENOR.Core;
using RENRENOR.Infrastructure.Backup;
using RENRENOR.Infrastructure.Clone;
using RENRENOR.Infrastructure.Portfolio;
using Xunit;

namespace RENRENOR.Tests;

/// <summary>Clone of nomenclatures between company databases (Firebird server of .ci/run) and the portfolio alerts.</summary>
public class PortfolioCloneTests
{
    private static SagaCompany NewDb(string name, params string[] sql)
    {
        var db = TestEnvironment.NewDatabase(Path.Combine(TestEnvironment.NewFolder("clone-"), "BAZA.FDB"), sql);
        return new SagaCompany { Code = name, Name = name, DatabasePath = db };
    }

    private static List<string> Read(SagaCompany c, string sql)
    {
        using var con = FirebirdHelper.OpenEmbedded(c.DatabasePath);
        using var cmd = new FbCommand(sql, con);
        using var r = cmd.ExecuteReader();
        var rows = new List<string>();
        while (r.Read()) rows.Add(r.GetString(0));
        return rows;
    }

    /// <summary>
    /// ARTICOLE carries a computed column, so the clone has to work on a table that has one.
    /// </summary>
    private const string Articole = "CREATE TABLE ARTICOLE (COD CHAR(10), DENUMIRE VARCHAR(40), STOC NUMERIC(12,2), VALOARE COMPUTED BY (STOC * 2))";

    [Fact]
    public void ClonePreview_ListsTheDifferences_RunCopiesThem_ThenPreviewIsEmpty()
    {
        // The source has three articles, clients with an extra COD_FISCAL column and a CONTURI
        // table. The target lacks CONTURI, and its CLIENTI lacks COD_FISCAL.
        var source = NewDb("Sursa", Articole,
            "CREATE TABLE CLIENTI (COD VARCHAR(10), DENUMIRE VARCHAR(40), COD_FISCAL VARCHAR(15))",
            "CREATE TABLE CONTURI (CONT VARCHAR(20), DENUMIRE VARCHAR(60), TIP VARCHAR(1))",
            "INSERT INTO ARTICOLE (COD, DENUMIRE, STOC) VALUES ('A1', 'Șurub', 5)",
            "INSERT INTO ARTICOLE (COD, DENUMIRE, STOC) VALUES ('A2', 'Piuliță M8', 7)",
            "INSERT INTO ARTICOLE (COD, DENUMIRE, STOC) VALUES ('A3', 'Șaibă', 9)",
            "INSERT INTO CLIENTI VALUES ('C1', 'Alfa SRL', 'RO123')",
            "INSERT INTO CONTURI VALUES ('5121.01', 'Banca', 'A')");
        var target = NewDb("Tinta", Articole,
            "CREATE TABLE CLIENTI (COD VARCHAR(10), DENUMIRE VARCHAR(40))",
            "INSERT INTO ARTICOLE (COD, DENUMIRE, STOC) VALUES ('A1', 'Șurub', 1)",
            "INSERT INTO ARTICOLE (COD, DENUMIRE, STOC) VALUES ('A2', 'Piuliță', 2)",
            "INSERT INTO ARTICOLE (COD, DENUMIRE, STOC) VALUES ('A9', 'Doar în țintă', 3)");
        var options = new CloneOptions(Articole: true, Clienti: true, Furnizori: false, Conturi: true, PreserveArticolStock: true);
        var log = new List<string>();

        // The source is also passed as a target. No rows result from comparing it with itself.
        var preview = CloneService.Preview(source, [target, source], options, log.Add);

        // A1 differs only in STOC, which is preserved; CONTURI is missing in the target and is reported.
        Assert.Equal(new[] { ("Articole", "A2", "Actualizare", "Diferă: DENUMIRE"), ("Articole", "A3", "Adăugare", ""), ("Clienți", "C1", "Adăugare", "") },
            preview.Select(r => (r.Nomenclator, r.Cod, r.Action, r.Details)));
        Assert.Contains(log, l => l.Contains("CONTURI"));
        // Preview wrote nothing: the target rows are unchanged.
        Assert.Equal(new[] { "A1|Șurub|1.00", "A2|Piuliță|2.00", "A9|Doar în țintă|3.00" },
            Read(target, "SELECT TRIM(COD) || '|' || DENUMIRE || '|' || STOC FROM ARTICOLE ORDER BY COD"));

        // The three written rows match the three preview rows.
        var written = CloneService.Run(source, [target], options);

        Assert.Equal(3, written.Count);
        // A2 takes the new name but keeps stock 2, and A3 is added with a null STOC because stock
        // is preserved. A9, which exists only in the target, stays.
        Assert.Equal(new[] { "A1|Șurub|1.00", "A2|Piuliță M8|2.00", "A3|Șaibă|", "A9|Doar în țintă|3.00" },
            Read(target, "SELECT TRIM(COD) || '|' || DENUMIRE || '|' || COALESCE(CAST(STOC AS VARCHAR(20)), '') FROM ARTICOLE ORDER BY COD"));
        // Clients are copied over the columns both tables share, so COD_FISCAL is not needed in
        // the target.
        Assert.Equal(new[] { "C1|Alfa SRL" }, Read(target, "SELECT COD || '|' || DENUMIRE FROM CLIENTI"));
        Assert.Empty(CloneService.Preview(source, [target], options));
        // Without preserving the stock, the stock differences show up.
        Assert.Equal(new[] { "A1", "A2", "A3" }, CloneService.Preview(source, [target], options with { PreserveArticolStock = false }).Select(r => r.Cod));
    }

    [Fact]
    public void PortfolioAlerts_ForStaleOrMissingBackups_AndAnafStates()
    {
        // Veche has a 20-day-old backup, Recenta has a 20-day-old and a 2-day-old one, and Fara
        // has none.
        var root = Directory.CreateTempSubdirectory("portfolio-").FullName;
        var companies = new[] { "Veche", "Recenta", "Fara" }.Select(n =>
        {
            Directory.CreateDirectory(Path.Combine(root, n));
            return new SagaCompany { Code = n, Name = "Firma " + n, DatabasePath = Path.Combine(root, n, "BAZA.FDB") };
        }).ToList();
        var archives = Directory.CreateDirectory(Path.Combine(root, "Backup_Arhive")).FullName;
        var now = new DateTime(2026, 12, 25, 12, 0, 0);
        // Archives are named "Code__yyyyMMdd_HHmmss.zip" in Backup_Arhive under the root.
        File.WriteAllText(Path.Combine(archives, $"Veche__{now.AddDays(-20):yyyyMMdd_HHmmss}.zip"), "x");
        File.WriteAllText(Path.Combine(archives, $"Recenta__{now.AddDays(-20):yyyyMMdd_HHmmss}.zip"), "x");
        File.WriteAllText(Path.Combine(archives, $"Recenta__{now.AddDays(-2):yyyyMMdd_HHmmss}.zip"), "x");
        var rows = BackupService.ScanStatus(root, companies);
        // The CUI is set with "RO" and a space, but the fiscal state is keyed by digits only. The
        // lookup must strip both.
        rows[1].CodFiscal = "RO 14399840";
        var fiscal = new Dictionary<string, PortfolioFiscalState> { ["14399840"] = new(Inactive: true, EFactura: false) };

        // With a 15-day threshold, Veche (20 days) is stale and Fara has nothing. Recenta's newest
        // backup is 2 days old, so it gets only the inactive and e-Factura alerts.
        var alerts = PortfolioService.BuildAlerts(rows, fiscal, staleDays: 15, now);

        Assert.Equal(new[] { ("Firma Veche", PortfolioAlertKind.Backup), ("Firma Recenta", PortfolioAlertKind.Anaf),
                ("Firma Recenta", PortfolioAlertKind.EFactura), ("Firma Fara", PortfolioAlertKind.Backup) },
            alerts.Select(a => (a.CompanyName, a.Kind)));
        Assert.Contains("20 zile", alerts[0].Message);
        // Filtering with 3 keeps only the two backup alerts, for Veche and Fara.
        Assert.Equal(new[] { "Firma Veche", "Firma Fara" }, PortfolioService.Filter(alerts, 3).Select(a => a.CompanyName));
        // With a 30-day threshold the 20-day-old backup is no longer stale.
        Assert.DoesNotContain(PortfolioService.BuildAlerts(rows, fiscal, 30, now), a => a.CompanyName == "Firma Veche");
    }
}
