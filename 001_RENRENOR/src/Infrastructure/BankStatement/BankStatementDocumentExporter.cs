/*
 * Turns one parsed bank statement into four text outputs: a short MT940 block, an indented JSON
 * document, a report on credit-line sections, and the main validation report. Every method is
 * static and only reads the BankStatementParseResult it is given. Amounts are written with the
 * invariant culture and two decimals, so the output does not change with the machine's locale.
 * MT940 and JSON decide a line's direction the same way: a positive Debit makes it a debit, and
 * anything else is a credit.
 */
using System.Globalization;
using System.Text;
using System.Text.Json;

namespace RENRENOR.Infrastructure.BankStatement;

public static class BankStatementDocumentExporter
{
    /// <summary>
    /// Writes a ":940:" header, the statement reference (:20:), the account (:25:, the statement
    /// account, else the IBAN) and the opening balance (:60F:), then two CRLF-terminated lines for
    /// each statement line: a ":61:" movement tag and the description under ":86:", and last the
    /// closing balance (:62F:) as opening minus debits plus credits of the lines written. The date
    /// pattern "yyMMddMMdd" prints the value date followed by the entry date (month and day), both
    /// taken from the same Date.
    /// </summary>
    public static string BuildMt940(BankStatementParseResult data)
    {
        StringBuilder sb = new(":940:\r\n");
        decimal balance = data.OpeningBalance ?? 0m;
        sb.Append(":20:").Append(string.IsNullOrWhiteSpace(data.StatementNumber) ? "NONREF" : data.StatementNumber).Append("\r\n")
          .Append(":25:").Append(string.IsNullOrWhiteSpace(data.StatementAccount) ? data.Iban : data.StatementAccount).Append("\r\n")
          .Append(":60F:").Append(Mt940Balance(balance, data.StatementStart ?? data.Lines.Select(l => l.Date).DefaultIfEmpty(DateTime.Today).Min(), data.Currency));
        foreach (BankStatementLine line in data.Lines)
        {
            // A line with both Debit and Credit positive is written only as a debit. A line with
            // both at zero is written as a credit of "0,00".
            bool isDebit = line.Debit > 0m;
            decimal amount = isDebit ? line.Debit : line.Credit;
            sb.Append(":61:")
              .Append(line.Date.ToString("yyMMddMMdd", CultureInfo.InvariantCulture))
              .Append(isDebit ? 'D' : 'C')
              .Append(amount.ToString("0.00", CultureInfo.InvariantCulture).Replace('.', ','))
              .Append("NMSC\r\n:86:")
              .Append(line.Description)
              .Append("\r\n");
            balance += isDebit ? -amount : amount;
        }
        sb.Append(":62F:").Append(Mt940Balance(balance, data.StatementEnd ?? data.Lines.Select(l => l.Date).DefaultIfEmpty(DateTime.Today).Max(), data.Currency));
        return sb.ToString();
    }

    /// <summary>"C260131RON1500,00": credit or debit mark, date, currency and the amount with a comma.</summary>
    private static string Mt940Balance(decimal balance, DateTime date, string currency) =>
        (balance < 0m ? "D" : "C") + date.ToString("yyMMdd", CultureInfo.InvariantCulture) +
        (string.IsNullOrWhiteSpace(currency) ? "RON" : currency) +
        Math.Abs(balance).ToString("0.00", CultureInfo.InvariantCulture).Replace('.', ',') + "\r\n";

    /// <summary>
    /// Uses anonymous objects so the JSON keys come out in snake_case. Nullable dates become JSON
    /// null, and the nested transaction sequences are enumerated only while serializing.
    /// Credit-line sections reuse the same direction and amount rule as the main lines.
    /// </summary>
    public static string BuildJson(BankStatementParseResult data) => JsonSerializer.Serialize(new
    {
        bank_name = data.BankName,
        account_owner = data.AccountOwner,
        account_number = data.StatementAccount,
        iban = data.Iban,
        currency = data.Currency,
        statement_start = data.StatementStart?.ToString("yyyy-MM-dd"),
        statement_end = data.StatementEnd?.ToString("yyyy-MM-dd"),
        opening = data.OpeningBalance,
        closing = data.ClosingBalancePdf,
        pdf_debit = data.PdfTotalDebit,
        pdf_credit = data.PdfTotalCredit,
        parsed_debit = data.ParsedTotalDebit,
        parsed_credit = data.ParsedTotalCredit,
        calculated_closing = data.ClosingBalanceCalculated,
        valid = data.ValidationPassed,
        transactions = data.Lines.Select(line => new
        {
            date = line.Date.ToString("yyyy-MM-dd"),
            direction = line.Debit > 0m ? "D" : "C",
            amount = line.Debit > 0m ? line.Debit : line.Credit,
            description = line.Description
        }),
        credit_lines = data.CreditLineStatements.Select(item => new
        {
            contract_number = item.ContractNumber,
            credit_type = item.CreditType,
            alternative_account = item.AlternativeAccount,
            currency = item.Currency,
            granted_date = item.GrantedDate?.ToString("yyyy-MM-dd"),
            maturity_date = item.MaturityDate?.ToString("yyyy-MM-dd"),
            debit = item.TotalDebit,
            credit = item.TotalCredit,
            transactions = item.Lines.Select(line => new
            {
                date = line.Date.ToString("yyyy-MM-dd"),
                direction = line.Debit > 0m ? "D" : "C",
                amount = line.Debit > 0m ? line.Debit : line.Credit,
                description = line.Description
            })
        })
    }, new JsonSerializerOptions { WriteIndented = true });

