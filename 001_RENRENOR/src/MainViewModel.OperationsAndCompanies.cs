/*
 * Drives the main window's state for update checks, the support chat, import/export operation
 * cards, busy/done/error reporting, the company list and date ranges. Long-running actions call
 * SetWorking first and then SetDone or SetError, which record history, refresh counts and the
 * dashboard, and may show a toast. Rescanning reads the chosen installation folder, refills
 * Companies and then rebuilds FilteredCompanies through ApplyCompanyFilter. Update results are
 * kept in _pendingUpdate so the download command can open the published link later. Log marshals
 * to the dispatcher thread, so it can be called from any thread.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;
using RENRENOR.Infrastructure;
using RENRENOR.Infrastructure.Chat;
using RENRENOR.Infrastructure.Notifications;
using RENRENOR.Infrastructure.Updates;
using RENRENOR.Infrastructure.Reporting;
using RENRENOR.Services;
using RENRENOR.Core;
using Saga.Manager.Data;

namespace RENRENOR;

public sealed partial class MainViewModel : INotifyPropertyChanged
{
    /// <summary>Verifică server la pornire (după licență); notifică o singură dată per versiune.</summary>
    public async Task CheckForUpdatesOnStartupAsync(bool notify = true)
    {
        // Startup checks run only with an active, unrestricted license. A missing license state
        // counts as inactive and skips the check.
        if (IsRestricted || _lic?.State == null || !_lic.State.Active)
            return;
        try
        {
            // ConfigureAwait(true) resumes on the captured context, so the bound properties set
            // afterwards are updated on the UI thread.
            var info = await UpdateChecker.CheckForUpdateAsync().ConfigureAwait(true);
            // The panel is filled before the notify check, so a silent startup check still shows
            // the result in the update module.
            ApplyUpdateCheckResult(info, fromManual: false);
            if (!notify || info == null)
                return;
            var last = UpdateChecker.LastNotifiedVersion;
            // Comparing against the last notified version case-insensitively means a version like
            // "2.0" raises only one toast across runs, even if the server later sends it as "2.0"
            // again.
            if (string.Equals(last, info.Version, StringComparison.OrdinalIgnoreCase))
                return;
            var title = info.Mandatory
                ? "Actualizare obligatorie RENRENOR"
                : "Actualizare disponibilă — RENRENOR";
            var body = $"Versiunea {info.Version} este disponibilă (acum: 1.8). Deschide modulul Actualizare.";
            AppToastService.Show(title, body);
            // Stored only after the toast is shown, so a failure before this point lets the next
            // start try to notify again.
            UpdateChecker.LastNotifiedVersion = info.Version;
        }
        catch
        {
            // Fără internet / server offline.
        }
    }

    public async Task CheckForUpdatesManualAsync()
    {
        // UpdateBusy blocks overlapping manual checks, and the finally block always clears it.
        if (UpdateBusy)
            return;

        UpdateBusy = true;
        UpdateStatusText = "Se verifică versiunea publicată pe server…";
        try
        {
            var info = await UpdateChecker.CheckForUpdateAsync().ConfigureAwait(true);
            ApplyUpdateCheckResult(info, fromManual: true);
        }
        catch (Exception ex)
        {
            // A failed check clears _pendingUpdate, so the download command falls back to its
            // default address instead of an outdated link.
            UpdateAvailable = false;
            _pendingUpdate = null;
            UpdateServerVersionText = "—";
            UpdateTypeText = "—";
            UpdateNotesText = "";
            UpdateStatusText = "Verificarea a eșuat: " + ex.Message;
        }
        finally
        {
            UpdateBusy = false;
        }
    }

    /// <summary>
    /// Turns a check result into the update panel texts. A null info is treated as "up to date",
    /// and the installed version shown is the fixed text "1.8".
    /// </summary>
    private void ApplyUpdateCheckResult(UpdateInfo? info, bool fromManual)
    {
        if (info == null)
        {
            _pendingUpdate = null;
            UpdateAvailable = false;
            UpdateServerVersionText = "1.8";
            UpdateTypeText = "La zi";
            UpdateNotesText = "";
            UpdateStatusText = fromManual
                ? "Aplicația este la zi. Versiunea curentă este 1.8."
                : "Nu există actualizări noi.";
            return;
        }

        _pendingUpdate = info;
        UpdateAvailable = true;
        UpdateServerVersionText = info.Version;
        UpdateTypeText = info.Mandatory ? "Obligatoriu" : "Opțional";
        // Whitespace-only notes become empty, and other notes are trimmed before display.
        UpdateNotesText = string.IsNullOrWhiteSpace(info.Notes) ? "" : info.Notes.Trim();
        UpdateStatusText = $"Este disponibilă versiunea {info.Version} " +
                           "(instalată: 1.8). " +
                           (info.Mandatory ? "Actualizarea este obligatorie." : "Poți actualiza când dorești.");
        (OpenUpdateDownloadCommand as RelayCommand)?.RaiseCanExecuteChanged();
    }

    /// <summary>
    /// Opens the pending update's download link. With no pending update or a null DownloadUrl, it
    /// uses a fixed fallback address.
    /// </summary>
    private void OpenPendingUpdateDownload()
    {
        var url = _pendingUpdate?.DownloadUrl ?? "https://downloads.example/suport";
        UpdateChecker.OpenDownload(url);
    }

    /// <summary>
    /// Creates the chat view model lazily and only once. The early return also keeps the
    /// ModulesReceived handler from being attached twice.
    /// </summary>
    public void EnsureChatInitialized()
    {
        if (Chat != null)
            return;
        // The licensee name is passed as a delegate, so the chat reads the current value whenever
        // it needs it, not the value at creation time.
        Chat = new ChatViewModel(_dispatcherQueue, () => LicenseLicensedTo);
        Chat.ModulesReceived += (_, e) => ApplyServerModules(e.Modules);
        // Raised by hand because Chat is assigned directly, and bindings created while it was null
        // must pick up the new instance.
        OnPropertyChanged(nameof(Chat));
    }

    public async Task StartChatAsync()
    {
        EnsureChatInitialized();
        // The null-forgiving operator holds because EnsureChatInitialized has just guaranteed a
        // Chat instance.
        await Chat!.EnsureStartedAsync().ConfigureAwait(true);
    }

    /// <summary>
    /// Builds matching export and import card lists with the same keys, so one count update reaches
    /// both cards for a module. Export cards use the non-green action style and import cards the
    /// green one.
    /// </summary>
    private void InitializeOperationCards()
    {
        AddOperationCard(ExportOperations, _exportOperationLookup, "Intrari", "INTRARI", "IN", IntrariCountText, "Export INTRĂRI", ExportIntrariCommand, useGreenAction: false);
        AddOperationCard(ExportOperations, _exportOperationLookup, "Iesiri", "IESIRI", "OUT", IesiriCountText, "Export IEȘIRI", ExportIesiriCommand, useGreenAction: false);
        AddOperationCard(ExportOperations, _exportOperationLookup, "JurnalBanca", "JURNAL BANCA", "512", JurnalBancaCountText, "Export JURNAL BANCĂ", ExportJurnalBancaCommand, useGreenAction: false);
        AddOperationCard(ExportOperations, _exportOperationLookup, "RegistruCasa", "REGISTRU DE CASA", "531", RegistruCasaCountText, "Export REGISTRU CASĂ", ExportRegistruCasaCommand, useGreenAction: false);
        AddOperationCard(ExportOperations, _exportOperationLookup, "IntrariValuta", "INTRARI", "FX", IntrariValutaCountText, "Export INTRĂRI VALUTĂ", ExportIntrariValutaCommand, useGreenAction: false);
        AddOperationCard(ExportOperations, _exportOperationLookup, "IesiriValuta", "IESIRI", "FX", IesiriValutaCountText, "Export IEȘIRI VALUTĂ", ExportIesiriValutaCommand, useGreenAction: false);
        AddOperationCard(ExportOperations, _exportOperationLookup, "ProductieBonuri", "BONURI DE CONSUM", "BON", ProductieCountText, "Export BONURI DE CONSUM", ExportProductieCommand, useGreenAction: false);
        AddOperationCard(ExportOperations, _exportOperationLookup, "ProductiePredari", "PRODUCTIE", "PF", ProductiePfCountText, "Export PRODUCȚIE (PF)", ExportProductieProduseFiniteCommand, useGreenAction: false);
        AddOperationCard(ExportOperations, _exportOperationLookup, "Furnizori", "FURNIZORI", "SUP", FurnizoriCountText, "Export FURNIZORI", ExportFurnizoriCommand, useGreenAction: false);
        AddOperationCard(ExportOperations, _exportOperationLookup, "Clienti", "CLIENTI", "CLI", ClientiCountText, "Export CLIENTI", ExportClientiCommand, useGreenAction: false);
        AddOperationCard(ExportOperations, _exportOperationLookup, "Articole", "ARTICOLE", "ART", ArticoleCountText, "Export ARTICOLE", ExportArticoleCommand, useGreenAction: false);

        AddOperationCard(ImportOperations, _importOperationLookup, "Intrari", "INTRARI", "IN", IntrariCountText, "Import INTRĂRI", ImportIntrariCommand, useGreenAction: true);
        AddOperationCard(ImportOperations, _importOperationLookup, "Iesiri", "IESIRI", "OUT", IesiriCountText, "Import IEȘIRI", ImportIesiriCommand, useGreenAction: true);
        AddOperationCard(ImportOperations, _importOperationLookup, "JurnalBanca", "JURNAL BANCA", "512", JurnalBancaCountText, "Import JURNAL BANCĂ", ImportJurnalBancaCommand, useGreenAction: true);
        AddOperationCard(ImportOperations, _importOperationLookup, "RegistruCasa", "REGISTRU DE CASA", "531", RegistruCasaCountText, "Import REGISTRU CASĂ", ImportRegistruCasaCommand, useGreenAction: true);
        AddOperationCard(ImportOperations, _importOperationLookup, "IntrariValuta", "INTRARI", "FX", IntrariValutaCountText, "Import INTRĂRI VALUTĂ", ImportIntrariValutaCommand, useGreenAction: true);
        AddOperationCard(ImportOperations, _importOperationLookup, "IesiriValuta", "IESIRI", "FX", IesiriValutaCountText, "Import IEȘIRI VALUTĂ", ImportIesiriValutaCommand, useGreenAction: true);
        AddOperationCard(ImportOperations, _importOperationLookup, "ProductieBonuri", "BONURI DE CONSUM", "BON", ProductieCountText, "Import BONURI DE CONSUM", ImportProductieCommand, useGreenAction: true);
        AddOperationCard(ImportOperations, _importOperationLookup, "ProductiePredari", "PRODUCTIE", "PF", ProductiePfCountText, "Import PRODUCȚIE (PF)", ImportProductieProduseFiniteCommand, useGreenAction: true);
        AddOperationCard(ImportOperations, _importOperationLookup, "Furnizori", "FURNIZORI", "SUP", FurnizoriCountText, "Import FURNIZORI", ImportFurnizoriCommand, useGreenAction: true);
        AddOperationCard(ImportOperations, _importOperationLookup, "Clienti", "CLIENTI", "CLI", ClientiCountText, "Import CLIENTI", ImportClientiCommand, useGreenAction: true);
        AddOperationCard(ImportOperations, _importOperationLookup, "Articole", "ARTICOLE", "ART", ArticoleCountText, "Import ARTICOLE", ImportArticoleCommand, useGreenAction: true);
        // Runs after both lists are filled, so visibility is applied to every card.
        ApplyTransferCardVisibility();
    }

    /// <summary>
    /// Adds the card to the visible collection and indexes it by key. On a duplicate key the lookup
    /// keeps only the last card, while the collection holds both.
    /// </summary>
    private void AddOperationCard(ObservableCollection<OperationCardItem> targetCollection,
        Dictionary<string, OperationCardItem> lookup,
        string key,
        string title,
        string icon,
        string countText,
        string buttonText,
        ICommand command,
        bool useGreenAction)
    {
        var card = new OperationCardItem(key, title, icon, countText, buttonText, command, useGreenAction);
        targetCollection.Add(card);
        lookup[key] = card;
    }

    /// <summary>
    /// Sets the count text on the export and import card for the key. A key missing from either
    /// lookup is skipped without error.
    /// </summary>
    private void UpdateOperationCardCount(string key, string value)
    {
        if (_exportOperationLookup.TryGetValue(key, out var exportCard))
            exportCard.CountText = value;

        if (_importOperationLookup.TryGetValue(key, out var importCard))
            importCard.CountText = value;
    }

    /// <summary>
    /// Makes every command re-query CanExecute, for example after busy or license state changes. A
    /// command that is null or not a RelayCommand is skipped by the `as` cast.
    /// </summary>
    private void RaiseAllCanExecuteChanged()
    {
        (RenewLicenseCommand as RelayCommand)?.RaiseCanExecuteChanged();
        (RescanCompaniesCommand as RelayCommand)?.RaiseCanExecuteChanged();
        (ExportIesiriCommand as RelayCommand)?.RaiseCanExecuteChanged();
        (ExportIntrariCommand as RelayCommand)?.RaiseCanExecuteChanged();
        (ImportIesiriCommand as RelayCommand)?.RaiseCanExecuteChanged();
        (ImportIntrariCommand as RelayCommand)?.RaiseCanExecuteChanged();
        (ExportJurnalBancaCommand as RelayCommand)?.RaiseCanExecuteChanged();
        (ImportJurnalBancaCommand as RelayCommand)?.RaiseCanExecuteChanged();
        (ExportRegistruCasaCommand as RelayCommand)?.RaiseCanExecuteChanged();
        (ImportRegistruCasaCommand as RelayCommand)?.RaiseCanExecuteChanged();
        (ExportIntrariValutaCommand as RelayCommand)?.RaiseCanExecuteChanged();
        (ImportIntrariValutaCommand as RelayCommand)?.RaiseCanExecuteChanged();
        (ExportIesiriValutaCommand as RelayCommand)?.RaiseCanExecuteChanged();
        (ImportIesiriValutaCommand as RelayCommand)?.RaiseCanExecuteChanged();
        (ExportProductieCommand as RelayCommand)?.RaiseCanExecuteChanged();
        (ImportProductieCommand as RelayCommand)?.RaiseCanExecuteChanged();
        (ExportProductieProduseFiniteCommand as RelayCommand)?.RaiseCanExecuteChanged();
        (ImportProductieProduseFiniteCommand as RelayCommand)?.RaiseCanExecuteChanged();
        (ExportFurnizoriCommand as RelayCommand)?.RaiseCanExecuteChanged();
        (ImportFurnizoriCommand as RelayCommand)?.RaiseCanExecuteChanged();
        (ExportClientiCommand as RelayCommand)?.RaiseCanExecuteChanged();
        (ImportClientiCommand as RelayCommand)?.RaiseCanExecuteChanged();
        (ExportArticoleCommand as RelayCommand)?.RaiseCanExecuteChanged();
        (ImportArticoleCommand as RelayCommand)?.RaiseCanExecuteChanged();
        (RefreshBackupStatusCommand as RelayCommand)?.RaiseCanExecuteChanged();
        (CreateBackupCommand as RelayCommand)?.RaiseCanExecuteChanged();
        (CreateBackupForSelectedRowCommand as RelayCommand)?.RaiseCanExecuteChanged();
        (CreateBackupCheckedCommand as RelayCommand)?.RaiseCanExecuteChanged();
        (CreateBackupAllCommand as RelayCommand)?.RaiseCanExecuteChanged();
        (TestSelectedBackupCommand as RelayCommand)?.RaiseCanExecuteChanged();
        (TestCheckedBackupsCommand as RelayCommand)?.RaiseCanExecuteChanged();
        (RestoreSelectedToSafeFolderCommand as RelayCommand)?.RaiseCanExecuteChanged();
        (RestoreSelectedOverLiveCommand as RelayCommand)?.RaiseCanExecuteChanged();
        (RefreshPortfolioCommand as RelayCommand)?.RaiseCanExecuteChanged();
        (PreviewCloneCommand as RelayCommand)?.RaiseCanExecuteChanged();
        (RunCloneCommand as RelayCommand)?.RaiseCanExecuteChanged();
        (PickBankStatementCommand as RelayCommand)?.RaiseCanExecuteChanged();
        (ImportBankStatementCommand as RelayCommand)?.RaiseCanExecuteChanged();
        // The bank statement export commands are refreshed through their own helper.
        RaiseBankStatementExportCommands();
        (SelectAllBankStatementCommand as RelayCommand)?.RaiseCanExecuteChanged();
        (ClearBankStatementSelectionCommand as RelayCommand)?.RaiseCanExecuteChanged();
        (TestVpsConnectionCommand as RelayCommand)?.RaiseCanExecuteChanged();
    }

    /// <summary>
    /// Sanitizes the message and drops it if it ends up blank. Off the UI thread, the call is
    /// re-queued on the dispatcher and returns, so LogText is only appended on the dispatcher
    /// thread.
    /// </summary>
    private void Log(string msg)
    {
        msg = LogSanitizer.Sanitize(msg);
        if (string.IsNullOrWhiteSpace(msg)) return;
        if (_dispatcherQueue is not null && !_dispatcherQueue.HasThreadAccess)
        {
            _dispatcherQueue.TryEnqueue(() => Log(msg));
            return;
        }
        LogText = LogText + msg + Environment.NewLine;
    }

    private void SetWorking(string opName)
    {
        // The stopwatch and the company name captured here are read later by
        // RecordOperationHistory. This gives the duration, and the company stays attributed even
        // if the selection changes mid-operation.
        _telemetryOperationTimer = Stopwatch.StartNew();
        _telemetryCompanyName = SelectedCompany?.Name;
        IsBusy = true;
        StatusText = "Working…";
        OperationText = opName;
        ProgressValue = 0;
    }

    /// <summary>
    /// The processed file path, when given, is used only to measure the output file size for the
    /// history entry.
    /// </summary>
    private void SetDone(string opName, string? processedFile = null)
    {
        StatusText = "Ready";
        OperationText = $"{opName} (OK)";
        ProgressValue = 100;
        IsBusy = false;
        RecordOperationHistory(opName, success: true, details: null, processedFile);
        // Module counts are refreshed fire-and-forget, so SetDone returns without waiting for
        // them.
        _ = RefreshModuleCountsAsync();
        RefreshHomeDashboard();
        if (_settingsNotifyOnActionComplete)
            AppToastService.ShowSuccess($"{opName} s-a finalizat cu succes.");
    }

    /// <summary>
    /// The error message is both logged and stored as the history details, and no file size is
    /// recorded.
    /// </summary>
    private void SetError(string opName, Exception ex)
    {
        StatusText = "Error";
        OperationText = opName;
        Log("EROARE: " + ex.Message);
        RecordOperationHistory(opName, success: false, details: ex.Message);
        IsBusy = false;
        RefreshHomeDashboard();
        if (_settingsNotifyOnActionComplete)
            AppToastService.ShowWarning($"{opName} a eșuat: {ex.Message}");
    }

    /// <summary>
    /// Splits the operation name at its first space. "Export INTRĂRI" gives kind "Export" and
    /// module "INTRĂRI", and a name with no space uses the whole name for both. Only Export and
    /// Import kinds are recorded, so "Scanare firme" is ignored.
    /// </summary>
    private void RecordOperationHistory(string opName, bool success, string? details, string? processedFile = null)
    {
        if (string.IsNullOrWhiteSpace(opName))
            return;
        var spaceIdx = opName.IndexOf(' ');
        var opKind = spaceIdx > 0 ? opName[..spaceIdx] : opName;
        var module = spaceIdx > 0 ? opName[(spaceIdx + 1)..] : opName;
        if (opKind is not ("Export" or "Import"))
            return;

        // File size is measured only for successful operations whose output file exists. Any I/O
        // failure here is swallowed and leaves the size null.
        long? fileSize = null;
        try
        {
            if (success && !string.IsNullOrWhiteSpace(processedFile) && File.Exists(processedFile))
                fileSize = new FileInfo(processedFile).Length;
        }
        catch
        {
        }

        // Stops the timer from SetWorking, so Elapsed is the duration of the operation. With no
        // timer, the duration is null.
        _telemetryOperationTimer?.Stop();
        OperationHistoryService.Record(
            opKind,
            module,
            _telemetryCompanyName ?? SelectedCompany?.Name,
            success,
            details,
            null,
            fileSize,
            _telemetryOperationTimer?.Elapsed.TotalMilliseconds);
    }

    private void RescanCompaniesManual() => RescanCompanies(silent: false);

    /// <summary>
    /// Clears both lists and the selection first, so a missing folder, a missing configuration
    /// database or a failed scan leaves no stale companies. With silent set, nothing is logged.
    /// </summary>
    private void RescanCompanies(bool silent)
    {
        Companies.Clear();
        FilteredCompanies.Clear();
        SelectedCompany = null;

        // Trailing slashes are trimmed before CONFIG.FDB is joined to the root, so "C:\X\" and
        // "C:\X" lead to the same path.
        var root = (SagaRootPath ?? "").Trim().TrimEnd('\\', '/');
        if (string.IsNullOrWhiteSpace(root))
        {
            if (!silent) Log("Calea SAGA este goală.");
            return;
        }

        var configPath = Path.Combine(root, "CONFIG.FDB");
        if (!File.Exists(configPath))
        {
            if (!silent) Log("Folderul ales nu pare o instalare SAGA validă.");
            return;
        }

        try
        {
            if (!silent) Log("Scanare firme...");
            var list = new SagaCompanyScanner().Scan(root);
            foreach (var c in list)
            {
                Companies.Add(c);
                // Each company found also adds a scan entry to operation history.
                OperationHistoryService.Record("Scanare", "Firme", c.Name, success: true);
            }
            RefreshBackupStatusList();
            RebuildCloneTargets();
            // When the scan finds no company, no selection is made, so module counts and backup
            // status are refreshed here directly.
            if (Companies.Count > 0)
                SelectedCompany = Companies[0];
            else
            {
                _ = RefreshModuleCountsAsync();
                RefreshSelectedCompanyBackupStatus();
            }
            if (!silent) Log($"Găsite: {Companies.Count} firme.");
            RefreshHomeDashboard();
        }
        catch (Exception ex)
        {
            if (!silent)
                Log("Eroare la scanarea firmelor: " + (ex.Message ?? "necunoscută"));
            RefreshHomeDashboard();
        }

        // Runs after both success and failure of the scan, so the filtered list and count text
        // match Companies. The early returns above skip it.
        ApplyCompanyFilter();
    }

    /// <summary>
    /// Rebuilds FilteredCompanies from Companies with the trimmed search text. With 5 companies, a
    /// query matching 2 shows "2 din 5 firme". An empty query, or one matching all 5, shows "5
    /// firme", and a single company shows "1 firmă".
    /// </summary>
    public void ApplyCompanyFilter()
    {
        var query = (CompanySearchText ?? "").Trim();
        FilteredCompanies.Clear();
        foreach (var c in Companies)
        {
            if (CompanyMatchesSearch(c, query))
                FilteredCompanies.Add(c);
        }

        var shown = FilteredCompanies.Count;
        var total = Companies.Count;
        if (total == 0)
            CompanyFilterCountText = "Nicio firmă scanată";
        else if (string.IsNullOrEmpty(query) || shown == total)
            CompanyFilterCountText = total == 1 ? "1 firmă" : $"{total} firme";
        else
            CompanyFilterCountText = $"{shown} din {total} firme";
    }

    /// <summary>
    /// An empty query matches every entry, even before the null check. Otherwise the name, code or
    /// database path must contain the query, ignoring case.
    /// </summary>
    private static bool CompanyMatchesSearch(SagaCompany company, string query)
    {
        if (string.IsNullOrEmpty(query))
            return true;
        if (company == null)
            return false;

        return ContainsIgnoreCase(company.Name, query)
            || ContainsIgnoreCase(company.Code, query)
            || ContainsIgnoreCase(company.DatabasePath, query);
    }

    private static bool ContainsIgnoreCase(string? haystack, string needle)
    {
        // A null or empty field never matches, so companies missing a code are only found through
        // their other fields.
        if (string.IsNullOrEmpty(haystack) || string.IsNullOrEmpty(needle)) return false;
        return haystack.IndexOf(needle, StringComparison.OrdinalIgnoreCase) >= 0;
    }

    /// <summary>
    /// Returns the trimmed database path of the selected company only if the file exists. Otherwise
    /// it logs why and returns null, so callers must check for null.
    /// </summary>
    private string? GetSelectedDbPath()
    {
        var c = SelectedCompany;
        if (c == null)
        {
            Log("Alege o firmă.");
            return null;
        }

        var db = (c.DatabasePath ?? "").Trim();
        if (string.IsNullOrWhiteSpace(db) || !File.Exists(db))
        {
            Log("DB-ul firmei nu există.");
            return null;
        }

        return db;
    }

    /// <summary>
    /// Same checks as GetSelectedDbPath but without logging, for use in background refreshes.
    /// </summary>
    private string? GetSelectedDbPathQuiet()
    {
        var c = SelectedCompany;
        if (c == null) return null;
        var db = (c.DatabasePath ?? "").Trim();
        if (string.IsNullOrWhiteSpace(db) || !File.Exists(db)) return null;
        return db;
    }

    /// <summary>
    /// Swaps the bounds when they are reversed, so a range of 31.03 to 01.03 becomes 01.03 to
    /// 31.03.
    /// </summary>
    private void NormalizeDates()
    {
        if (DateFrom > DateTo)
        {
            var t = DateFrom;
            DateFrom = DateTo;
            DateTo = t;
        }
    }

    private void UpdateDateIntervalText()
    {
        // Normalizing first ensures the displayed interval always reads from the earlier date to
        // the later one.
        NormalizeDates();
        DateIntervalText = $"{DateFrom:dd.MM.yyyy} - {DateTo:dd.MM.yyyy}";
    }

    private void UpdateReportPeriodText()
    {
        // The report period is formatted as it stands, with no swapping of reversed dates.
        ReportPeriodText = ReportFrom.ToString("dd.MM.yyyy") + " – " + ReportTo.ToString("dd.MM.yyyy");
    }
}
