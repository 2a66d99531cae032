/*
 * Home page, transfer-card counts and the activity report. RefreshHomeDashboard fills the home
 * figures and ranked lists from the operation history and the backup list; RefreshModuleCountsAsync
 * counts, off the UI thread, what each transfer module holds in the selected company's database for
 * the chosen interval (a newer refresh wins over one still running); GenerateReport sums up the
 * report period into the report page and writes the selected company's report file.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using RENRENOR.Infrastructure.Reporting;

namespace RENRENOR;

public partial class MainViewModel
{
    /// <summary>
    /// Keeps the home page, the transfer-card counts and the report page in sync with services; the
    /// work done off the UI thread (counting, report generation) resumes with ConfigureAwait(true),
    /// so results are assigned on the captured context. FillHomeList replaces a bound collection's
    /// contents, while FormatHomeRate and DescribeHomeOperation format rates and operations the
    /// same way for home and report. This counter is bumped by each RefreshModuleCountsAsync call;
    /// a call whose captured value no longer matches when its count finishes drops its results.
    /// </summary>
    private int _moduleCountsVersion;

    private async Task RefreshModuleCountsAsync()
    {
        // Version, company and dates are captured before the await, so later selection changes
        // cannot mix into this run.
        var version = ++_moduleCountsVersion;
        var company = SelectedCompany;
        var from = DateFrom;
        var to = DateTo;
        // The version is already bumped here, so an older count still running cannot overwrite
        // this message.
        if (company is null || string.IsNullOrWhiteSpace(company.DatabasePath))
        {
            foreach (var key in ModuleCountService.Keys) SetModuleCountText(key, "Alege o firmă validă.");
            return;
        }

        foreach (var key in ModuleCountService.Keys) SetModuleCountText(key, "Se numără…");
        Dictionary<string, int?> counts;
        try
        {
            counts = await Task.Run(() => ModuleCountService.Count(company.DatabasePath, from, to)).ConfigureAwait(true);
        }
        catch (Exception ex)
        {
            // A failure from a superseded run is neither shown nor logged.
            if (version != _moduleCountsVersion) return;
            foreach (var key in ModuleCountService.Keys) SetModuleCountText(key, "Baza de date nu poate fi citită.");
            Log("Numărare documente eșuată: " + ex.Message);
            return;
        }

        if (version != _moduleCountsVersion) return;
        // For a dated key, 3 gives "3 documente în interval"; for an undated key, 1 gives "1
        // înregistrare"; null means the module cannot be counted in this database.
        foreach (var (key, count) in counts)
        {
            SetModuleCountText(key, count is not { } n
                ? "Indisponibil în această bază."
                : ModuleCountService.IsDated(key)
                    ? (n == 1 ? "1 document în interval" : n + " documente în interval")
                    : (n == 1 ? "1 înregistrare" : n + " înregistrări"));
        }
    }

    private void SetModuleCountText(string key, string text)
    {
        // Keys without a case are ignored, so a new module key needs a case and a property here.
        switch (key)
        {
            case "Intrari": IntrariCountText = text; break;
            case "Iesiri": IesiriCountText = text; break;
            case "JurnalBanca": JurnalBancaCountText = text; break;
            case "RegistruCasa": RegistruCasaCountText = text; break;
            case "IntrariValuta": IntrariValutaCountText = text; break;
            case "IesiriValuta": IesiriValutaCountText = text; break;
            case "ProductieBonuri": ProductieCountText = text; break;
            case "ProductiePredari": ProductiePfCountText = text; break;
            case "Furnizori": FurnizoriCountText = text; break;
            case "Clienti": ClientiCountText = text; break;
            case "Articole": ArticoleCountText = text; break;
        }
    }

    private void RefreshHomeDashboard()
    {
        // The history is loaded from the service and summarized again on every refresh.
        var s = OperationHistoryService.Summarize(OperationHistoryService.Load());
        HomeConnectedCompaniesText = Companies.Count.ToString(CultureInfo.InvariantCulture);
        HomeExportCountText = s.Exports.ToString(CultureInfo.InvariantCulture);
        HomeImportCountText = s.Imports.ToString(CultureInfo.InvariantCulture);
        HomeSuccessRateText = FormatHomeRate(s.SuccessRate);
        HomeFailedOpsText = s.Total == 0 ? "—" : s.Failed + " eșuate";
        HomeCuiLookupCountText = s.CuiLookups.ToString(CultureInfo.InvariantCulture);
        HomeLastActivityText = DescribeHomeOperation(s.Last);
        // 1048576 is 2^20 bytes per MB; for example, 1572864 bytes shows as "1.5 MB" with the
        // current culture's separator. The part is omitted at zero bytes.
        HomeTransferSummaryText = s.Exports + " exporturi · " + s.Imports + " importuri"
            + (s.ProcessedBytes > 0 ? " · " + (s.ProcessedBytes / 1048576.0).ToString("0.##", CultureInfo.CurrentCulture) + " MB" : "");
        HomeMostActiveModuleText = s.TopModules.FirstOrDefault() is { } m ? m.Name + " (" + m.Detail + ")" : "—";
        FillHomeList(HomeTopCompanies, s.TopCompanies);
        HomeTopCompaniesEmpty = HomeTopCompanies.Count == 0;
        FillHomeList(HomeTopModules, s.TopModules);
        HomeTopModulesEmpty = HomeTopModules.Count == 0;
        FillHomeList(HomeTopCuis, s.TopCuis);
        HomeTopCuisEmpty = HomeTopCuis.Count == 0;

        var rows = BackupCompanies.ToList();
        var with = rows.Count(r => r.HasBackup);
        var without = rows.Count - with;
        HomeBackupWithCountText = with.ToString(CultureInfo.InvariantCulture);
        HomeBackupWithoutCountText = without.ToString(CultureInfo.InvariantCulture);
        // For example, 3 of 4 companies backed up gives "75%"; an empty list shows "—" instead of
        // dividing by zero.
        HomeBackupCoverageText = rows.Count == 0 ? "—" : FormatHomeRate(100.0 * with / rows.Count);
        // A nullable Max skips null dates and returns null for an empty list, which shows as "—".
        var last = rows.Max(r => r.LastBackupAt);
        HomeLastBackupText = last?.ToString("dd.MM.yyyy HH:mm") ?? "—";
        // Rank is incremented inside the deferred Select, so FillHomeList's single enumeration
        // numbers the items 1, 2, 3 and so on. The counter is reset before it is reused below.
        var rank = 0;
        FillHomeList(HomeMissingBackups, rows.Where(r => !r.HasBackup)
            .Select(r => new HomeRankedItem { Rank = ++rank, Name = r.Company.Name, Detail = "Fără backup local" }));
        HomeMissingBackupsEmpty = HomeMissingBackups.Count == 0;
        rank = 0;
        // Lists the five companies with the most recent backups, newest first.
        FillHomeList(HomeRecentBackups, rows.Where(r => r.HasBackup).OrderByDescending(r => r.LastBackupAt).Take(5)
            .Select(r => new HomeRankedItem { Rank = ++rank, Name = r.Company.Name, Detail = r.LastBackupAt?.ToString("dd.MM.yyyy HH:mm") ?? "—" }));
        HomeRecentBackupsEmpty = HomeRecentBackups.Count == 0;
        HomeBackupAlert = without > 0;
        HomeBackupSummaryText = rows.Count == 0 ? "—"
            : without == 0 ? "Toate firmele au backup."
            : without + " din " + rows.Count + " firme fără backup.";
    }

    private async void GenerateReport()
    {
        var company = SelectedCompany;
        var from = ReportFrom;
        var to = ReportTo;
        try
        {
            // Company and period are the values captured before the await; the report is also
            // written under the reports folder.
            var report = await Task.Run(() => ActivityReportService.Generate(company, from, to, ActivityReportService.ReportsFolder)).ConfigureAwait(true);
            var s = report.Summary;
            ReportTotalOpsText = s.Total.ToString(CultureInfo.InvariantCulture);
            ReportFailedOpsText = s.Failed + " eșuate";
            ReportSuccessRateText = FormatHomeRate(s.SuccessRate);
            ReportScannedCountText = s.ScannedCompanies.Count.ToString(CultureInfo.InvariantCulture);
            ReportActiveCompaniesText = s.CompanyActivity.Count.ToString(CultureInfo.InvariantCulture);
            ReportMostActiveCompanyText = s.TopCompanies.FirstOrDefault() is { } c ? c.Name + " (" + c.Detail + ")" : "—";
            ReportMostActiveModuleText = s.TopModules.FirstOrDefault() is { } m ? m.Name + " (" + m.Detail + ")" : "—";
            ReportLastOperationText = DescribeHomeOperation(s.Last);
            ReportScannedCompaniesText = s.ScannedCompanies.Count == 0 ? "—" : string.Join(", ", s.ScannedCompanies);
            FillHomeList(ReportTopOperations, s.TopOperations);
            FillHomeList(ReportCompanyActivity, s.CompanyActivity);
            if (report.FilePath is not null) Log("Raport salvat: " + report.FilePath);
        }
        catch (Exception ex)
        {
            // On failure, only the log shows it, and the report page keeps the previous figures.
            Log("Eroare la generarea raportului: " + ex.Message);
        }
    }

    /// <summary>
    /// A null rate shows "—"; 66.666 shows "66.7%".
    /// </summary>
    private static string FormatHomeRate(double? rate) =>
        rate is { } r ? r.ToString("0.#", CultureInfo.CurrentCulture) + "%" : "—";

    /// <summary>
    /// Trim removes the trailing space when Module is empty; a failed operation ends with "
    /// (eșuată)".
    /// </summary>
    private static string DescribeHomeOperation(OperationRecord? e) => e is null
        ? "—"
        : (e.Kind + " " + e.Module).Trim() + (string.IsNullOrWhiteSpace(e.Company) ? "" : " · " + e.Company)
          + " · " + e.At.ToString("dd.MM.yyyy HH:mm") + (e.Success ? "" : " (eșuată)");

    /// <summary>
    /// Clearing and refilling the same instance keeps the UI bindings attached to this collection.
    /// </summary>
    private static void FillHomeList<T>(ObservableCollection<T> target, IEnumerable<T> items)
    {
        target.Clear();
        foreach (var item in items) target.Add(item);
    }
}
