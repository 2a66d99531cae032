/*
 * Reads a bank statement PDF (text through PdfPig) into a BankStatementParseResult. Words are
 * grouped into lines by their baseline; a line holding both "Debit" and "Credit" marks the amount
 * columns, and each line that starts with a date is a movement whose amounts go to the nearest
 * column (a "Sold" column is ignored). Following lines indented under the description continue it.
 * Header values come from labels: "Extras nr. X din dd.MM.yyyy", "Titular:", "IBAN", "Perioada:",
 * "Moneda:", "Sold anterior/initial", "Sold final", and a "Total"/"Rulaj" line with the totals.
 * A page that names a "linie de credit" and a "Contract" goes to that contract's section instead of
 * the current account. A PDF in which nothing is recognised gives a result with no lines, which
 * the caller reports; a password-protected PDF without the right password gives
 * BankStatementPasswordRequiredException.
 */
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Exceptions;

namespace RENRENOR.Infrastructure.BankStatement;

public static class ReferenceBankStatementParser
{
    private const string DatePattern = @"\d{2}[./-]\d{2}[./-]\d{4}";
    private const string AmountPattern = @"-?(?:\d{1,3}(?:\.\d{3})+,\d{2}|\d{1,3}(?:,\d{3})+\.\d{2}|\d+[.,]\d{2})";
    private static readonly Regex WholeAmount = new("^" + AmountPattern + "$");
    private static readonly Regex WholeDate = new("^" + DatePattern + "$");
    private const RegexOptions IgnoreCase = RegexOptions.IgnoreCase;

    /// <summary>Codul băncii din IBAN (poziția 5–8) pentru extrasele care nu își scriu numele.</summary>
    private static readonly Dictionary<string, string> BankCodes = new()
    {
        ["BTRL"] = "Banca Transilvania", ["RNCB"] = "BCR", ["BRDE"] = "BRD", ["INGB"] = "ING Bank",
        ["RZBR"] = "Raiffeisen Bank", ["CECE"] = "CEC Bank", ["BACX"] = "UniCredit Bank",
        ["TREZ"] = "Trezoreria Statului", ["OTPV"] = "OTP Bank", ["LIBR"] = "Libra Internet Bank",
    };

    private sealed record Line(List<Word> Words, string Text);

    public static BankStatementParseResult Parse(string path, string? password)
    {
        var result = new BankStatementParseResult { SourcePdf = path };
        var accountText = new StringBuilder();
        var credits = new Dictionary<string, BankCreditLineStatement>();
        try
        {
            using var pdf = PdfDocument.Open(path, new ParsingOptions { Password = password ?? "" });
            foreach (var page in pdf.GetPages())
            {
                var lines = GroupLines(page.GetWords());
                var pageText = string.Join("\n", lines.Select(l => l.Text));
                var contract = Regex.Match(pageText, @"\bcontract\w*\s*(?:nr\.?)?\s*:?\s*([A-Z0-9/.-]*\d[A-Z0-9/.-]*)", IgnoreCase);
                if (Regex.IsMatch(pageText, @"linie\s+de\s+credit", IgnoreCase) && contract.Success)
                {
                    var key = contract.Groups[1].Value;
                    if (!credits.TryGetValue(key, out var section))
                        credits[key] = section = ReadCreditHeader(pageText, key);
                    ReadMovements(lines, section.Lines, null);
                }
                else
                {
                    accountText.Append(pageText).Append('\n');
                    ReadMovements(lines, result.Lines, result);
                }
            }
        }
        catch (PdfDocumentEncryptedException)
        {
            throw new BankStatementPasswordRequiredException();
        }

        ReadHeader(accountText.ToString(), result);
        result.CreditLineStatements = credits.Values.ToList();
        result.ParsedTotalDebit = decimal.Round(result.Lines.Sum(l => l.Debit), 2);
        result.ParsedTotalCredit = decimal.Round(result.Lines.Sum(l => l.Credit), 2);
        result.ClosingBalanceCalculated = decimal.Round((result.OpeningBalance ?? 0m) - result.ParsedTotalDebit + result.ParsedTotalCredit, 2);
        return result;
    }

