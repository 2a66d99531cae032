/*
 * Emails a payment document as a PDF attachment and loads the company's 5121 bank accounts. It
 * also parses a bank statement PDF, asking for a password again until one works or the user
 * cancels, and shows the statement's lines grouped by day for selection. It reconciles the
 * selected totals to decide whether export is allowed, imports prepared rows into the bank
 * journal, and raises licence and backup notices at startup. The latest parse is kept in
 * _lastBankStatementParse and the selection lives in BankStatementDayGroups. Every selection
 * change ends in RemapBankStatementFromSelection, which refreshes totals, status text and export
 * command state, while _bankStatementSelectionQuiet holds that back during bulk changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using RENRENOR.Infrastructure;
using RENRENOR.Infrastructure.Backup;
using RENRENOR.Infrastructure.BankStatement;
using RENRENOR.Infrastructure.Licensing;
using RENRENOR.Infrastructure.Notifications;
using RENRENOR.Infrastructure.PaymentOrders;
using RENRENOR.Services;

namespace RENRENOR
{
public sealed partial class MainViewModel : INotifyPropertyChanged
{
/// <summary>
/// Because the mail send uses ConfigureAwait(false), everything after it may run off the UI thread,
/// so status, toast and busy-flag updates from that point go through RunOnUi.
/// </summary>
private async void SendPaymentOrderEmailAsync()
{
    // Guards against a second send while one is still running, since repeated clicks can start
    // this method again before the first send finishes.
    if (IsPaymentOrderEmailBusy) return;
    if (!PaymentOrderCanSendEmail)
    {
        PaymentOrderStatusText = "Salvează documentul valid pentru a-l trimite pe e-mail.";
        return;
    }

    // The document is rebuilt from the current form fields and validated again, so the PDF matches
    // what is on screen now rather than what was last saved.
    var d = BuildPaymentOrder();
    var validation = PaymentOrderService.Validate(d);
    if (!validation.IsValid)
    {
        PaymentOrderStatusText = validation.Message;
        return;
    }

    // The busy flag is set before the first await, so a click that arrives during the send is
    // stopped by the guard above.
    IsPaymentOrderEmailBusy = true;
    PaymentOrderStatusText = "Se trimite e-mailul…";

    try
    {
        var pdf = PaymentOrderPdfExporter.Build(d, PaymentOrderTwoPerPage);
        // A type of "FV" with number "123" gives "FV_123.pdf". Any other type gets the "OP_"
        // prefix, and a blank number gives, for example, "OP_document.pdf".
        var fileName = (d.Type == "FV" ? "FV_" : "OP_") +
                       (string.IsNullOrWhiteSpace(d.Number) ? "document" : d.Number) +
                       ".pdf";

        // A blank subject field falls back to the generated subject, and the body and recipient
        // are passed as entered.
        await PaymentOrderMailer.SendAsync(
            BuildMailOptions(),
            PaymentOrderEmailTo,
            string.IsNullOrWhiteSpace(PaymentOrderEmailSubject)
                ? BuildPaymentOrderEmailSubject()
                : PaymentOrderEmailSubject,
            PaymentOrderEmailBody,
            pdf,
            fileName).ConfigureAwait(false);

        RunOnUi(() =>
        {
            PaymentOrderStatusText = "E-mail trimis cu PDF-ul atașat.";
            AppToastService.ShowSuccess("E-mail trimis.");
        });
    }
    catch (Exception ex)
    {
        RunOnUi(() =>
        {
            PaymentOrderStatusText = "E-mail: " + PaymentOrderMailer.Describe(ex);
            AppToastService.ShowWarning(PaymentOrderStatusText);
        });
    }
    finally
    {
        // Runs after both success and failure, so the send button is enabled again whichever way
        // the send ended.
        RunOnUi(() => IsPaymentOrderEmailBusy = false);
    }
}
/// <summary>
/// Keeps the current status text once a statement has been parsed, so returning to the module does
/// not wipe the last result.
/// </summary>
public void PrepareBankStatementModule()
        {
            BankStatementStatusText = _lastBankStatementParse is null
                ? "Alege un extras PDF pentru analiză și validare."
                : BankStatementStatusText;
        }

/// <summary>
/// The list and selection are cleared first, so accounts from a previously chosen company never
/// stay visible. The catalog read runs on the thread pool, and ConfigureAwait(true) brings
/// execution back to the UI context before the observable collection is changed.
/// </summary>
private async void RefreshBankAccounts5121()
        {
            if (BankAccounts5121 is null) return;
            BankAccounts5121.Clear();
            SelectedBankAccount = null;
            var db = GetSelectedDbPathQuiet();
            // This early return skips the command refresh at the end, so pick and import
            // availability is not re-evaluated when no company is selected.
            if (string.IsNullOrEmpty(db))
            {
                BankStatementStatusText = "Alege o firmă pentru a încărca conturile 5121.";
                return;
            }

            try
            {
                var list = await Task.Run(() => BankAccountCatalog.Load5121(db)).ConfigureAwait(true);
                foreach (var it in list) BankAccounts5121.Add(it);
                // An account is selected automatically only when exactly one exists; with several,
                // the user must choose.
                if (list.Count == 1) SelectedBankAccount = BankAccounts5121[0];
                BankStatementStatusText = list.Count == 0
                    ? "Nu există conturi 5121 în CONTURI pentru firma selectată."
                    : list.Count + " cont(uri) 5121 găsite.";
            }
            catch (Exception ex)
            {
                BankStatementStatusText = "Nu s-au putut citi conturile 5121: " + ex.Message;
            }
            (PickBankStatementCommand as RelayCommand)?.RaiseCanExecuteChanged();
            (ImportBankStatementCommand as RelayCommand)?.RaiseCanExecuteChanged();
        }

/// <summary>
/// Can be called from background work, for example as the progress callback passed to the import
/// service. In that case it re-queues itself on the dispatcher and appends the text only on the UI
/// thread. Blank messages are dropped.
/// </summary>
private void BankStatementLog(string msg)
        {
            if (string.IsNullOrWhiteSpace(msg)) return;
            if (_dispatcherQueue is not null && !_dispatcherQueue.HasThreadAccess)
            {
                _dispatcherQueue.TryEnqueue(() => BankStatementLog(msg));
                return;
            }
            BankStatementLogText += msg + Environment.NewLine;
        }

/// <summary>
/// Tries a null password first. On each password-required exception it prompts and retries, until
/// the parse succeeds, the user cancels (returns null) or some other exception escapes. Without a
/// prompt delegate the exception is rethrown. The busy flag is reset only on the password path, not
/// after a successful parse.
/// </summary>
private async Task<BankStatementParseResult?> ParseStatementWithPasswordAsync(string path)
        {
            string? password = null;
            var passwordWasRequested = false;
            while (true)
            {
                try
                {
                    IsBankStatementBusy = true;
                    return await Task.Run(() => ReferenceBankStatementParser.Parse(path, password)).ConfigureAwait(true);
                }
                catch (BankStatementPasswordRequiredException)
                {
                    IsBankStatementBusy = false;
                    if (AskBankStatementPasswordAsync is null) throw;

                    // The first prompt is shown without a warning, and every later one means the
                    // previous password was rejected.
                    if (passwordWasRequested)
                        AppToastService.ShowWarning("Parolă incorectă. Verifică parola și încearcă din nou.");

                    var (accepted, entered) = await AskBankStatementPasswordAsync().ConfigureAwait(true);
                    if (!accepted) return null;
                    // A null entry becomes an empty string, so a confirmed prompt always leads to
                    // another attempt with a non-null password.
                    password = entered ?? "";
                    passwordWasRequested = true;
                }
            }
        }

/// <summary>
/// Replaces all statement state with a new parse: the lines and day groups are rebuilt, the header
/// and balance texts are filled with fallbacks for missing values, a summary is logged, and
/// selection handling runs once at the end.
/// </summary>
private void ApplyParsedStatement(BankStatementParseResult parsed)
        {
            BankStatementLines.Clear();
            ClearBankStatementGroups();
            _lastBankStatementParse = parsed;
            // Import only works when pending rows exist, so dropping them here stops rows prepared
            // for a previous statement from being imported against this one.
            _pendingBankStatementRows = null;
            BankStatementJsonPath = "";
            BankStatementBankName = parsed.BankName ?? "Necunoscută";
            BankStatementIban = parsed.Iban ?? "";
            BankStatementOwnerText = string.IsNullOrWhiteSpace(parsed.AccountOwner)
                ? "Neidentificat în PDF"
                : parsed.AccountOwner;
            // A period is shown only when both the start and end dates were read. A single date on
            // its own is reported as not identified.
            BankStatementPeriodText = parsed.StatementStart.HasValue && parsed.StatementEnd.HasValue
                ? parsed.StatementStart.Value.ToString("dd.MM.yyyy") + " – " + parsed.StatementEnd.Value.ToString("dd.MM.yyyy")
                : "Neidentificată";
            // A missing currency is shown as RON.
            BankStatementCurrencyText = string.IsNullOrWhiteSpace(parsed.Currency) ? "RON" : parsed.Currency;
            BankStatementDateText = parsed.StatementDate.HasValue
                ? parsed.StatementDate.Value.ToString("dd.MM.yyyy")
                : "—";
            BankStatementNumberText = string.IsNullOrWhiteSpace(parsed.StatementNumber) ? "—" : parsed.StatementNumber;
            BankStatementExtrasAccountText = string.IsNullOrWhiteSpace(parsed.StatementAccount) ? "—" : parsed.StatementAccount;
            BankStatementOpeningText = parsed.OpeningBalance.HasValue
                ? BankStatementMapper.FormatRo(parsed.OpeningBalance.Value)
                : "—";
            BankStatementClosingPdfText = parsed.ClosingBalancePdf.HasValue
                ? BankStatementMapper.FormatRo(parsed.ClosingBalancePdf.Value)
                : "—";
            BankStatementClosingCalcText = BankStatementMapper.FormatRo(parsed.ClosingBalanceCalculated);

            HasBankCreditLineStatements = parsed.HasCreditLineStatements;
            // The counts and the debit and credit totals are summed across all detected
            // credit-line contracts into one summary line.
            if (parsed.HasCreditLineStatements)
            {
                var totalLines = parsed.CreditLineStatements.Sum(item => item.Lines.Count);
                var totalDebit = parsed.CreditLineStatements.Sum(item => item.TotalDebit);
                var totalCredit = parsed.CreditLineStatements.Sum(item => item.TotalCredit);
                BankCreditLineInfoText = parsed.CreditLineStatements.Count +
                    " contracte detectate · " + totalLines + " operațiuni · " +
                    "Rambursare/Debit " + BankStatementMapper.FormatRo(totalDebit) + " · " +
                    "Acordare/Credit " + BankStatementMapper.FormatRo(totalCredit) +
                    ". Paginile contractelor sunt exportate separat de extrasul contului curent.";
            }
            else BankCreditLineInfoText = "Nu au fost detectate extrase pentru linii de credit.";

            foreach (var line in parsed.Lines)
                BankStatementLines.Add(line);

            // Quiet mode stops each new group's selection events from triggering a full remap
            // during construction. One remap or totals refresh runs after the loop instead.
            _bankStatementSelectionQuiet = true;
            // Groups are ordered by calendar day, ascending. Within a group, lines keep the order
            // in which the parser returned them.
            foreach (var g in parsed.Lines.GroupBy(l => l.Date.Date).OrderBy(x => x.Key))
            {
                var group = new BankStatementDayGroup(g.Key, g);
                group.SelectionChanged += OnBankStatementGroupSelectionChanged;
                BankStatementDayGroups.Add(group);
            }
            _bankStatementSelectionQuiet = false;

            BankStatementLog("Bancă identificată: " + BankStatementBankName +
                             (string.IsNullOrEmpty(parsed.Iban) ? "" : " · IBAN " + parsed.Iban));
            BankStatementLog("Extras nr. " + BankStatementNumberText +
                             " din " + BankStatementDateText +
                             " · cont extras " + BankStatementExtrasAccountText);
            BankStatementLog("Tranzacții: " + parsed.Lines.Count + " · zile: " + BankStatementDayGroups.Count);
            BankStatementLog("Sold anterior " + BankStatementOpeningText +
                             " · Sold final extras " + BankStatementClosingPdfText +
                             " · Sold final calculat " + BankStatementClosingCalcText);
            BankStatementLog("Total citit — Debit " + BankStatementMapper.FormatRo(parsed.ParsedTotalDebit) +
                             " · Credit " + BankStatementMapper.FormatRo(parsed.ParsedTotalCredit));
            if (parsed.PdfTotalDebit is not null || parsed.PdfTotalCredit is not null)
                BankStatementLog("Total PDF — Debit " +
                                 (parsed.PdfTotalDebit.HasValue ? BankStatementMapper.FormatRo(parsed.PdfTotalDebit.Value) : "—") +
                                 " · Credit " +
                                 (parsed.PdfTotalCredit.HasValue ? BankStatementMapper.FormatRo(parsed.PdfTotalCredit.Value) : "—"));

            // With no lines there is nothing to select, so only the totals panel is refreshed and
            // the export commands are left as they were.
            if (parsed.Lines.Count == 0)
            {
                BankStatementStatusText = "Nu s-au recunoscut mișcări în PDF. Verifică formatul extrasului.";
                RefreshBankStatementTotalsUi();
            }
            else
            {
                RemapBankStatementFromSelection();
                RaiseBankStatementExportCommands();
                (SelectAllBankStatementCommand as RelayCommand)?.RaiseCanExecuteChanged();
                (ClearBankStatementSelectionCommand as RelayCommand)?.RaiseCanExecuteChanged();
            }
        }

/// <summary>
/// Handlers are detached before clearing, so discarded groups stop calling back into this view
/// model.
/// </summary>
private void ClearBankStatementGroups()
        {
            if (BankStatementDayGroups is null) return;
            foreach (var g in BankStatementDayGroups)
                g.SelectionChanged -= OnBankStatementGroupSelectionChanged;
            BankStatementDayGroups.Clear();
        }

/// <summary>
/// Ignores events raised during bulk select or clear, or while groups are being built, because
/// those paths remap once themselves.
/// </summary>
private void OnBankStatementGroupSelectionChanged(object? sender, EventArgs e)
        {
            if (_bankStatementSelectionQuiet) return;
            RemapBankStatementFromSelection();
        }

/// <summary>
/// Sets every group to selected with per-group events suppressed, then recomputes once instead of
/// once per group.
/// </summary>
private void SelectAllBankStatementLines()
        {
            _bankStatementSelectionQuiet = true;
            foreach (var g in BankStatementDayGroups)
                g.IsAllSelected = true;
            _bankStatementSelectionQuiet = false;
            RemapBankStatementFromSelection();
        }

private void ClearBankStatementSelection()
        {
            _bankStatementSelectionQuiet = true;
            foreach (var g in BankStatementDayGroups)
                g.IsAllSelected = false;
            _bankStatementSelectionQuiet = false;
            RemapBankStatementFromSelection();
        }

/// <summary>
/// Only lines that are both ticked and importable are returned, as their underlying Source objects.
/// The result is empty when no groups exist.
/// </summary>
private List<BankStatementLine> GetSelectedBankStatementLines()
        {
            var selected = new List<BankStatementLine>();
            if (BankStatementDayGroups is null) return selected;
            foreach (var g in BankStatementDayGroups)
                foreach (var line in g.Lines)
                    if (line.IsSelected && line.CanImport)
                        selected.Add(line.Source);
            return selected;
        }

/// <summary>
/// Totals are refreshed first, and the export commands are re-queried on every path. Whether export
/// is allowed is decided by reconciling the selection alone, not the whole statement.
/// </summary>
private void RemapBankStatementFromSelection()
        {
            RefreshBankStatementTotalsUi();

            if (_lastBankStatementParse is null)
            {
                RaiseBankStatementExportCommands();
                return;
            }

            var selected = GetSelectedBankStatementLines();
            // The rows to import follow the selection, posted on the chosen 5121 account.
            _pendingBankStatementRows = selected.Count == 0 || SelectedBankAccount is null
                ? null
                : BankStatementMapper.Map(_lastBankStatementParse, SelectedBankAccount, selected).Rows;
            if (selected.Count == 0)
            {
                BankStatementStatusText = "Bifează tranzacțiile pe care vrei să le exporți.";
                RaiseBankStatementExportCommands();
                return;
            }

            // ValidationPassed is read from a reduced copy holding only the selected lines, with
            // totals and calculated closing balance recomputed for that subset.
            var selectedData = BuildSelectedBankStatement(_lastBankStatementParse, selected);
            BankStatementStatusText = selectedData.ValidationPassed
                ? selected.Count + " tranzacții · selecție reconciliată · export permis."
                : selected.Count + " tranzacții · selecția nu este reconciliată · export blocat.";
            RaiseBankStatementExportCommands();
        }

private bool CanExportBankStatementMt940()
        {
            if (IsBankStatementBusy || _lastBankStatementParse is null) return false;
            var selected = GetSelectedBankStatementLines();
            // Export is allowed when the selection reconciles or the force flag is set. The
            // selected copy is rebuilt each time the command's availability is queried.
            return selected.Count > 0 && (BuildSelectedBankStatement(_lastBankStatementParse, selected).ValidationPassed || ForceBankStatementExport);
        }

private bool CanExportBankCreditLineMt940()
        {
            return !IsBankStatementBusy && _lastBankStatementParse is not null && ValidateCreditLineStatements(_lastBankStatementParse);
        }

/// <summary>
/// Requires RON, at least one credit-line statement, and for each contract a number and at least
/// one line. Each line needs a non-default date and exactly one positive side. For example, Debit
/// 100 with Credit 0 passes, while 0/0 or 100/50 fails because of the XOR.
/// </summary>
private static bool ValidateCreditLineStatements(BankStatementParseResult data)
        {
            if (data is null || !data.HasCreditLineStatements || !string.Equals(data.Currency, "RON", StringComparison.OrdinalIgnoreCase))
                return false;
            return data.CreditLineStatements.All(item =>
                !string.IsNullOrWhiteSpace(item.ContractNumber) &&
                item.Lines.Count > 0 &&
                item.Lines.All(line => line.Date != default && (line.Debit > 0 ^ line.Credit > 0)));
        }

private void RaiseBankStatementExportCommands()
        {
            (ExportBankStatementMt940Command as RelayCommand)?.RaiseCanExecuteChanged();
            (ExportBankCreditLineMt940Command as RelayCommand)?.RaiseCanExecuteChanged();
            (ExportBankStatementJsonCommand as RelayCommand)?.RaiseCanExecuteChanged();
            (ImportBankStatementCommand as RelayCommand)?.RaiseCanExecuteChanged();
        }

/// <summary>
/// Header fields and PDF totals are taken from the source. The lines list is new, but the line
/// objects and the CreditLineStatements collection are shared with the source.
/// </summary>
private static BankStatementParseResult BuildSelectedBankStatement(BankStatementParseResult source, List<BankStatementLine> lines)
        {
            var copy = new BankStatementParseResult
            {
                BankName = source.BankName,
                Iban = source.Iban,
                StatementAccount = source.StatementAccount,
                StatementNumber = source.StatementNumber,
                StatementDate = source.StatementDate,
                StatementStart = source.StatementStart,
                StatementEnd = source.StatementEnd,
                AccountOwner = source.AccountOwner,
                Currency = source.Currency,
                SourcePdf = source.SourcePdf,
                OpeningBalance = source.OpeningBalance,
                ClosingBalancePdf = source.ClosingBalancePdf,
                PdfTotalDebit = source.PdfTotalDebit,
                PdfTotalCredit = source.PdfTotalCredit,
                Lines = new List<BankStatementLine>(lines),
                CreditLineStatements = source.CreditLineStatements
            };
            copy.ParsedTotalDebit = decimal.Round(lines.Sum(line => line.Debit), 2);
            copy.ParsedTotalCredit = decimal.Round(lines.Sum(line => line.Credit), 2);
            // A missing opening balance counts as 0. Opening 1000.00, debit 250.50 and credit
            // 100.00 give a calculated closing balance of 849.50.
            copy.ClosingBalanceCalculated = decimal.Round((copy.OpeningBalance ?? 0m) - copy.ParsedTotalDebit + copy.ParsedTotalCredit, 2);
            return copy;
        }

/// <summary>
/// The selected count and totals are always shown. The PDF-versus-read comparison and the mismatch
/// flag need a parse; without one they show placeholders and the flag is cleared.
/// </summary>
private void RefreshBankStatementTotalsUi()
        {
            var d = _lastBankStatementParse;
            var selected = GetSelectedBankStatementLines();
            var selectedDebit = decimal.Round(selected.Sum(l => l.Debit), 2);
            var selectedCredit = decimal.Round(selected.Sum(l => l.Credit), 2);
            var selectedCount = selected.Count;
            // The total counts every parsed line, while the selected count includes only
            // importable lines. If any line cannot be imported, the counts differ even when every
            // line is ticked.
            var totalCount = BankStatementLines?.Count ?? 0;

            BankStatementSelectedCountText = selectedCount + " / " + totalCount + " selectate";
            BankStatementSelectedDebitText = BankStatementMapper.FormatRo(selectedDebit);
            BankStatementSelectedCreditText = BankStatementMapper.FormatRo(selectedCredit);

            if (d is null)
            {
                BankStatementPdfDebitText = "—";
                BankStatementPdfCreditText = "—";
                BankStatementReadDebitText = "—";
                BankStatementReadCreditText = "—";
                BankStatementTotalsStatusText = "Încarcă un extras PDF pentru verificarea totalurilor.";
                BankStatementTotalsMismatch = false;
                return;
            }

            BankStatementPdfDebitText = d.PdfTotalDebit.HasValue ? BankStatementMapper.FormatRo(d.PdfTotalDebit.Value) : "n/a";
            BankStatementPdfCreditText = d.PdfTotalCredit.HasValue ? BankStatementMapper.FormatRo(d.PdfTotalCredit.Value) : "n/a";
            BankStatementReadDebitText = BankStatementMapper.FormatRo(d.ParsedTotalDebit);
            BankStatementReadCreditText = BankStatementMapper.FormatRo(d.ParsedTotalCredit);
            BankStatementTotalsStatusText = BankStatementMapper.BuildTotalsStatus(d, selectedDebit, selectedCredit);

            var bad = !d.ValidationPassed;
            var pdfTotalsMismatch = d.HasPdfTotals &&
                               (d.PdfTotalDebit.HasValue && !BankStatementParseResult.MoneyClose(d.PdfTotalDebit.Value, selectedDebit) ||
                                d.PdfTotalCredit.HasValue && !BankStatementParseResult.MoneyClose(d.PdfTotalCredit.Value, selectedCredit));
            // Totals are expected to differ from the PDF when only part of the statement is
            // selected, so a count mismatch suppresses the total-mismatch warning.
            var countMismatch = selectedCount != totalCount;
            // && binds tighter than ||. With 10 of 10 lines selected and a PDF debit of 500.00
            // against 499.00 selected, the flag is set. With 9 of 10 selected it is not.
            bad = bad || pdfTotalsMismatch && !countMismatch;
            // A closing balance that was read from the PDF but does not match the calculated one
            // always sets the flag.
            if (d.ClosingBalancePdf.HasValue && !d.ClosingBalanceMatch) bad = true;
            BankStatementTotalsMismatch = bad;
        }

/// <summary>
/// Imports _pendingBankStatementRows, not the current selection. The selection and totals are only
/// written to the log before the confirmation. The rows are captured in a local before the
/// thread-pool call, and the service reports progress through BankStatementLog, which moves each
/// message onto the UI thread.
/// </summary>
private async void ImportBankStatementAsync()
        {
            if (!CanOperate() || _pendingBankStatementRows is null || _pendingBankStatementRows.Count == 0) return;
            var db = GetSelectedDbPath();
            if (db is null) return;
            if (SelectedBankAccount is null)
            {
                AppToastService.ShowWarning("Selectează contul 5121.");
                return;
            }

            var selected = GetSelectedBankStatementLines();
            BankStatementLog("Import selectat: " + selected.Count + " tranzacții · Debit " + BankStatementSelectedDebitText + " · Credit " + BankStatementSelectedCreditText);
            BankStatementLog(BankStatementTotalsStatusText);

            if (!ConfirmOperation(
                    "Import extras bancă",
                    "IMPORT",
                    "JURNAL BANCĂ (REGISTRU 5121)",
                    System.IO.Path.GetFileName(BankStatementJsonPath))) return;

            try
            {
                IsBankStatementBusy = true;
                SetWorking("Import extras bancă");
                var rows = _pendingBankStatementRows;
                await Task.Run(() => ImportJurnalBancaService.ImportFromRows(
                    db, rows!, BankStatementLog)).ConfigureAwait(true);
                SetDone("Import extras bancă", null);
                BankStatementLog("Import extras OK în REGISTRU.");
                if (_settingsNotifyOnActionComplete)
                    AppToastService.ShowSuccess("Extras importat în jurnalul bancă.");
            }
            catch (Exception ex)
            {
                SetError("Import extras bancă", ex);
                BankStatementLog("Import eșuat: " + ex.Message);
            }
            finally
            {
                // Runs after both success and failure, so the busy flag is cleared and the licence
                // and module counts are refreshed whatever the import outcome.
                IsBankStatementBusy = false;
                RefreshLicense();
                RefreshModuleCountsAsync();
            }
        }

/// <summary>
/// Three cases: inactive; active with 5 days or fewer left (this includes 0 or negative values);
/// otherwise active. For example, 5 days gives the expiry warning and 6 gives the normal active
/// text.
/// </summary>
private void UpdateSettingsLicenseHint()
        {
            var lic = _lic?.State;
            if (lic is null)
            {
                SettingsLicenseHintText = "Stare licență indisponibilă.";
                return;
            }

            var expiry = LicensingService.FormatDate(lic.ExpiryDate);
            var days = lic.DaysLeft;
            if (!lic.Active)
                SettingsLicenseHintText = "Licență inactivă · " + (string.IsNullOrWhiteSpace(lic.Reason) ? "expirată / blocată" : lic.Reason);
            else if (days <= 5)
                SettingsLicenseHintText = "Licența expiră în " + days + " zi(le) (" + expiry + "). Sursă: " + lic.Source + ".";
            else
                SettingsLicenseHintText = "Licență activă până la " + expiry + " (" + days + " zile, sursă " + lic.Source + ").";
        }

/// <summary>
/// The licence toast uses the same threshold as the settings hint. The backup scan counts companies
/// without an archived backup, and any scan failure is swallowed so startup continues. The update
/// check runs whatever the notification settings are.
/// </summary>
public void EvaluateStartupNotifications()
        {
            if (_settingsNotifyLicenseExpiringSoon && _lic?.State is { } lic)
            {
                if (!lic.Active)
                    AppToastService.ShowWarning("Licența este inactivă. Activează un cod din modulul Licență.");
                else if (lic.DaysLeft <= 5)
                    AppToastService.ShowWarning("Licența expiră în " + lic.DaysLeft + " zi(le) (" + LicensingService.FormatDate(lic.ExpiryDate) + ").");
            }

            if (_settingsNotifyMissingBackup && Companies.Count > 0)
            {
                try
                {
                    var status = BackupService.ScanStatus(SagaRootPath, Companies);
                    var missing = status.Count(s => !s.HasBackup);
                    if (missing > 0)
                        AppToastService.ShowWarning(missing + " firmă/firme nu au backup în Backup_Arhive. Deschide modulul Backup pentru a le proteja.");
                }
                catch { /* best-effort */ }
            }

            CheckForUpdatesOnStartupAsync(true);
        }
    }
}
