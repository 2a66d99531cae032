/*
 * Builds synthetic PDF bank statements with PdfPig and checks that ReferenceBankStatementParser
 * reads their movements, balances and credit-line sections. It also checks that
 * BankStatementDocumentExporter turns the parse result into MT940, JSON and a credit-line
 * validation report. The shared Statement PDF is written to the temp folder on first use and
 * reused by every test that parses it. MakePdf also builds the one PDF that is not a statement.
 */
using System.Text.Json;
using RENRENOR.Infrastructure.BankStatement;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;
using Xunit;

namespace RENRENOR.Tests;

public class BankStatementTests
{
    // A current-account page with three movements (the first one's description runs on a second
    // line) and a credit-line contract page with two.
    internal static readonly Lazy<string> Statement = new(() => MakePdf(
        new[]
        {
            T(40, 800, "EXTRAS DE CONT nr. 7 din 31.01.2026"), T(40, 785, "Titular: ALFA CONSULT SRL"),
            T(40, 770, "IBAN: RO49BTRL0000123456789012"), T(40, 755, "Perioada: 01.01.2026 - 31.01.2026"),
            T(40, 740, "Moneda: RON"), T(40, 725, "Sold anterior: 10.000,00"),
            T(40, 700, "Data"), T(110, 700, "Descriere"), T(380, 700, "Debit"), T(460, 700, "Credit"), T(530, 700, "Sold"),
            T(40, 685, "05.01.2026 Incasare factura 101"), T(460, 685, "1.500,00"), T(530, 685, "11.500,00"),
            T(110, 673, "ALFA CLIENT SRL"),
            T(40, 658, "12.01.2026 Plata furnizor OP 22"), T(380, 658, "2.345,67"), T(530, 658, "9.154,33"),
            T(40, 643, "28.01.2026 Comision administrare"), T(380, 643, "15,00"), T(530, 643, "9.139,33"),
            T(40, 620, "Total rulaj"), T(380, 620, "2.360,67"), T(460, 620, "1.500,00"),
            T(40, 600, "Sold final: 9.139,33"),
        },
        new[]
        {
            T(40, 800, "EXTRAS LINIE DE CREDIT"), T(40, 785, "Contract nr. LC-2026/15"),
            T(40, 770, "Data acordarii: 15.01.2025"), T(40, 755, "Data scadentei: 15.01.2027"),
            T(40, 730, "Data"), T(110, 730, "Operatiune"), T(380, 730, "Debit"), T(460, 730, "Credit"),
            T(40, 715, "10.01.2026 Acordare tragere"), T(460, 715, "5.000,00"),
            T(40, 700, "20.01.2026 Rambursare"), T(380, 700, "2.000,00"),
        }));

    /// <summary>
    /// Shortens the tuple literals in the page layouts above.
    /// </summary>
    private static (double, double, string) T(double x, double y, string text) => (x, y, text);