    /// <summary>
    /// Words whose baselines lie within 3 points form one line, read left to right. The text is
    /// kept without diacritics so the labels match however the bank writes them.
    /// </summary>
    private static List<Line> GroupLines(IEnumerable<Word> words)
    {
        var lines = new List<List<Word>>();
        foreach (var w in words.Where(w => !string.IsNullOrWhiteSpace(w.Text)).OrderByDescending(w => w.BoundingBox.Bottom))
        {
            var last = lines.LastOrDefault();
            if (last != null && Math.Abs(last[0].BoundingBox.Bottom - w.BoundingBox.Bottom) < 3) last.Add(w);
            else lines.Add(new List<Word> { w });
        }
        return lines.Select(l => l.OrderBy(w => w.BoundingBox.Left).ToList())
            .Select(l => new Line(l, Plain(string.Join(" ", l.Select(w => w.Text))))).ToList();
    }

    /// <summary>
    /// Movements, with the column header and totals line of the page. A movement line holds its
    /// date first; amounts on it go to the nearest of the Debit/Credit/Sold headers, or without
    /// a header, a negative amount is a debit.
    /// </summary>
    private static void ReadMovements(List<Line> lines, List<BankStatementLine> target, BankStatementParseResult? totals)
    {
        var columns = new Dictionary<string, double>();
        BankStatementLine? current = null;
        double descriptionLeft = 0;
        foreach (var line in lines)
        {
            var heads = line.Words.Where(w => Regex.IsMatch(Plain(w.Text), "^(debit|credit|sold)$", IgnoreCase)).ToList();
            if (heads.Any(w => Plain(w.Text).Equals("debit", StringComparison.OrdinalIgnoreCase))
                && heads.Any(w => Plain(w.Text).Equals("credit", StringComparison.OrdinalIgnoreCase)))
            {
                columns = heads.GroupBy(w => Plain(w.Text).ToLowerInvariant()).ToDictionary(g => g.Key, g => g.First().BoundingBox.Centroid.X);
                current = null;
                continue;
            }

            var amounts = line.Words.Where(w => WholeAmount.IsMatch(w.Text)).ToList();
            var first = line.Words[0].Text;
            if (WholeDate.IsMatch(first) && TryDate(first, out var date) && amounts.Count > 0)
            {
                var descriptionWords = line.Words.Skip(1).Where(w => !amounts.Contains(w) && !WholeDate.IsMatch(w.Text)).ToList();
                current = new BankStatementLine { Date = date, Description = string.Join(" ", descriptionWords.Select(w => w.Text)) };
                descriptionLeft = descriptionWords.Count > 0 ? descriptionWords[0].BoundingBox.Left : line.Words[0].BoundingBox.Right;
                (current.Debit, current.Credit) = Split(amounts, columns);
                target.Add(current);
            }
            else if (totals != null && amounts.Count > 0 && Regex.IsMatch(line.Text, @"^(total|rulaj)", IgnoreCase))
            {
                (var debit, var credit) = Split(amounts, columns);
                totals.PdfTotalDebit = debit;
                totals.PdfTotalCredit = credit;
                current = null;
            }
            else if (current != null && amounts.Count == 0 && line.Words[0].BoundingBox.Left >= descriptionLeft - 2)
                current.Description = (current.Description + " " + string.Join(" ", line.Words.Select(w => w.Text))).Trim();
            else current = null;
        }
    }

    private static (decimal debit, decimal credit) Split(List<Word> amounts, Dictionary<string, double> columns)
    {
        decimal debit = 0m, credit = 0m;
        foreach (var word in amounts)
        {
            var value = ToDecimal(word.Text);
            var column = columns.Count == 0
                ? (value < 0 ? "debit" : "credit")
                : columns.OrderBy(c => Math.Abs(c.Value - word.BoundingBox.Centroid.X)).First().Key;
            if (column == "debit") debit += Math.Abs(value);
            else if (column == "credit") credit += Math.Abs(value);
        }
        return (debit, credit);
    }

