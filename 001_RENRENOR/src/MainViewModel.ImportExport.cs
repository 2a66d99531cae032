/*
 * The 22 transfer commands of the Export / Import pages: each export takes the selected company's
 * database and the period (DateFrom–DateTo), asks where to save the zip and runs its service off
 * the UI thread; each import asks for the zip, confirms, and runs its service into the selected
 * company. SetWorking/SetDone/SetError log the run and record it in the operation history.
 */
using System;
using System.Threading.Tasks;
using DORVORO.SAGA.Wpf.Services;
using RENRENOR.Services;
using ExportIntrariService = RENRENOR.Legacy.Wpf.Services.ExportIntrariService;
using ImportProductieService = RENRENOR.Legacy.Wpf.Services.ImportProductieService;

namespace RENRENOR;

public partial class MainViewModel
{
    private void ExportIesiri() => RunExport("IEȘIRI", "IESIRI", ExportIesiriService.ExportToZip);
    private void ImportIesiri() => RunImport("IEȘIRI", ImportIesiriService.ImportFromZip);
    private void ExportIntrari() => RunExport("INTRĂRI", "INTRARI", ExportIntrariService.ExportToZip);
    private void ImportIntrari() => RunImport("INTRĂRI", ImportIntrariService.ImportFromZip);
    private void ExportJurnalBanca() => RunExport("JURNAL BANCĂ", "JURNAL_BANCA", ExportJurnalBancaService.ExportToZip);
    private void ImportJurnalBanca() => RunImport("JURNAL BANCĂ", ImportJurnalBancaService.ImportFromZip);
    private void ExportRegistruCasa() => RunExport("REGISTRU CASĂ", "REGISTRU_CASA", ExportRegistruCasaService.ExportToZip);
    private void ImportRegistruCasa() => RunImport("REGISTRU CASĂ", ImportRegistruCasaService.ImportFromZip);
    private void ExportIntrariValuta() => RunExport("INTRĂRI VALUTĂ", "INTRARI_VALUTA", ExportIntrariValutaService.ExportToZip);
    private void ImportIntrariValuta() => RunImport("INTRĂRI VALUTĂ", ImportIntrariValutaService.ImportFromZip);
    private void ExportIesiriValuta() => RunExport("IEȘIRI VALUTĂ", "IESIRI_VALUTA", ExportIesiriValutaService.ExportToZip);
    private void ImportIesiriValuta() => RunImport("IEȘIRI VALUTĂ", ImportIesiriValutaService.ImportFromZip);
    // The DORVORO export binds the voucher ids as parameters; the Legacy one stays beside it.
    private void ExportProductie() => RunExport("BONURI DE CONSUM", "PRODUCTIE", ExportProductieService.ExportToZip);
    private void ImportProductie() => RunImport("BONURI DE CONSUM", ImportProductieService.ImportFromZip);
    private void ExportProductieProduseFinite() => RunExport("PRODUCȚIE (PF)", "PRODUCTIE_PF", ExportProductieProduseFiniteService.ExportToZip);
    private void ImportProductieProduseFinite() => RunImport("PRODUCȚIE (PF)", ImportProductieProduseFiniteService.ImportFromZip);
    private void ExportFurnizori() => RunExport("FURNIZORI", "FURNIZORI", (db, _, _, zip, log) => NomenclatorTransferService.ExportToZip<FurnizorRow>(db, "FURNIZORI", zip, log));
    private void ImportFurnizori() => RunImport("FURNIZORI", (db, zip, log) => NomenclatorTransferService.ImportFromZip<FurnizorRow>(db, "FURNIZORI", zip, log));
    private void ExportClienti() => RunExport("CLIENTI", "CLIENTI", (db, _, _, zip, log) => NomenclatorTransferService.ExportToZip<FurnizorRow>(db, "CLIENTI", zip, log));
    private void ImportClienti() => RunImport("CLIENTI", (db, zip, log) => NomenclatorTransferService.ImportFromZip<FurnizorRow>(db, "CLIENTI", zip, log));
    private void ExportArticole() => RunExport("ARTICOLE", "ARTICOLE", (db, _, _, zip, log) => NomenclatorTransferService.ExportToZip<ArticolRow>(db, "ARTICOLE", zip, log));
    private void ImportArticole() => RunImport("ARTICOLE", (db, zip, log) => NomenclatorTransferService.ImportFromZip<ArticolRow>(db, "ARTICOLE", zip, log));

    /// <summary>
    /// Export of one module; "Export MODUL" is the operation name that the history splits into kind
    /// and module. A cancelled picker does nothing.
    /// </summary>
    private async void RunExport(string module, string fileStem, Action<string, DateTime, DateTime, string, Action<string>> export)
    {
        if (!CanOperate()) return;
        var db = GetSelectedDbPath();
        if (db is null) return;
        NormalizeDates();
        var from = DateFrom;
        var to = DateTo;

        var zipPath = await PickSaveZipAsync($"{fileStem}_{SelectedCompany?.Code}_{from:yyyyMMdd}-{to:yyyyMMdd}.zip");
        if (string.IsNullOrWhiteSpace(zipPath)) return;

        var op = "Export " + module;
        try
        {
            SetWorking(op);
            await Task.Run(() => export(db, from, to, zipPath, Log)).ConfigureAwait(true);
            SetDone(op, zipPath);
        }
        catch (Exception ex)
        {
            SetError(op, ex);
        }
    }

    /// <summary>Import of one module's zip into the selected company, after a confirmation.</summary>
    private async void RunImport(string module, Action<string, string, Action<string>> import)
    {
        if (!CanOperate()) return;
        var db = GetSelectedDbPath();
        if (db is null) return;

        var zipPath = await PickOpenZipAsync();
        if (string.IsNullOrWhiteSpace(zipPath)) return;
        if (!ConfirmOperation("Import " + module, "IMPORT", module, SelectedCompany?.Name + " ← " + System.IO.Path.GetFileName(zipPath)))
            return;

        var op = "Import " + module;
        try
        {
            SetWorking(op);
            await Task.Run(() => import(db, zipPath, Log)).ConfigureAwait(true);
            SetDone(op, zipPath);
        }
        catch (Exception ex)
        {
            SetError(op, ex);
        }
    }
}
