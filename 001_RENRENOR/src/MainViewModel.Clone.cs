/*
 * The Clone page: the nomenclatures chosen (articles, clients, suppliers, chart of accounts) go from
 * the source company to the checked target companies. The target list follows the company scan and
 * keeps its checks; the source is marked and cannot be a target. A preview (CloneService.Preview,
 * off the UI thread) lists the rows a run would add or update; any change of source, targets or
 * options drops it, and only a standing preview can be run, after a confirmation.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using RENRENOR.Core;
using RENRENOR.Infrastructure;
using RENRENOR.Infrastructure.Clone;
using RENRENOR.Infrastructure.Notifications;

namespace RENRENOR;

public sealed partial class MainViewModel
{
    /// <summary>
    /// The clone service calls this from a worker thread, so the append is posted through RunOnUi;
    /// each line gets an hours:minutes:seconds stamp and ends with a newline.
    /// </summary>
    private void CloneLog(string msg) =>
        RunOnUi(() => CloneLogText += $"[{DateTime.Now:HH:mm:ss}] {msg}{Environment.NewLine}");

    /// <summary>
    /// A checked source row is still left out here, so the source company never reaches the service
    /// as a target.
    /// </summary>
    private List<SagaCompany> CheckedCloneTargets() =>
        CloneTargets.Where(t => t.IsChecked && !t.IsSource).Select(t => t.Company).ToList();

    /// <summary>
    /// Built from the current flag values at call time, so the options passed to a preview or run
    /// are fixed before the worker task starts.
    /// </summary>
    private CloneOptions CurrentCloneOptions() =>
        new(CloneArticole, CloneClienti, CloneFurnizori, CloneConturi, ClonePreserveArticolStock);

    /// <summary>
    /// At least one of the four nomenclature flags must be set; the stock-preserving flag alone
    /// does not count.
    /// </summary>
    private bool CanPreviewClone() =>
        CanOperate() && SelectedCloneSource is not null
        && (CloneArticole || CloneClienti || CloneFurnizori || CloneConturi)
        && CloneTargets.Any(t => t.IsChecked && !t.IsSource);

    /// <summary>
    /// An empty preview means nothing to copy, so it cannot be run even though it is standing.
    /// </summary>
    private bool CanRunClone() => CanPreviewClone() && _clonePreviewReady && ClonePreviewRows.Count > 0;

    private async void PreviewCloneAsync()
    {
        if (SelectedCloneSource is not { } source) return;
        var targets = CheckedCloneTargets();
        var options = CurrentCloneOptions();
        IsCloneBusy = true;
        CloneLog($"Previzualizare din {source.Name} în {targets.Count} firme.");
        try
        {
            // Resuming on the captured UI context lets the bound preview collection and summary be
            // updated directly.
            var rows = await Task.Run(() => CloneService.Preview(source, targets, options, CloneLog)).ConfigureAwait(true);
            ClonePreviewRows.Clear();
            foreach (var r in rows) ClonePreviewRows.Add(r);
            _clonePreviewReady = true;
            // Rows whose Action is not "Adăugare" count as modified; for example, 10 rows with 3
            // additions give "3 noi, 7 modificate".
            var added = rows.Count(r => r.Action == "Adăugare");
            CloneSummaryText = rows.Count == 0
                ? "Țintele au deja nomenclatoarele sursei; nu este nimic de copiat."
                : $"{rows.Count} rânduri de copiat ({added} noi, {rows.Count - added} modificate) în {rows.Select(r => r.TargetName).Distinct().Count()} firme.";
        }
        catch (Exception ex)
        {
            // A failed preview leaves the ready flag and any existing rows as they were.
            CloneLog("EROARE: " + ex.Message);
            CloneSummaryText = "Previzualizarea a eșuat: " + ex.Message;
        }
        finally
        {
            IsCloneBusy = false;
        }
    }

    private async void RunCloneAsync()
    {
        // The ready flag is checked again here, so a stale call does nothing.
        if (SelectedCloneSource is not { } source || !_clonePreviewReady) return;
        var targets = CheckedCloneTargets();
        var options = CurrentCloneOptions();
        // Declining returns before the busy flag is set or anything is logged.
        if (!ConfirmOperation("Clonare nomenclatoare", "Copiere din " + source.Name,
                $"{ClonePreviewRows.Count} rânduri", string.Join(", ", targets.Select(t => t.Name))))
            return;
        IsCloneBusy = true;
        CloneLog($"Clonare din {source.Name} în {targets.Count} firme.");
        try
        {
            // The run gets the targets and options read just above, not the preview rows; the rows
            // only feed the confirmation count.
            var written = await Task.Run(() => CloneService.Run(source, targets, options, CloneLog)).ConfigureAwait(true);
            // The preview is dropped after a run, so another run needs a fresh preview.
            InvalidateClonePreview();
            CloneSummaryText = $"Clonare terminată: {written.Count} rânduri scrise în {written.Select(r => r.TargetName).Distinct().Count()} firme.";
            if (_settingsNotifyOnActionComplete)
                AppToastService.ShowSuccess("Clonarea nomenclatoarelor s-a finalizat cu succes.");
        }
        catch (Exception ex)
        {
            // Dropped on failure as well, so retrying also requires a new preview.
            InvalidateClonePreview();
            CloneLog("EROARE: " + ex.Message);
            CloneSummaryText = "Clonarea a eșuat: " + ex.Message;
            if (_settingsNotifyOnActionComplete)
                AppToastService.ShowWarning("Clonarea a eșuat: " + ex.Message);
        }
        finally
        {
            IsCloneBusy = false;
        }
    }

    private void SelectAllCloneTargets()
    {
        // The source row is always left unchecked.
        foreach (var t in CloneTargets) t.IsChecked = !t.IsSource;
    }

    private void ClearCloneTargets()
    {
        foreach (var t in CloneTargets) t.IsChecked = false;
    }

    /// <summary>Rebuilds the targets from Companies, keeping the checks and the source by database path.</summary>
    private void RebuildCloneTargets()
    {
        // The checks are remembered by database path, ignoring case, because the rows are rebuilt
        // as new items.
        var checkedPaths = CloneTargets.Where(t => t.IsChecked).Select(t => t.Company.DatabasePath).ToHashSet(StringComparer.OrdinalIgnoreCase);
        // The old rows are unhooked before they are discarded, so they no longer invalidate the
        // preview.
        foreach (var t in CloneTargets) t.PropertyChanged -= OnCloneTargetChanged;
        CloneTargets.Clear();
        foreach (var c in Companies)
        {
            var item = new CloneTargetItem(c) { IsChecked = checkedPaths.Contains(c.DatabasePath) };
            item.PropertyChanged += OnCloneTargetChanged;
            CloneTargets.Add(item);
        }
        var sourcePath = SelectedCloneSource?.DatabasePath;
        // The source is matched by path; if it is no longer among the scanned companies, it
        // becomes null.
        SelectedCloneSource = Companies.FirstOrDefault(c => string.Equals(c.DatabasePath, sourcePath, StringComparison.OrdinalIgnoreCase));
    }

    private void OnCloneTargetChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Only IsChecked changes drop the preview; an IsSource change on its own does not.
        if (e.PropertyName == nameof(CloneTargetItem.IsChecked)) InvalidateClonePreview();
    }

    private void MarkCloneSourceOnTargets()
    {
        var sourcePath = SelectedCloneSource?.DatabasePath;
        foreach (var t in CloneTargets)
        {
            // With no source, every row is cleared of the source mark.
            t.IsSource = sourcePath is not null && string.Equals(t.Company.DatabasePath, sourcePath, StringComparison.OrdinalIgnoreCase);
            if (t.IsSource) t.IsChecked = false;
        }
    }

    private void InvalidateClonePreview()
    {
        _clonePreviewReady = false;
        // Raising CanExecuteChanged makes both buttons query their predicates again, which now
        // fail the ready check.
        ClonePreviewRows.Clear();
        (PreviewCloneCommand as RelayCommand)?.RaiseCanExecuteChanged();
        (RunCloneCommand as RelayCommand)?.RaiseCanExecuteChanged();
    }
}