    private static void ReadHeader(string text, BankStatementParseResult r)
    {
        var iban = Regex.Match(text, @"\bRO\d{2}(?:\s?[A-Z0-9]{4}){5}\b");
        if (iban.Success)
        {
            r.Iban = r.StatementAccount = iban.Value.Replace(" ", "");
            if (BankCodes.TryGetValue(r.Iban.Substring(4, 4), out var bank)) r.BankName = bank;
        }
        var bankLabel = Label(text, "banca");
        if (bankLabel.Length > 0) r.BankName = bankLabel;
        r.AccountOwner = Label(text, "titular|client");
        var number = Regex.Match(text, @"extras\w*\s+(?:de\s+cont\s+)?nr\.?\s*:?\s*(\S+)(?:\s+din\s+(" + DatePattern + "))?", IgnoreCase);
        if (number.Success)
        {
            r.StatementNumber = number.Groups[1].Value;
            if (TryDate(number.Groups[2].Value, out var d)) r.StatementDate = d;
        }
        var period = Regex.Match(text, @"perioad\w*\s*:?\s*(?:de\s+la\s+)?(" + DatePattern + @")\s*(?:-|–|pana\s+la|la)\s*(" + DatePattern + ")", IgnoreCase);
        if (period.Success && TryDate(period.Groups[1].Value, out var s) && TryDate(period.Groups[2].Value, out var e))
        {
            r.StatementStart = s;
            r.StatementEnd = e;
        }
        r.StatementDate ??= r.StatementEnd;
        var currency = Regex.Match(text, @"(?:moneda|valuta)\s*:?\s*([A-Z]{3})\b", IgnoreCase);
        if (currency.Success) r.Currency = currency.Groups[1].Value.ToUpperInvariant();
        r.OpeningBalance = LabelledAmount(text, @"sold\s+(?:anterior|initial|precedent)");
        r.ClosingBalancePdf = LabelledAmount(text, @"sold\s+final");
    }

    private static BankCreditLineStatement ReadCreditHeader(string text, string contract)
    {
        var type = Label(text, @"tip\s+credit");
        var currency = Regex.Match(text, @"(?:moneda|valuta)\s*:?\s*([A-Z]{3})\b", IgnoreCase);
        return new BankCreditLineStatement
        {
            ContractNumber = contract,
            CreditType = type.Length > 0 ? type : "Linie de credit",
            GrantedDate = LabelledDate(text, @"data\s+acordar\w*"),
            MaturityDate = LabelledDate(text, @"data\s+scaden\w*"),
            AlternativeAccount = Label(text, @"cont\s+alternativ"),
            Currency = currency.Success ? currency.Groups[1].Value.ToUpperInvariant() : "RON",
        };
    }

    /// <summary>The rest of the first line that starts with the label followed by a colon.</summary>
    private static string Label(string text, string label)
    {
        var m = Regex.Match(text, @"^\s*(?:" + label + @")\s*:\s*([^\n]+)", IgnoreCase | RegexOptions.Multiline);
        return m.Success ? m.Groups[1].Value.Trim() : "";
    }

    private static decimal? LabelledAmount(string text, string label)
    {
        var m = Regex.Match(text, "(?:" + label + @")[^\n]*?(?<![\d.,])(" + AmountPattern + @")(?![.,]?\d)", IgnoreCase);
        return m.Success ? ToDecimal(m.Groups[1].Value) : null;
    }

    private static DateTime? LabelledDate(string text, string label)
    {
        var m = Regex.Match(text, "(?:" + label + @")\s*:?\s*(" + DatePattern + ")", IgnoreCase);
        return m.Success && TryDate(m.Groups[1].Value, out var d) ? d : null;
    }

    private static bool TryDate(string text, out DateTime date) =>
        DateTime.TryParseExact(text.Replace('/', '.').Replace('-', '.'), "dd.MM.yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out date);

    /// <summary>"1.234,56" (ro) and "1,234.56" both read as 1234.56: the last separator is the decimal one.</summary>
    private static decimal ToDecimal(string text)
    {
        var digits = text[^3] == ','
            ? text.Replace(".", "").Replace(',', '.')
            : text.Replace(",", "");
        return decimal.Parse(digits, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture);
    }

    private static string Plain(string text) => new(text.Normalize(NormalizationForm.FormD)
        .Where(c => CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark).ToArray());
}