    private static string MakePdf(params (double x, double y, string text)[][] pages)
    {
        var builder = new PdfDocumentBuilder();
        // Helvetica is one of the PDF standard 14 fonts, so no font file is embedded. Each text
        // item is drawn at 9 points at its coordinates, measured from the bottom left corner of
        // the A4 page.
        var font = builder.AddStandard14Font(Standard14Font.Helvetica);
        foreach (var items in pages)
        {
            var page = builder.AddPage(PageSize.A4);
            foreach (var (x, y, text) in items) page.AddText(text, 9, new PdfPoint(x, y), font);
        }
        // A new GUID name per call means repeated builds never overwrite one another.
        var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".pdf");
        File.WriteAllBytes(path, builder.Build());
        return path;
    }

    [Fact]
    public void A_statement_is_read_with_its_movements_dates_amounts_and_balances()
    {
        // Amounts use the Romanian format, with a dot for thousands and a comma for decimals, so
        // 2.345,67 must parse as 2345.67. The closing balance is both read from the PDF and
        // recomputed: 10000 + 1500 - 2345.67 - 15 = 9139.33.
        var r = ReferenceBankStatementParser.Parse(Statement.Value, null);

        Assert.Equal(new[] { new DateTime(2026, 1, 5), new DateTime(2026, 1, 12), new DateTime(2026, 1, 28) }, r.Lines.Select(l => l.Date));
        Assert.Equal(new[] { 0m, 2345.67m, 15m }, r.Lines.Select(l => l.Debit));
        Assert.Equal(new[] { 1500m, 0m, 0m }, r.Lines.Select(l => l.Credit));
        Assert.Equal("Incasare factura 101 ALFA CLIENT SRL", r.Lines[0].Description);
        Assert.Equal(("RO49BTRL0000123456789012", "Banca Transilvania", "ALFA CONSULT SRL", "7"), (r.Iban, r.BankName, r.AccountOwner, r.StatementNumber));
        Assert.Equal((10000m, 9139.33m, 9139.33m), (r.OpeningBalance, r.ClosingBalancePdf, r.ClosingBalanceCalculated));
        Assert.Equal((2360.67m, 1500m), (r.PdfTotalDebit, r.PdfTotalCredit));
        Assert.True(r.ValidationPassed);

        var credit = Assert.Single(r.CreditLineStatements);
        Assert.Equal(("LC-2026/15", new DateTime(2025, 1, 15), 2000m, 5000m), (credit.ContractNumber, credit.GrantedDate, credit.TotalDebit, credit.TotalCredit));
    }

    [Fact]
    public void The_mt940_export_carries_balances_and_one_61_86_pair_per_movement()
    {
        // Lines are split on CRLF. Each :61: line packs the value date as yyMMdd, the entry date
        // as MMdd, C or D, and the amount with a decimal comma.
        var mt = BankStatementDocumentExporter.BuildMt940(ReferenceBankStatementParser.Parse(Statement.Value, null)).Split("\r\n");

        Assert.Contains(":20:7", mt);
        Assert.Contains(":25:RO49BTRL0000123456789012", mt);
        Assert.Contains(":60F:C260101RON10000,00", mt);
        Assert.Equal(new[] { ":61:2601050105C1500,00NMSC", ":61:2601120112D2345,67NMSC", ":61:2601280128D15,00NMSC" }, mt.Where(l => l.StartsWith(":61:")));
        Assert.Equal(":86:Incasare factura 101 ALFA CLIENT SRL", mt.First(l => l.StartsWith(":86:")));
        Assert.Equal(3, mt.Count(l => l.StartsWith(":86:")));
        Assert.Contains(":62F:C260131RON9139,33", mt);
    }

    [Fact]
    public void The_credit_line_and_json_exports_carry_the_same_movements()
    {
        var r = ReferenceBankStatementParser.Parse(Statement.Value, null);
        var section = r.CreditLineStatements[0];

        // Wrapping the credit-line section in a new parse result lets the same MT940 builder
        // export it.
        var mt = BankStatementDocumentExporter.BuildMt940(new BankStatementParseResult { Lines = section.Lines, Currency = section.Currency, StatementAccount = "LINII-CREDIT" });
        Assert.Equal(new[] { ":61:2601100110C5000,00NMSC", ":61:2601200120D2000,00NMSC" }, mt.Split("\r\n").Where(l => l.StartsWith(":61:")));
        Assert.Contains("REZULTAT: VALID", BankStatementDocumentExporter.BuildCreditLineValidationReport(r));

        var json = JsonDocument.Parse(BankStatementDocumentExporter.BuildJson(r)).RootElement;
        // Each JSON transaction carries one unsigned amount, so it is compared with Debit +
        // Credit; in this statement one of the two is always zero.
        Assert.Equal(r.Lines.Select(l => (l.Date.ToString("yyyy-MM-dd"), l.Debit + l.Credit, l.Description)),
            json.GetProperty("transactions").EnumerateArray().Select(t => (t.GetProperty("date").GetString(), t.GetProperty("amount").GetDecimal(), t.GetProperty("description").GetString())));
        Assert.Equal(new[] { "C", "D" }, json.GetProperty("credit_lines")[0].GetProperty("transactions").EnumerateArray().Select(t => t.GetProperty("direction").GetString()));
    }

    [Fact]
    public void A_pdf_that_is_not_a_statement_gives_no_movements_and_fails_validation()
    {
        // An invoice layout with no IBAN, balances or movement rows.
        var path = MakePdf(new[] { T(40, 800, "FACTURA FISCALA nr. 55 din 10.01.2026"), T(40, 780, "Total de plata"), T(300, 780, "119,00") });

        var r = ReferenceBankStatementParser.Parse(path, null);

        Assert.False(r.HasTransactions);
        Assert.False(r.ValidationPassed);
        Assert.Contains("EROARE: IBAN neidentificat.", BankStatementMapper.BuildTotalsStatus(r, 0m, 0m));
    }
}
