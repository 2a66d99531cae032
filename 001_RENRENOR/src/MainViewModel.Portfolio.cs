/*
 * The Portfolio page and the transfer-card module map. RefreshPortfolioNow rescans the backup list
 * (which rebuilds the alerts, as every refresh of that list does), then asks ANAF (off the UI
 * thread, once at a time) about the companies' CUIs and rebuilds the alerts with the answers,
 * which are kept for the session. RefreshPortfolioAlerts
 * computes the alerts through PortfolioService from the backup rows, those answers and the
 * staleness threshold in Settings; ApplyPortfolioFilter shows the kind picked in the filter.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using RENRENOR.Infrastructure.Notifications;
using RENRENOR.Infrastructure.Portfolio;

namespace RENRENOR;

public sealed partial class MainViewModel
{
    /// <summary>
    /// Server module that each transfer card follows (ApplyTransferCardVisibility), by card key; a
    /// module the server turns off hides its cards on both the export and the import list.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, string> TransferCardModuleIds = new Dictionary<string, string>
    {
        ["Intrari"] = "intrari",
        ["Iesiri"] = "iesiri",
        ["JurnalBanca"] = "banca",
        ["RegistruCasa"] = "casa",
        ["IntrariValuta"] = "valuta",
        ["IesiriValuta"] = "valuta",
        ["ProductieBonuri"] = "productie",
        ["ProductiePredari"] = "productie",
        ["Furnizori"] = "nomenclatoare",
        ["Clienti"] = "nomenclatoare",
        ["Articole"] = "nomenclatoare",
    };

    /// <summary>ANAF answers of this session, by CUI digits.</summary>
    private readonly Dictionary<string, PortfolioFiscalState> _portfolioFiscal = new();

    private async void RefreshPortfolioNow()
    {
        // The backup list refresh also rebuilds the alerts from the new rows.
        RefreshBackupStatusList();
        var cuis = BackupCompanies.Select(r => r.CodFiscal).Where(c => !string.IsNullOrWhiteSpace(c)).ToList();
        if (_portfolioAnafScanRunning || cuis.Count == 0) return;
        _portfolioAnafScanRunning = true;
        PortfolioSummaryText = $"Se verifică la ANAF {cuis.Count} coduri fiscale…";
        try
        {
            var states = await Task.Run(() => PortfolioService.CheckFiscalAsync(cuis, Log)).ConfigureAwait(true);
            foreach (var (cui, state) in states) _portfolioFiscal[cui] = state;
        }
        catch (Exception ex)
        {
            Log("Verificarea ANAF a portofoliului a eșuat: " + ex.Message);
        }
        finally
        {
            _portfolioAnafScanRunning = false;
        }
        RefreshPortfolioAlerts();
        // One toast a session for the fiscal alerts; the page and its badge show the rest.
        if (!_portfolioFiscalToastShown && PortfolioAlerts.Any(a => a.Kind != PortfolioAlertKind.Backup))
        {
            _portfolioFiscalToastShown = true;
            AppToastService.ShowWarning("Portofoliu: există firme inactive la ANAF sau neînscrise în e-Factura.");
        }
    }

    private void RefreshPortfolioAlerts()
    {
        if (!_settingsModulePortfolioEnabled)
        {
            ClearPortfolioUi();
            return;
        }
        var alerts = PortfolioService.BuildAlerts(BackupCompanies, _portfolioFiscal, BackupStaleDaysValue, DateTime.Now);
        PortfolioAlerts.Clear();
        foreach (var a in alerts) PortfolioAlerts.Add(a);
        string Count(PortfolioAlertKind kind) => alerts.Count(a => a.Kind == kind).ToString(CultureInfo.InvariantCulture);
        PortfolioTotalCountText = alerts.Count.ToString(CultureInfo.InvariantCulture);
        PortfolioAnafCountText = Count(PortfolioAlertKind.Anaf);
        PortfolioEFacturaCountText = Count(PortfolioAlertKind.EFactura);
        PortfolioBackupCountText = Count(PortfolioAlertKind.Backup);
        var companiesWithAlerts = alerts.Select(a => a.CompanyName).Distinct().Count();
        PortfolioSummaryText = BackupCompanies.Count == 0 ? "—"
            : alerts.Count == 0 ? $"{BackupCompanies.Count} firme fără alerte (prag backup: {BackupStaleDaysValue} zile)."
            : $"{companiesWithAlerts} din {BackupCompanies.Count} firme cu alerte (prag backup: {BackupStaleDaysValue} zile).";
        PortfolioHasAlerts = alerts.Count > 0;
        PortfolioAlertsEmpty = alerts.Count == 0;
        OnPropertyChanged(nameof(PortfolioAlertCount));
        ApplyPortfolioFilter();
    }

    private void ClearPortfolioUi()
    {
        PortfolioAlerts.Clear();
        FilteredPortfolioAlerts.Clear();
        PortfolioTotalCountText = PortfolioAnafCountText = PortfolioEFacturaCountText = PortfolioBackupCountText = "0";
        PortfolioSummaryText = "—";
        PortfolioHasAlerts = false;
        PortfolioAlertsEmpty = true;
        OnPropertyChanged(nameof(PortfolioAlertCount));
        PortfolioAlertsChanged?.Invoke(this, EventArgs.Empty);
    }

    private void ApplyPortfolioFilter()
    {
        FilteredPortfolioAlerts.Clear();
        foreach (var a in PortfolioService.Filter(PortfolioAlerts, PortfolioFilterIndex)) FilteredPortfolioAlerts.Add(a);
        PortfolioAlertsChanged?.Invoke(this, EventArgs.Empty);
    }
}