    /// <summary>
    /// The header totals cover only the contracts that have at least one line. Each such contract
    /// then gets one summary row, followed by the verdict.
    /// </summary>
    public static string BuildCreditLineValidationReport(BankStatementParseResult data)
    {
        // Contracts whose Lines is null or empty are left out of every count, total and row below.
        // The null check must come first, or Count would throw.
        var sections = data.CreditLineStatements.Where(item => item.Lines != null && item.Lines.Count > 0).ToList();
        var totalDebit = sections.Sum(item => item.TotalDebit);
        var totalCredit = sections.Sum(item => item.TotalCredit);
        var lineCount = sections.Sum(item => item.Lines.Count);

        StringBuilder sb = new("RENRENOR SYNC - VALIDARE MT940 LINII DE CREDIT\r\n");
        sb.Append("Banca: ").Append(data.BankName).Append("\r\n");
        sb.Append("Titular: ").Append(data.AccountOwner).Append("\r\n");
        sb.Append("Contracte: ").Append(sections.Count).Append("\r\n");
        sb.Append("Tranzactii: ").Append(lineCount).Append("\r\n");
        sb.Append("Debit (Rambursare): ").Append(totalDebit.ToString("0.00", CultureInfo.InvariantCulture)).Append("\r\n");
        sb.Append("Credit (Acordare): ").Append(totalCredit.ToString("0.00", CultureInfo.InvariantCulture)).Append("\r\n\r\n");

        foreach (BankCreditLineStatement item in sections)
        {
            sb.Append(item.ContractNumber).Append(" | ")
              .Append(item.CreditType).Append(" | ")
              .Append("Debit ").Append(item.TotalDebit.ToString("0.00", CultureInfo.InvariantCulture)).Append(" | ")
              .Append("Credit ").Append(item.TotalCredit.ToString("0.00", CultureInfo.InvariantCulture)).Append("\r\n");
        }

        // The verdict depends only on there being at least one transaction. It does not compare
        // any totals or balances.
        bool ok = lineCount > 0;
        sb.Append("\r\nREZULTAT: ").Append(ok ? "VALID - export permis" : "NEVALID - export blocat").Append("\r\n");
        return sb.ToString();
    }

    /// <summary>
    /// The VALID or NEVALID verdict is read from data.ValidationPassed, not recomputed here. A
    /// blank owner or IBAN prints as NEIDENTIFICAT, and pairs of totals print as expected /
    /// computed.
    /// </summary>
    public static string BuildValidationReport(BankStatementParseResult data)
    {
        return "RENRENOR SYNC - VALIDARE DOCUMENT MT940 pentru import in SAGA C\r\n" +
               "Banca: " + data.BankName + "\r\n" +
               "Titular: " + (string.IsNullOrWhiteSpace(data.AccountOwner) ? "NEIDENTIFICAT" : data.AccountOwner) + "\r\n" +
               "IBAN: " + (string.IsNullOrWhiteSpace(data.Iban) ? "NEIDENTIFICAT" : data.Iban) + "\r\n" +
               "Moneda: " + data.Currency + "\r\n" +
               "Tranzactii: " + data.Lines.Count + "\r\n" +
               "Sold initial: " + Fmt(data.OpeningBalance) + "\r\n" +
               "Debit PDF / generat: " + Fmt(data.PdfTotalDebit) + " / " + Fmt(data.ParsedTotalDebit) + "\r\n" +
               "Credit PDF / generat: " + Fmt(data.PdfTotalCredit) + " / " + Fmt(data.ParsedTotalCredit) + "\r\n" +
               "Sold final PDF / calculat: " + Fmt(data.ClosingBalancePdf) + " / " + Fmt(data.ClosingBalanceCalculated) + "\r\n" +
               "\r\nREZULTAT: " + (data.ValidationPassed ? "VALID - export permis" : "NEVALID - export blocat") + "\r\n";
    }

    /// <summary>
    /// A missing value prints as "—". Otherwise the invariant culture is used, so 1500 becomes
    /// "1500.00" with a dot, unlike the comma in the MT940 amounts.
    /// </summary>
    internal static string Fmt(decimal? value) => value.HasValue
        ? value.Value.ToString("0.00", CultureInfo.InvariantCulture)
        : "—";
}
