/*
 * Computes the portfolio alerts from the backup list (the rows of BackupService.ScanStatus) and the
 * ANAF states checked in this session: a company without a local backup or whose newest archive is
 * older than the threshold in days, a company that ANAF lists as inactive, one not enrolled in RO
 * e-Factura. CheckFiscalAsync asks ANAF (AnafService) once per distinct CUI; the filter index of the
 * page picks all alerts (0) or one kind (1 ANAF, 2 e-Factura, 3 backup).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RENRENOR.Infrastructure.Backup;
using RENRENOR.Infrastructure.Fiscal;

namespace RENRENOR.Infrastructure.Portfolio;

/// <summary>What ANAF said about one CUI: inactive, and enrolled in RO e-Factura.</summary>
public sealed record PortfolioFiscalState(bool Inactive, bool EFactura);

public static class PortfolioService
{
    /// <summary>The CUI's digits only, the key of the fiscal states ("RO 123" gives "123").</summary>
    public static string CuiKey(string? cui) => new((cui ?? "").Where(char.IsDigit).ToArray());

    public static List<PortfolioAlert> BuildAlerts(IEnumerable<CompanyBackupInfo> rows,
        IReadOnlyDictionary<string, PortfolioFiscalState> fiscal, int staleDays, DateTime now)
    {
        var alerts = new List<PortfolioAlert>();
        foreach (var row in rows)
        {
            PortfolioAlert Alert(PortfolioAlertKind kind, string message) =>
                new() { Kind = kind, CompanyName = row.Company.Name, CodFiscal = row.CodFiscal, Message = message };

            if (fiscal.TryGetValue(CuiKey(row.CodFiscal), out var state))
            {
                if (state.Inactive)
                    alerts.Add(Alert(PortfolioAlertKind.Anaf, "Firmă declarată inactivă la ANAF."));
                if (!state.EFactura)
                    alerts.Add(Alert(PortfolioAlertKind.EFactura, "Firma nu este înscrisă în Registrul RO e-Factura."));
            }

            if (!row.HasBackup || row.LastBackupAt is not { } last)
                alerts.Add(Alert(PortfolioAlertKind.Backup, "Firma nu are backup în Backup_Arhive."));
            else if (last < now.AddDays(-staleDays))
                alerts.Add(Alert(PortfolioAlertKind.Backup,
                    $"Ultimul backup are {(int)(now - last).TotalDays} zile ({last:dd.MM.yyyy}); pragul este {staleDays} zile."));
        }
        return alerts;
    }

    public static IEnumerable<PortfolioAlert> Filter(IEnumerable<PortfolioAlert> alerts, int filterIndex) => filterIndex switch
    {
        1 => alerts.Where(a => a.Kind == PortfolioAlertKind.Anaf),
        2 => alerts.Where(a => a.Kind == PortfolioAlertKind.EFactura),
        3 => alerts.Where(a => a.Kind == PortfolioAlertKind.Backup),
        _ => alerts,
    };

    /// <summary>
    /// The ANAF state of each valid CUI, keyed by CuiKey; a CUI that is invalid, unknown to ANAF or
    /// whose request fails is logged and left out.
    /// </summary>
    public static async Task<Dictionary<string, PortfolioFiscalState>> CheckFiscalAsync(IEnumerable<string?> cuis, Action<string>? log = null)
    {
        var result = new Dictionary<string, PortfolioFiscalState>();
        foreach (var cui in cuis.Select(CuiKey).Where(c => c.Length > 0).Distinct())
        {
            try
            {
                var entry = await AnafService.LookupAsync(cui).ConfigureAwait(false);
                if (entry?.DateGenerale is { } g)
                    result[cui] = new PortfolioFiscalState(entry.StareInactiv?.StatusInactivi == true, g.StatusEFactura);
                else
                    log?.Invoke($"CUI {cui}: necunoscut la ANAF.");
            }
            catch (AnafException ex)
            {
                log?.Invoke($"CUI {cui}: {ex.Message}");
            }
        }
        return result;
    }
}
