/*
 * The Backup page: the list of companies with their backup status, backups (selected company,
 * selected row, checked rows, all), archive tests, restores (to a safe folder or over the live
 * database), the VPS connection test and the scheduled backup. The work runs off the UI thread in
 * BackupService, BackupRestoreService, SftpBackupService and BackupSchedulerService; the handlers
 * log into BackupLogText and refresh the list afterwards.
 */
using System.ComponentModel;
using RENRENOR.Core;
using RENRENOR.Infrastructure;
using RENRENOR.Infrastructure.Backup;
using RENRENOR.Infrastructure.Notifications;
using RENRENOR.Infrastructure.Settings;

namespace RENRENOR;

public sealed partial class MainViewModel
{
    /// <summary>
    /// Stamps each message with the local time and appends it to BackupLogText through RunOnUi, so
    /// the services started with Task.Run can take this method as their log callback; a message
    /// "Arhivă creată" at 14:05:09 becomes "[14:05:09] Arhivă creată" followed by a new line.
    /// </summary>
    private void BackupLog(string msg) =>
        RunOnUi(() => BackupLogText += $"[{DateTime.Now:HH:mm:ss}] {msg}{Environment.NewLine}");

    /// <summary>
    /// Copies the current VPS settings into a new options object before any work is started.
    /// RunBackupJobAsync builds it only for destination index 1 or higher and passes null for index
    /// 0.
    /// </summary>
    private VpsConnectionOptions BuildVpsOptions() => new()
    {
        Host = SettingsVpsHost,
        Port = SettingsVpsPort,
        Username = SettingsVpsUsername,
        Password = SettingsVpsPassword,
        PrivateKeyPath = SettingsVpsPrivateKeyPath,
        RemotePath = SettingsVpsRemotePath,
    };

    /// <summary>Rebuilds BackupCompanies from Companies, keeping the checked rows and the selection.</summary>
    private void RefreshBackupStatusList()
    {
        // The list is refilled from what ScanStatus returns, so the checked rows and the selection
        // are carried over by CompanyKey, compared without regard to case, and not by row object.
        var checkedKeys = BackupCompanies.Where(r => r.IsChecked).Select(r => r.CompanyKey).ToHashSet(StringComparer.OrdinalIgnoreCase);
        var selectedKey = SelectedBackupRow?.CompanyKey;
        // Detaches the handler from the outgoing rows, so rows that have left the list no longer
        // raise CanExecute changes. Each new row is attached once below.
        foreach (var row in BackupCompanies) row.PropertyChanged -= OnBackupRowChanged;
        BackupCompanies.Clear();
        foreach (var info in BackupService.ScanStatus(SagaRootPath, Companies))
        {
            info.IsChecked = checkedKeys.Contains(info.CompanyKey);
            info.PropertyChanged += OnBackupRowChanged;
            BackupCompanies.Add(info);
        }
        // The selection becomes null when the previously selected company is missing from the new
        // scan.
        SelectedBackupRow = BackupCompanies.FirstOrDefault(r => string.Equals(r.CompanyKey, selectedKey, StringComparison.OrdinalIgnoreCase));
        // The commands are re-evaluated first; the status of the selected company and the
        // portfolio alerts are refreshed afterwards, from the rebuilt list.
        RaiseAllCanExecuteChanged();
        RefreshSelectedCompanyBackupStatus();
        RefreshPortfolioAlerts();
    }

