/*
 * Turns a parsed statement into an import file of journal rows. Each bank movement is posted
 * between the chosen bank account and the fixed clearing account "473". Map copies the header data
 * and totals, sums only the lines chosen for import, and calls CreateRow once for each nonzero
 * side of a line. WriteTempJson saves such a file under the temp folder and returns its path.
 * BuildTotalsStatus builds one Romanian status sentence from the parse checks and the chosen
 * totals, using FormatRo for the amounts.
 */
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace RENRENOR.Infrastructure.BankStatement;

public static class BankStatementMapper
{
    /// <summary>
    /// Every row from CreateRow has this account code on the side opposite the selected bank
    /// account.
    /// </summary>
    public const string TransitAccount = "473";
    public const string TransitName = "Decontari din operatii in curs de clarificare";

    /// <summary>
    /// selected limits the import to the lines the user ticked. When it is null, all parsed lines
    /// are used. An empty selection gives an import file with no rows and zero chosen totals.
    /// </summary>
    public static BankStatementImportFile Map(
        BankStatementParseResult parsed,
        BankAccountItem account,
        IList<BankStatementLine>? selected = null)
    {
        if (parsed == null)
        {
            throw new ArgumentNullException(nameof(parsed));
        }

        // The bank account code is trimmed and written into every row, so a blank code is rejected
        // before any work is done.
        if (account is null || string.IsNullOrWhiteSpace(account.Cont))
        {
            throw new InvalidOperationException("Selectează contul bancar 5121 în care imporți extrasul.");
        }

        // Fallback order is the explicit selection, then all parsed lines, then an empty list.
        // This way neither Sum nor the loop sees null.
        IList<BankStatementLine> rows = selected ?? parsed.Lines ?? new List<BankStatementLine>();
        // The sum is rounded after adding, with decimal.Round's default half-to-even rule. So a
        // sum of 100.125 is stored as 100.12.
        decimal selectedDebit = decimal.Round(rows.Sum(l => l.Debit), 2);
        decimal selectedCredit = decimal.Round(rows.Sum(l => l.Credit), 2);

        // PDF totals that are missing become 0 here, but the closing-balance fields keep their
        // nullability. GeneratedAt uses local time.
        BankStatementImportFile result = new()
        {
            BankName = parsed.BankName,
            Iban = parsed.Iban,
            StatementAccount = parsed.StatementAccount,
            StatementNumber = parsed.StatementNumber,
            StatementDate = parsed.StatementDate,
            Currency = parsed.Currency,
            AccountCont = account.Cont.Trim(),
            AccountName = account.Denumire,
            SourcePdf = parsed.SourcePdf,
            GeneratedAt = DateTime.Now,
            OpeningBalance = parsed.OpeningBalance,
            ClosingBalancePdf = parsed.ClosingBalancePdf,
            ClosingBalanceCalculated = parsed.ClosingBalanceCalculated,
            ClosingBalanceMatch = parsed.ClosingBalanceMatch,
            PdfTotalDebit = parsed.PdfTotalDebit ?? 0m,
            PdfTotalCredit = parsed.PdfTotalCredit ?? 0m,
            ReadTotalDebit = parsed.ParsedTotalDebit,
            ReadTotalCredit = parsed.ParsedTotalCredit,
            SelectedTotalDebit = selectedDebit,
            SelectedTotalCredit = selectedCredit,
            TotalsMatch = parsed.TotalsMatch
        };

        // An unknown currency defaults to "RON" for every row.
        string valuta = string.IsNullOrWhiteSpace(parsed.Currency) ? "RON" : parsed.Currency;
        // A line with both sides positive gives two rows, the receipt first and then the payment.
        // A line with both sides at zero gives no row.
        foreach (BankStatementLine line in rows)
        {
            if (line.Credit > 0m)
            {
                result.Rows.Add(CreateRow(line, line.Credit, account, incasare: true, valuta));
            }

            if (line.Debit > 0m)
            {
                result.Rows.Add(CreateRow(line, line.Debit, account, incasare: false, valuta));
            }
        }

        return result;
    }

    /// <summary>
    /// Creates an "RENRENOR" folder under the temp path if it is missing. It names the file by the
    /// local time to the second and returns the full path for the caller to open or pass on.
    /// </summary>
    public static string WriteTempJson(BankStatementImportFile file)
    {
        string dir = Path.Combine(Path.GetTempPath(), "RENRENOR");
        Directory.CreateDirectory(dir);
        string name = "extras-banca-" + DateTime.Now.ToString("yyyyMMdd-HHmmss") + ".json";
        string path = Path.Combine(dir, name);

        string json = JsonSerializer.Serialize(file, new JsonSerializerOptions { WriteIndented = true });
        File.WriteAllText(path, json);
        return path;
    }

    /// <summary>
    /// In "N2" with the ro-RO culture, the dot groups thousands and the comma marks decimals, so
    /// 1234.5 becomes "1.234,50".
    /// </summary>
    public static string FormatRo(decimal value) => value.ToString("N2", Ro);

    private static readonly CultureInfo Ro = CultureInfo.GetCultureInfo("ro-RO");

