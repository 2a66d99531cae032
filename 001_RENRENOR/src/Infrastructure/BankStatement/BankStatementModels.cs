/*
 * Models a parsed bank statement and the selection state used to import it. BankStatementLine
 * holds one parsed movement and derives its direction, amount and display texts;
 * BankStatementSelectableLine wraps it with a checkbox flag, and BankStatementDayGroup collects
 * those wrappers for one day, subscribing to each one's SelectionChanged to refresh its select-all
 * state and selected totals. BankStatementParseResult carries header data, totals and balances and
 * derives the validation checks from them, while BankStatementImportFile holds the values and
 * journal rows to write out. BankAccountCatalog reads ledger accounts starting with 5121 from an
 * embedded Firebird database.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;

namespace RENRENOR.Infrastructure.BankStatement;

/// <summary>
/// Rând de extras bancar.
/// </summary>
public sealed class BankStatementLine
{
    public DateTime Date { get; set; }
    public decimal Debit { get; set; }
    public decimal Credit { get; set; }
    public string Description { get; set; } = "";
    public string Reference { get; set; } = "";

    /// <summary>
    /// Credit only gives "Incasare", debit only gives "Plata", both positive gives "Mixt", and
    /// anything else, such as both zero or a negative side with nothing positive opposite it, gives
    /// "—"; for example Debit 0 and Credit 150 gives "Incasare".
    /// </summary>
    public string Direction =>
        Credit > 0m && Debit <= 0m ? "Incasare" :
        Debit > 0m && Credit <= 0m ? "Plata" :
        Credit > 0m && Debit > 0m ? "Mixt" : "—";

    /// <summary>
    /// Compares against the exact codes produced by Direction, so the two properties must change
    /// together.
    /// </summary>
    public string DirectionText => Direction == "Incasare" ? "Încasare" : Direction == "Plata" ? "Plată" : Direction == "Mixt" ? "Mixt" : "—";
    /// <summary>
    /// Adds both sides rather than netting them, so a mixed line with Debit 10 and Credit 5 shows
    /// 15.
    /// </summary>
    public decimal Amount => Debit + Credit;
    /// <summary>
    /// Invariant culture always gives a dot separator and no grouping, so 1234.5 becomes "1234.50".
    /// </summary>
    public string AmountText => Amount.ToString("0.00", CultureInfo.InvariantCulture);
    public string DebitText => Debit.ToString("0.00", CultureInfo.InvariantCulture);
    public string CreditText => Credit.ToString("0.00", CultureInfo.InvariantCulture);
    public string DateText => Date.ToString("dd.MM.yyyy");
    /// <summary>
    /// A line with both sides zero cannot be imported and also starts unselected.
    /// </summary>
    public bool CanImport => Debit > 0m || Credit > 0m;
}

/// <summary>
/// Linie extras cu checkbox pentru import.
/// </summary>
public sealed class BankStatementSelectableLine : INotifyPropertyChanged
{
    private bool _isSelected;

    public event PropertyChangedEventHandler? PropertyChanged;
    public event EventHandler? SelectionChanged;

    private void OnPropertyChanged([CallerMemberName] string? name = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

    public BankStatementSelectableLine(BankStatementLine source)
    {
        Source = source ?? throw new ArgumentNullException(nameof(source));
        // Sets the field directly, so no change events fire during construction.
        _isSelected = source.CanImport;
    }

    public BankStatementLine Source { get; }
    public DateTime Date => Source.Date;
    public string DateText => Source.DateText;
    public string Description => Source.Description;
    public string DirectionText => Source.DirectionText;
    public string DebitText => Source.DebitText;
    public string CreditText => Source.CreditText;
    public decimal Debit => Source.Debit;
    public decimal Credit => Source.Credit;
    public bool CanImport => Source.CanImport;

    public bool IsSelected
    {
        get => _isSelected;
        set
        {
            // The equality guard keeps repeated assignments, such as a select-all over already
            // checked lines, from raising events.
            if (_isSelected == value) return;
            _isSelected = value;
            OnPropertyChanged();
            // The day group subscribes to this event to recompute its selection totals.
            SelectionChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}

/// <summary>
/// Grup extras per zi cu select-all și totaluri selectate.
/// </summary>
public sealed class BankStatementDayGroup : INotifyPropertyChanged
{
    /// <summary>
    /// True while IsAllSelected is assigning every line, so per-line events don't trigger one round
    /// of notifications per line.
    /// </summary>
    private bool _batch;

    public event PropertyChangedEventHandler? PropertyChanged;
    public event EventHandler? SelectionChanged;

    private void OnPropertyChanged([CallerMemberName] string? name = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

    public BankStatementDayGroup(DateTime date, IEnumerable<BankStatementLine> lines)
    {
        // Normalized to midnight so the group date has no time part.
        Date = date.Date;
        Lines = new System.Collections.ObjectModel.ObservableCollection<BankStatementSelectableLine>();
        // A null sequence yields an empty group rather than an exception.
        foreach (var line in lines ?? Array.Empty<BankStatementLine>())
        {
            var row = new BankStatementSelectableLine(line);
            row.SelectionChanged += OnLineSelectionChanged;
            Lines.Add(row);
        }
    }

    public DateTime Date { get; }
    public string DateText => Date.ToString("dd.MM.yyyy");
    public System.Collections.ObjectModel.ObservableCollection<BankStatementSelectableLine> Lines { get; }
    public int Count => Lines.Count;
    /// <summary>
    /// Computed on each read, e.g. one line gives "… · 1 tranzacție" and three give "… · 3
    /// tranzacții".
    /// </summary>
    public string HeaderText => DateText + "  ·  " + Count.ToString(CultureInfo.InvariantCulture) + (Count == 1 ? " tranzacție" : " tranzacții");
    /// <summary>
    /// DebitSum and CreditSum cover every line; the Selected sums below count only checked lines.
    /// </summary>
    public decimal DebitSum => Lines.Sum(l => l.Debit);
    public decimal CreditSum => Lines.Sum(l => l.Credit);
    public decimal SelectedDebitSum => Lines.Where(l => l.IsSelected).Sum(l => l.Debit);
    public decimal SelectedCreditSum => Lines.Where(l => l.IsSelected).Sum(l => l.Credit);
    /// <summary>
    /// Uses ro-RO grouping and comma decimals, unlike the invariant per-line texts.
    /// </summary>
    public string TotalsText => "Debit " + DebitSum.ToString("N2", CultureInfo.GetCultureInfo("ro-RO")) + "   Credit " + CreditSum.ToString("N2", CultureInfo.GetCultureInfo("ro-RO"));

    public bool IsAllSelected
    {
        // An empty group reports false, so its select-all box stays unchecked.
        get => Lines.Count > 0 && Lines.All(l => l.IsSelected);
        set
        {
            _batch = true;
            // Applies the value to every line, including lines whose CanImport is false.
            foreach (var line in Lines) line.IsSelected = value;
            _batch = false;
            // Notifications are raised once after the loop, even when no line actually changed.
            NotifySelection();
            SelectionChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Forwards one line's change as a group-level change unless a select-all is in progress.
    /// </summary>
    private void OnLineSelectionChanged(object? sender, EventArgs e)
    {
        if (_batch) return;
        NotifySelection();
        SelectionChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// The derived properties are computed rather than stored, so bindings must be told explicitly
    /// to re-read them.
    /// </summary>
    private void NotifySelection()
    {
        OnPropertyChanged(nameof(IsAllSelected));
        OnPropertyChanged(nameof(SelectedDebitSum));
        OnPropertyChanged(nameof(SelectedCreditSum));
        OnPropertyChanged(nameof(TotalsText));
    }
}

public sealed class BankStatementParseResult
{
    public string BankName { get; set; } = "Necunoscută";
    public string Iban { get; set; } = "";
    /// <summary>IBAN-ul extrasului de card / operațiuni.</summary>
    public string StatementAccount { get; set; } = "";
    public string StatementNumber { get; set; } = "";
    /// <summary>Proprietarul contului din extras.</summary>
    public string AccountOwner { get; set; } = "";
    public DateTime? StatementDate { get; set; }
    public DateTime? StatementStart { get; set; }
    public DateTime? StatementEnd { get; set; }
    public string Currency { get; set; } = "RON";
    public List<BankStatementLine> Lines { get; set; } = new();
    public List<BankCreditLineStatement> CreditLineStatements { get; set; } = new();
    /// <summary>
    /// True only when at least one credit-line section has a line.
    /// </summary>
    public bool HasCreditLineStatements => CreditLineStatements != null && CreditLineStatements.Any(item => item.Lines != null && item.Lines.Count > 0);
    public decimal? PdfTotalDebit { get; set; }
    public decimal? PdfTotalCredit { get; set; }
    public decimal ParsedTotalDebit { get; set; }
    public decimal ParsedTotalCredit { get; set; }
    /// <summary>Solduri oficiale din antetul extrasului.</summary>
    public decimal? OpeningBalance { get; set; }
    public decimal? ClosingBalancePdf { get; set; }
    public decimal ClosingBalanceCalculated { get; set; }
    public string SourcePdf { get; set; } = "";

    public bool HasPdfTotals => PdfTotalDebit != null || PdfTotalCredit != null;
    /// <summary>
    /// Same value as NetMovementMatch.
    /// </summary>
    public bool TotalsMatch => NetMovementMatch;
    public bool HasAccount => !string.IsNullOrWhiteSpace(Iban);
    public bool HasTransactions => Lines != null && Lines.Count > 0;
    /// <summary>
    /// Requires both bounds and every line within them inclusively by day; no lines means false.
    /// </summary>
    public bool DateRangeMatch => HasTransactions && StatementStart is not null && StatementEnd is not null
        && Lines.All(line => line.Date.Date >= StatementStart.Value.Date && line.Date.Date <= StatementEnd.Value.Date);
    /// <summary>
    /// Compares net movement, debit minus credit, rather than each total, and needs both PDF totals
    /// present; e.g. PDF 1000/400 nets 600 and parsed 1000.01/400 nets 600.01, a difference of
    /// 0.01, so it matches.
    /// </summary>
    public bool NetMovementMatch => PdfTotalDebit is not null && PdfTotalCredit is not null &&
        MoneyClose((PdfTotalDebit ?? 0m) - (PdfTotalCredit ?? 0m), ParsedTotalDebit - ParsedTotalCredit);
    public bool ClosingBalanceMatch => ClosingBalancePdf is not null && MoneyClose(ClosingBalancePdf.Value, ClosingBalanceCalculated);
    /// <summary>
    /// A blank currency counts as RON.
    /// </summary>
    public bool IsRon => string.Equals(string.IsNullOrWhiteSpace(Currency) ? "RON" : Currency.Trim(), "RON", StringComparison.OrdinalIgnoreCase);
    /// <summary>
    /// DuplicateCount is not part of this check.
    /// </summary>
    public bool ValidationPassed => HasAccount && HasTransactions && DateRangeMatch && IsRon && NetMovementMatch && ClosingBalanceMatch;
    /// <summary>
    /// Counts groups of identical lines, not extra copies: three identical lines add 1.
    /// </summary>
    public int DuplicateCount => Lines == null ? 0 : Lines
        .GroupBy(line => new { Day = line.Date.Date, line.Debit, line.Credit, line.Description })
        .Count(group => group.Count() > 1);

    /// <summary>
    /// Tolerance below 0.015, so a 0.01 difference passes and 0.015 fails.
    /// </summary>
    public static bool MoneyClose(decimal a, decimal b) => Math.Abs(a - b) < 0.015m;
}

public sealed class BankCreditLineStatement
{
    public string ContractNumber { get; set; } = "";
    public string CreditType { get; set; } = "";
    public DateTime? GrantedDate { get; set; }
    public DateTime? MaturityDate { get; set; }
    public string AlternativeAccount { get; set; } = "";
    public string Currency { get; set; } = "RON";
    public List<BankStatementLine> Lines { get; set; } = new();
    /// <summary>
    /// Recomputed on each read; null Lines gives 0.
    /// </summary>
    public decimal TotalDebit => Lines?.Sum(line => line.Debit) ?? 0m;
    public decimal TotalCredit => Lines?.Sum(line => line.Credit) ?? 0m;
}

/// <summary>
/// Fișier de import pentru extrasul bancar.
/// </summary>
public sealed class BankStatementImportFile
{
    public string BankName { get; set; }
    public string Iban { get; set; }
    /// <summary>IBAN-ul extrasului de card / operațiuni.</summary>
    public string StatementAccount { get; set; }
    public string StatementNumber { get; set; }
    public DateTime? StatementDate { get; set; }
    public string Currency { get; set; }
    /// <summary>Cont contabil din CONTURI, unde se înregistrează extrasul.</summary>
    public string AccountCont { get; set; }
    public string AccountName { get; set; }
    public string SourcePdf { get; set; }
    public DateTime GeneratedAt { get; set; }
    /// <summary>Solduri oficiale din PDF.</summary>
    public decimal? OpeningBalance { get; set; }
    public decimal? ClosingBalancePdf { get; set; }
    public decimal ClosingBalanceCalculated { get; set; }
    /// <summary>
    /// Stored value rather than derived, so it must be set when the file is built.
    /// </summary>
    public bool ClosingBalanceMatch { get; set; }
    /// <summary>
    /// Non-nullable here, unlike the nullable PDF totals in the parse result.
    /// </summary>
    public decimal PdfTotalDebit { get; set; }
    public decimal PdfTotalCredit { get; set; }
    public decimal ReadTotalDebit { get; set; }
    public decimal ReadTotalCredit { get; set; }
    public decimal SelectedTotalDebit { get; set; }
    public decimal SelectedTotalCredit { get; set; }
    public bool TotalsMatch { get; set; }
    public List<BankJournalRow> Rows { get; set; } = new();
}

/// <summary>
/// Extrasul PDF este protejat cu parolă.
/// </summary>
public sealed class BankStatementPasswordRequiredException : Exception
{
    public BankStatementPasswordRequiredException() : base("Extrasul PDF este protejat cu parolă.") { }
}

public static class BankAccountCatalog
{
    public static List<BankAccountItem> Load5121(string dbPath)
    {
        var rows = new List<BankAccountItem>();
        // A blank or missing path returns an empty list instead of throwing.
        if (string.IsNullOrWhiteSpace(dbPath) || !System.IO.File.Exists(dbPath)) return rows;
        using var conn = FirebirdHelper.OpenEmbedded(dbPath);
        using var cmd = conn.CreateCommand();
        // Filters on the trimmed account code by prefix and sorts by the CONT column.
        cmd.CommandText = "SELECT TRIM(CONT) AS CONT, TRIM(DENUMIRE) AS DENUMIRE FROM CONTURI WHERE TRIM(CONT) STARTING WITH '5121' ORDER BY CONT";
        using var r = cmd.ExecuteReader();
        while (r.Read())
        {
            // "as string" turns a database null into an empty string, and rows with no account
            // code are skipped.
            var cont = (r["CONT"] as string ?? "").Trim();
            if (cont.Length == 0) continue;
            rows.Add(new BankAccountItem
            {
                Cont = cont,
                Denumire = (r["DENUMIRE"] as string ?? "").Trim(),
            });
        }
        return rows;
    }
}