    private void OnBackupRowChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Only a change of the checkbox affects whether the commands on checked rows can run.
        if (e.PropertyName != nameof(CompanyBackupInfo.IsChecked)) return;
        (CreateBackupCheckedCommand as RelayCommand)?.RaiseCanExecuteChanged();
        (TestCheckedBackupsCommand as RelayCommand)?.RaiseCanExecuteChanged();
    }

    private void RefreshSelectedCompanyBackupStatus()
    {
        var company = SelectedCompany;
        if (company is null)
        {
            SelectedCompanyBackupMissing = false;
            SelectedCompanyBackupStatusText = "Alege o firmă.";
            return;
        }
        var key = BackupService.GetCompanyKey(company);
        // A company without a row in the list gets a temporary row, so its status can still be
        // read; that row is not added to BackupCompanies.
        var row = BackupCompanies.FirstOrDefault(r => string.Equals(r.CompanyKey, key, StringComparison.OrdinalIgnoreCase))
                  ?? new CompanyBackupInfo(company, key);
        try
        {
            // When reading the status fails, the error text is shown and
            // SelectedCompanyBackupMissing keeps its previous value.
            BackupService.RefreshOne(SagaRootPath, row);
        }
        catch (Exception ex)
        {
            SelectedCompanyBackupStatusText = "Starea backup-ului nu a putut fi citită: " + ex.Message;
            return;
        }
        SelectedCompanyBackupMissing = !row.HasBackup;
        // The size is shown in MB: 5,242,880 bytes gives "5.0 MB".
        SelectedCompanyBackupStatusText = !row.HasBackup
            ? "Firma nu are backup în Backup_Arhive."
            : $"Ultimul backup: {row.LastBackupAt:dd.MM.yyyy HH:mm} ({row.LastBackupSizeBytes / 1024.0 / 1024.0:0.0} MB)"
              + (row.HasCloudBackup ? $" · VPS: {row.LastCloudBackupAt:dd.MM.yyyy HH:mm}" : " · fără copie pe VPS");
    }

    /// <summary>A row can be tested or restored to a safe folder when it has a local archive.</summary>
    private static bool CanTestRow(CompanyBackupInfo? row) =>
        row is { HasBackup: true } && !string.IsNullOrWhiteSpace(row.LastBackupFilePath);

    /// <summary>Over the live database only an archive whose last test passed.</summary>
    private static bool CanRestoreLive(CompanyBackupInfo? row) =>
        CanTestRow(row) && row!.VerifyEntry is { Success: true } v
        && string.Equals(v.ArchivePath, row.LastBackupFilePath, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// The command handlers are async void and do not use the returned bool. RunBackupJobAsync
    /// catches errors from the backup run itself.
    /// </summary>
    private async void CreateBackupForSelectedCompanyAsync()
    {
        if (SelectedCompany is { } company) await RunBackupJobAsync([company], BackupDestinationIndex);
    }

    private async void CreateBackupForSelectedRowAsync()
    {
        if (SelectedBackupRow is { } row) await RunBackupJobAsync([row.Company], BackupDestinationIndex);
    }

    /// <summary>
    /// The checked companies are copied with ToList when the command runs, so ticking boxes during
    /// the job does not change what it backs up.
    /// </summary>
    private async void CreateBackupForCheckedAsync() =>
        await RunBackupJobAsync(BackupCompanies.Where(r => r.IsChecked).Select(r => r.Company).ToList(), BackupDestinationIndex);

    private async void CreateBackupForAllAsync() =>
        await RunBackupJobAsync(BackupCompanies.Select(r => r.Company).ToList(), BackupDestinationIndex);

    /// <summary>False when nothing ran (no company, or another backup job is running).</summary>
    private async Task<bool> RunBackupJobAsync(IReadOnlyList<SagaCompany> companies, int destinationIndex)
    {
        // Every backup, archive test, restore and VPS test handler checks IsBackupBusy before it
        // starts, so only one of these jobs runs at a time. A job that was refused returns false.
        if (companies.Count == 0 || IsBackupBusy) return false;
        IsBackupBusy = true;
        // The root path is read on the UI thread before the work moves to the thread pool.
        var root = SagaRootPath;
        var vps = destinationIndex >= 1 ? BuildVpsOptions() : null;
        try
        {
            BackupLog($"Backup pornit pentru {companies.Count} firmă/firme.");
            // ConfigureAwait(true) resumes on the calling context, so the toasts and the refresh
            // in the finally block run on the UI thread.
            var result = await Task.Run(() => BackupSchedulerService.RunBackups(root, companies, destinationIndex, vps, BackupLog)).ConfigureAwait(true);
            var summary = $"Backup terminat: {result.Created} arhive create, {result.Uploaded} încărcate pe VPS, {result.Errors.Count} erori.";
            BackupLog(summary);
            // Errors always produce a warning toast. A clean run produces a success toast only
            // when the notification setting is on.
            if (result.Errors.Count > 0)
                AppToastService.ShowWarning(summary + "\n" + string.Join("\n", result.Errors));
            else if (_settingsNotifyOnActionComplete)
                AppToastService.ShowSuccess(summary);
        }
        catch (Exception ex)
        {
            BackupLog("EROARE: " + ex.Message);
        }
        finally
        {
            // Runs even after an exception: it clears the busy flag and rescans the statuses. Once
            // the job has started the method returns true, including when the run failed.
            IsBackupBusy = false;
            RefreshBackupStatusList();
        }
        return true;
    }

    private void SelectAllBackupCompanies()
    {
        foreach (var row in BackupCompanies) row.IsChecked = true;
    }

    private void ClearBackupSelection()
    {
        foreach (var row in BackupCompanies) row.IsChecked = false;
    }

    private async void TestSelectedBackupAsync()
    {
        if (SelectedBackupRow is { } row && CanTestRow(row)) await TestBackupRowsAsync([row]);
    }

    private async void TestCheckedBackupsAsync() =>
        await TestBackupRowsAsync(BackupCompanies.Where(r => r.IsChecked && CanTestRow(r)).ToList());

    /// <summary>Each result goes into BackupTestIndex, which the list shows and CanRestoreLive reads.</summary>
    private async Task TestBackupRowsAsync(IReadOnlyList<CompanyBackupInfo> rows)
    {
        if (rows.Count == 0 || IsBackupBusy) return;
        IsBackupBusy = true;
        var passed = 0;
        try
        {
            foreach (var row in rows)
            {
                // The path and key are copied into locals, so the worker closure does not read the
                // row object.
                var (zip, key) = (row.LastBackupFilePath, row.CompanyKey);
                var result = await Task.Run(() =>
                {
                    var r = BackupRestoreService.TestArchive(zip, BackupLog);
                    // The result is recorded while still inside the worker. CanRestoreLive later
                    // needs a passed entry whose archive path matches LastBackupFilePath, so a
                    // newer archive must be tested again before it can be restored over the live
                    // database.
                    BackupTestIndex.Record(key, r);
                    return r;
                }).ConfigureAwait(true);
                if (result.Success) passed++;
                BackupLog($"{row.Company.Name}: {(result.Success ? "test reușit" : "test EȘUAT")} — {result.Message}");
            }
            // For example, three rows with two passes give "2 din 3 valide" and a warning toast.
            var summary = $"Test arhive: {passed} din {rows.Count} valide.";
            if (passed < rows.Count) AppToastService.ShowWarning(summary);
            else if (_settingsNotifyOnActionComplete) AppToastService.ShowSuccess(summary);
        }
        catch (Exception ex)
        {
            BackupLog("EROARE: " + ex.Message);
        }
        finally
        {
            IsBackupBusy = false;
            // The rescan brings the new test results into the list and into the restore checks.
            RefreshBackupStatusList();
        }
    }

    /// <summary>Extracts the archive into a new folder under Backup_Restaurari; the live database stays as it is.</summary>
    private async void RestoreSelectedToSafeFolderAsync()
    {
        var row = SelectedBackupRow;
        // Only a local archive is needed, and no confirmation is asked, because the result goes to
        // a new folder built from the root path and the company key.
        if (!CanTestRow(row) || IsBackupBusy) return;
        IsBackupBusy = true;
        try
        {
            var (root, zip, key) = (SagaRootPath, row!.LastBackupFilePath, row.CompanyKey);
            var result = await Task.Run(() =>
                BackupRestoreService.RestoreToFolder(zip, BackupRestoreService.BuildSafeRestoreFolder(root, key), BackupLog)).ConfigureAwait(true);
            ShowMessage(result.Success
                    ? "Arhiva a fost restaurată separat; baza live nu a fost modificată.\n" + result.DestinationPath
                    : result.Message,
                "Restaurare backup", result.Success ? 0x40u : 0x30u);
        }
        catch (Exception ex)
        {
            BackupLog("EROARE: " + ex.Message);
            ShowMessage(ex.Message, "Restaurare backup", 0x10u);
        }
        finally
        {
            IsBackupBusy = false;
        }
    }

    private async void RestoreSelectedOverLiveAsync()
    {
        var row = SelectedBackupRow;
        // The confirmation is asked before the busy flag is set, so cancelling it leaves every
        // state unchanged.
        if (!CanRestoreLive(row) || IsBackupBusy) return;
        if (!ConfirmOperation("Restaurare peste baza live", "RESTAURARE", "BACKUP → BAZA LIVE (închide SAGA pe această firmă)",
                row!.Company.Name + "\n" + row.LastBackupFilePath)) return;
        IsBackupBusy = true;
        try
        {
            var (zip, live) = (row.LastBackupFilePath, row.Company.DatabasePath);
            var result = await Task.Run(() => BackupRestoreService.RestoreReplacingLive(zip, live, BackupLog)).ConfigureAwait(true);
            ShowMessage(result.Message, "Restaurare peste baza live", result.Success ? 0x40u : 0x10u);
        }
        finally
        {
            IsBackupBusy = false;
            RefreshBackupStatusList();
            // The module counts are reloaded without being awaited, since the live database now
            // holds the restored data.
            _ = RefreshModuleCountsAsync();
        }
    }

    private async void TestVpsConnectionAsync()
    {
        if (IsBackupBusy) return;
        IsBackupBusy = true;
        var options = BuildVpsOptions();
        // Shows the target host and port before the attempt; the message returned by
        // TestConnection then replaces it, and its success flag is not used.
        SettingsVpsStatusText = $"Conectare la {options.Host}:{options.Port}…";
        try
        {
            var (_, message) = await Task.Run(() => SftpBackupService.TestConnection(options)).ConfigureAwait(true);
            SettingsVpsStatusText = message;
        }
        finally
        {
            IsBackupBusy = false;
        }
    }

    private void StartBackupScheduler()
    {
        // The scheduler is created and started only once. Later calls refresh only the status
        // text, and RunCompleted updates that text through RunOnUi.
        if (_backupScheduler is null)
        {
            _backupScheduler = new BackupSchedulerService(RunScheduledBackupAsync, BackupLog);
            _backupScheduler.RunCompleted += () => RunOnUi(UpdateBackupScheduleStatus);
            _backupScheduler.Start();
        }
        UpdateBackupScheduleStatus();
    }

    private void UpdateBackupScheduleStatus()
    {
        // Reads the saved settings each time. When scheduling is enabled but NextRunUtc gives
        // null, the text says the first backup runs soon.
        var settings = AppSettingsService.Load();
        BackupScheduleStatusText = !settings.BackupScheduleEnabled
            ? "Programare inactivă."
            : BackupSchedulerService.NextRunUtc(settings) is { } next
                ? $"Programare activă · următorul backup: {next.ToLocalTime():dd.MM.yyyy HH:mm}"
                : "Programare activă · primul backup rulează în curând.";
    }

    /// <summary>Called by the scheduler off the UI thread; the job runs on the UI thread like the buttons.</summary>
    private Task<bool> RunScheduledBackupAsync(AppSettings settings)
    {
        // Lets the scheduler await a job that has to run on the UI thread. The task completes with
        // the job's result, false when no company was given or another job was busy, and carries
        // any exception to the scheduler.
        var done = new TaskCompletionSource<bool>();
        RunOnUi(async () =>
        {
            try
            {
                // Scope index 1 uses the rows checked at the moment the job runs; any other index
                // uses every row.
                var rows = settings.BackupScheduleScopeIndex == 1 ? BackupCompanies.Where(r => r.IsChecked) : BackupCompanies;
                done.SetResult(await RunBackupJobAsync(rows.Select(r => r.Company).ToList(), settings.BackupDestinationIndex));
            }
            catch (Exception ex)
            {
                done.SetException(ex);
            }
        });
        return done.Task;
    }
}