    /// <summary>
    /// Returns an empty string for a null parse result. Otherwise it gathers sentences in a fixed
    /// order and joins them with single spaces. Any problems are only reported as text; nothing
    /// here throws or blocks.
    /// </summary>
    public static string BuildTotalsStatus(BankStatementParseResult parsed, decimal selectedDebit, decimal selectedCredit)
    {
        if (parsed == null)
        {
            return "";
        }

        List<string> parts = new();

        // When the PDF has totals, the net movement is checked first. Only a mismatch prints the
        // debit and credit PDF-versus-read breakdown.
        if (parsed.HasPdfTotals)
        {
            if (parsed.NetMovementMatch)
            {
                parts.Add("Mișcarea netă debit-credit coincide cu PDF-ul.");
            }
            else
            {
                string dPdf = parsed.PdfTotalDebit.HasValue ? FormatRo(parsed.PdfTotalDebit.Value) : "—";
                string cPdf = parsed.PdfTotalCredit.HasValue ? FormatRo(parsed.PdfTotalCredit.Value) : "—";
                parts.Add("Diferență față de totalurile din PDF: debit PDF "
                    + dPdf + " vs citit " + FormatRo(parsed.ParsedTotalDebit)
                    + "; credit PDF " + cPdf + " vs citit " + FormatRo(parsed.ParsedTotalCredit) + ".");
            }
        }

        parts.Add(parsed.HasAccount ? "IBAN identificat." : "EROARE: IBAN neidentificat.");
        parts.Add(parsed.DateRangeMatch
            ? "Datele sunt în perioada extrasului."
            : "EROARE: perioada extrasului nu a putut fi validată.");
        parts.Add(parsed.IsRon
            ? "Moneda RON confirmată."
            : "EROARE: extrasul este în " + parsed.Currency + "; confirmarea explicită pentru valută nu este disponibilă în acest modul.");

        if (parsed.DuplicateCount > 0)
        {
            parts.Add("Avertisment: " + parsed.DuplicateCount + " tranzacții identice (nu au fost eliminate).");
        }

        if (!parsed.HasPdfTotals)
        {
            parts.Add("PDF-ul nu are un rând Total identificat. Totalurile sunt calculate din linii.");
        }

        // A side with no PDF total counts as matching, so only a side that the PDF states can
        // produce the "differs" message.
        bool debitSelMatchesPdf = !parsed.PdfTotalDebit.HasValue
            || BankStatementParseResult.MoneyClose(parsed.PdfTotalDebit.Value, selectedDebit);
        bool creditSelMatchesPdf = !parsed.PdfTotalCredit.HasValue
            || BankStatementParseResult.MoneyClose(parsed.PdfTotalCredit.Value, selectedCredit);

        // A mismatch against the chosen amounts is worded as expected when only some transactions
        // are ticked. Both the match and the mismatch message appear only when the PDF has totals.
        if (parsed.HasPdfTotals && (!debitSelMatchesPdf || !creditSelMatchesPdf))
        {
            parts.Add("Importul selectat diferă de totalul extrasului (normal dacă nu bifezi toate tranzacțiile).");
        }
        else if (parsed.HasPdfTotals)
        {
            parts.Add("Sumele selectate pentru import coincid cu totalurile din extras.");
        }

        // The closing balance line appears only when the PDF gave one. The formula in the text
        // shows how the calculated value is built.
        if (parsed.ClosingBalancePdf.HasValue)
        {
            if (parsed.ClosingBalanceMatch)
            {
                parts.Add("Sold final CONT calculat " + FormatRo(parsed.ClosingBalanceCalculated) + " = extras.");
            }
            else
            {
                parts.Add("Sold final CONT extras " + FormatRo(parsed.ClosingBalancePdf.Value)
                    + " ≠ calculat " + FormatRo(parsed.ClosingBalanceCalculated)
                    + " (sold anterior − debit + credit).");
            }
        }

        return string.Join(" ", parts);
    }

    /// <summary>
    /// A receipt debits the bank account and credits 473, and a payment does the reverse. For
    /// example, a 250 credit on account "5121" becomes D 5121 / C 473 for 250.00. The amount is
    /// rounded to two places, rate, foreign amount and VAT are zero, and TIP and SURSA are
    /// constant.
    /// </summary>
    private static BankJournalRow CreateRow(BankStatementLine line, decimal amount, BankAccountItem account, bool incasare, string valuta)
    {
        BankJournalRow row = new()
        {
            DATA = line.Date.Date,
            SUMA = decimal.Round(amount, 2),
            EXPLICATIE = line.Description,
            COD_VALUTA = string.IsNullOrWhiteSpace(valuta) ? "RON" : valuta,
            CURS = 0m,
            SUMA_VAL = 0m,
            TVA = 0m,
            TIP = "l",
            SURSA = "EXTRAS"
        };

        if (incasare)
        {
            row.CONT_D = account.Cont.Trim();
            row.CONT_D_NAME = account.Denumire;
            row.CONT_C = TransitAccount;
            row.CONT_C_NAME = TransitName;
        }
        else
        {
            row.CONT_D = TransitAccount;
            row.CONT_D_NAME = TransitName;
            row.CONT_C = account.Cont.Trim();
            row.CONT_C_NAME = account.Denumire;
        }

        return row;
    }
}
