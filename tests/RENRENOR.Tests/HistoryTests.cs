/*
 * Tests the operation history log and its period summary, the activity report built from it, and
 * the licence and update checks against local Python stub servers. OperationHistoryTests gives
 * each test its own history file through the static FilePath and points telemetry at a fixed local
 * URL. LicenceAndUpdateTests start a stub per test and set the URL variables that LicensingService
 * and UpdateChecker read.
 */
using FirebirdSql.Data.FirebirdClient;
using RENRENOR.Core;
using RENRENOR.Infrastructure.Licensing;
using RENRENOR.Infrastructure.Reporting;
using RENRENOR.Infrastructure.Updates;
using Xunit;

namespace RENRENOR.Tests;

/// <summary>Operation history and the activity report; both use the one history file, so they share a class.</summary>
public class OperationHistoryTests
{
    public OperationHistoryTests()
    {
        // xUnit creates a new instance per test, so each test starts with an empty history file in
        // a new temp folder.
        OperationHistoryService.FilePath = Path.Combine(Directory.CreateTempSubdirectory("history-").FullName, "h.jsonl");
        Environment.SetEnvironmentVariable(TelemetryClient.UrlVariable, "http://127.0.0.1:9/api");
    }

    [Fact]
    public void RecordedOperations_AreCountedAndRanked_WithinThePeriod()
    {
        OperationHistoryService.Record("Export", "INTRĂRI", "Beta SRL", success: true);
        OperationHistoryService.Record("Export", "INTRĂRI", "Alfa SRL", success: true);
        OperationHistoryService.Record("Export", "INTRĂRI", "Alfa SRL", success: false, details: "eroare");
        OperationHistoryService.Record("Import", "IEȘIRI", "Alfa SRL", success: true);
        OperationHistoryService.Record("Scanare", "Firme", "Alfa SRL", success: true);
        OperationHistoryService.Record(OperationHistoryService.CuiLookupKind, "ANAF", "RO14399840", success: true);
        // Appends one entry dated outside today's window and one line that is not JSON. Load must
        // skip the bad line. The old entry must be left out of the period summary but still
        // returned by the unbounded Load at the end.
        File.AppendAllText(OperationHistoryService.FilePath,
            "{\"At\":\"2020-01-01T10:00:00\",\"Kind\":\"Export\",\"Module\":\"ARTICOLE\",\"Company\":\"Gama SRL\",\"Success\":true}\nnu este json\n");

        var s = OperationHistoryService.Summarize(OperationHistoryService.Load(DateTime.Today, DateTime.Today));

        // Alfa SRL, with three counted entries, ranks ahead of Beta SRL. The failed export is
        // counted both in Exports and in Failed.
        Assert.Equal((5, 1, 3, 1, 1, 1), (s.Total, s.Failed, s.Exports, s.Imports, s.CuiLookups, s.Scans));
        Assert.Equal(new[] { ("Alfa SRL", 1, 3), ("Beta SRL", 2, 1) }, s.TopCompanies.Select(r => (r.Name, r.Rank, r.Count)));
        Assert.Equal(new[] { "INTRĂRI", "IEȘIRI" }, s.TopModules.Select(r => r.Name));
        Assert.Equal("RO14399840", Assert.Single(s.TopCuis).Name);
        var top = s.TopOperations[0];
        // Operations are grouped by kind and module, so the three INTRĂRI exports form one row
        // with one failure.
        Assert.Equal(("Export INTRĂRI", 3, 1), (top.Operation, top.Count, top.Failed));
        Assert.Equal(new[] { "Alfa SRL" }, s.ScannedCompanies);
        Assert.Contains(OperationHistoryService.Load(), e => e.Company == "Gama SRL");
    }

    [Fact]
    public void GenerateReport_WritesTheCompanyDocumentsAndOperations()
    {
        var dir = TestEnvironment.NewFolder("renrenor-report-");
        // Only INTRARI and FURNIZORI exist in this database. A missing table such as the
        // consumption vouchers must be reported as unavailable instead of failing the report.
        var db = TestEnvironment.NewDatabase(Path.Combine(dir, "BAZA.FDB"),
            "CREATE TABLE INTRARI (ID_INTRARE INTEGER, DATA DATE, COD_VALUTA VARCHAR(3))",
            "CREATE TABLE FURNIZORI (COD VARCHAR(10))",
            "INSERT INTO FURNIZORI VALUES ('F1')");
        using (var conn = Saga.Manager.Data.FirebirdHelper.OpenEmbedded(db))
        {
            // Rows 0 and 30 days back fall inside the 30-day window and the row 31 days back falls
            // outside it, giving two INTRĂRI. Of those two, only the EUR row counts as a
            // foreign-currency entry.
            foreach (var (id, days, currency) in new[] { (1, -30, "RON"), (2, 0, "EUR"), (3, -31, "RON") })
            {
                using var cmd = new FbCommand("INSERT INTO INTRARI VALUES (@ID, @DATA, @VAL)", conn);
                cmd.Parameters.AddWithValue("@ID", id);
                cmd.Parameters.AddWithValue("@DATA", DateTime.Today.AddDays(days));
                cmd.Parameters.AddWithValue("@VAL", currency);
                cmd.ExecuteNonQuery();
            }
        }
        OperationHistoryService.Record("Export", "INTRĂRI", "Delta SRL", success: true);
        OperationHistoryService.Record("Import", "ARTICOLE", "Alta SRL", success: true);
        var company = new SagaCompany { Code = "0007", Name = "Delta SRL", DatabasePath = db };

        var report = ActivityReportService.Generate(company, DateTime.Today.AddDays(-30), DateTime.Today, Path.Combine(dir, "Rapoarte"));

        var text = File.ReadAllText(report.FilePath!);
        Assert.Contains("Firmă: Delta SRL (0007)", text);
        Assert.Contains("INTRĂRI: 2", text);
        Assert.Contains("INTRĂRI VALUTĂ: 1", text);
        Assert.Contains("FURNIZORI: 1 (total)", text);
        Assert.Contains("BONURI DE CONSUM: indisponibil", text);
        Assert.Contains("Export INTRĂRI", text);
        // The import recorded for another company must not appear in this company's report.
        Assert.DoesNotContain("Import ARTICOLE", text);
        Assert.Equal(2, report.Summary.Total);
    }
}

/// <summary>The licence check and the update check against the stand-ins under stubs/.</summary>
public class LicenceAndUpdateTests
{
    [Fact]
    public async Task LicenceServerRefusal_LeavesTheLicenceInactive()
    {
        using var stub = new StubProcess("licence/server.py");
        Environment.SetEnvironmentVariable(LicensingService.LicenseUrlVariable, stub.Url + "/api");
        // The cache file sits in the user's profile, named after the machine id without dashes.
        // Its bytes are saved first and put back in finally, so the test leaves any real licence
        // file as it found it.
        var cache = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".beltarel",
            LicensingService.GetMachineId().Replace("-", "") + ".lic");
        var saved = File.Exists(cache) ? File.ReadAllBytes(cache) : null;
        try
        {
            // A key typed earlier is on file; the server is asked about it and refuses.
            Directory.CreateDirectory(Path.GetDirectoryName(cache)!);
            File.WriteAllText(cache, "{\"license_key\":\"ORICE-CHEIE\",\"install_date\":\"" + DateTime.Now.ToString("O") + "\",\"is_trial\":false}");
            var lic = new LicensingService();

            var state = await lic.EvaluateLicenseAsync();
            // A second key is then tried and must also be refused by the same server.
            var renew = await lic.ActivateLicenseAsync("ALTA-CHEIE");

            Assert.False(state.Active);
            Assert.Equal("server", state.Source);
            Assert.Contains("nu este recunoscută", state.Reason);
            Assert.False(lic.IsActive(out _));
            Assert.False(renew.ok);
            Assert.False(lic.LoadLicense().IsLicensed);
        }
        finally
        {
            if (saved is null) File.Delete(cache); else File.WriteAllBytes(cache, saved);
        }
    }

    [Theory]
    [InlineData("9.1", true)]
    [InlineData("1.8", false)]
    [InlineData("1.7.5", false)]
    public async Task UpdateFeed_OffersOnlyANewerVersion(string published, bool offered)
    {
        var file = Path.Combine(Directory.CreateTempSubdirectory("feed-").FullName, "version.json");
        // Doubled braces emit literal JSON braces. Each case publishes one version, and only the
        // case marked true expects an update to be offered.
        File.WriteAllText(file, $"{{\"version\":\"{published}\",\"downloadUrl\":\"http://127.0.0.1/x.zip\"}}");
        using var stub = new StubProcess("updates/server.py", file);
        Environment.SetEnvironmentVariable(UpdateChecker.UpdateUrlVariable, stub.Url + "/version.json");

        var info = await UpdateChecker.CheckForUpdateAsync();

        Assert.Equal(offered, info is not null);
        if (offered) Assert.Equal("http://127.0.0.1/x.zip", info!.DownloadUrl);
    }
}
