/*
 * Stores payment orders (OP / FV) and the payer companies as one JSON file in the per-user local
 * app data folder, beside the settings file, and holds the rules of the form: validation (an
 * order is saved only when valid), the next number per company and type, IBAN checks (ISO 13616
 * mod 97), the treasury IBAN built from the treasury code and the budget account, the bank of an
 * IBAN and the amount in words. A missing or corrupt file reads as empty; write errors reach the
 * caller.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace RENRENOR.Infrastructure.PaymentOrders;

public sealed class PaymentOrderValidation
{
    public bool IsValid { get; init; }
    public string Message { get; init; } = "";
    /// <summary>Names of the invalid fields (Number, Amount, PayerName, PayerIban, ...).</summary>
    public List<string> InvalidFields { get; init; } = [];
}

public static class PaymentOrderService
{
    private static readonly object SyncRoot = new();

    private static string FilePath => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "RENRENOR",
        "payment-orders.json");

    private sealed class Store
    {
        public List<PaymentOrderCompany> Companies { get; set; } = [];
        public List<PaymentOrderDocument> Documents { get; set; } = [];
    }

    /// <summary>A starting list of treasuries (code used in the treasury IBAN).</summary>
    public static readonly IReadOnlyList<PaymentOrderCatalogItem> Treasuries =
    [
        new() { Code = "700", Label = "700 - Trezoreria Municipiului București" },
        new() { Code = "701", Label = "701 - Trezoreria Sector 1" },
        new() { Code = "702", Label = "702 - Trezoreria Sector 2" },
        new() { Code = "703", Label = "703 - Trezoreria Sector 3" },
        new() { Code = "704", Label = "704 - Trezoreria Sector 4" },
        new() { Code = "705", Label = "705 - Trezoreria Sector 5" },
        new() { Code = "706", Label = "706 - Trezoreria Sector 6" },
    ];

    /// <summary>Budget accounts (the part of the treasury IBAN after the treasury code).</summary>
    public static readonly IReadOnlyList<PaymentOrderCatalogItem> Obligations =
    [
        new() { Code = "5503", Label = "5503 - Cont unic obligații fiscale (buget de stat, asigurări sociale)" },
    ];

    private static readonly Dictionary<string, (string Bank, string Bic)> Banks = new(StringComparer.Ordinal)
    {
        ["BTRL"] = ("Banca Transilvania", "BTRLRO22"),
        ["RNCB"] = ("Banca Comercială Română", "RNCBROBU"),
        ["BRDE"] = ("BRD - Groupe Société Générale", "BRDEROBU"),
        ["INGB"] = ("ING Bank", "INGBROBU"),
        ["RZBR"] = ("Raiffeisen Bank", "RZBRROBU"),
        ["BACX"] = ("UniCredit Bank", "BACXROBU"),
        ["CECE"] = ("CEC Bank", "CECEROBU"),
        ["OTPV"] = ("OTP Bank", "OTPVROBU"),
        ["LIBR"] = ("Libra Internet Bank", "LIBRROBU"),
        ["TREZ"] = ("Trezoreria Statului", "TREZROBU"),
    };

    private static Store Read()
    {
        try
        {
            if (File.Exists(FilePath))
                return JsonSerializer.Deserialize<Store>(File.ReadAllText(FilePath)) ?? new Store();
        }
        catch
        {
            /* corrupt or unreadable: treat as empty */
        }
        return new Store();
    }

    private static void Write(Store store)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
        File.WriteAllText(FilePath, JsonSerializer.Serialize(store, new JsonSerializerOptions { WriteIndented = true }));
    }

    private static void Update(Action<Store> change)
    {
        lock (SyncRoot)
        {
            var store = Read();
            change(store);
            Write(store);
        }
    }

    public static List<PaymentOrderCompany> LoadCompanies()
    {
        lock (SyncRoot)
            return Read().Companies.OrderByDescending(c => c.LastUsedAt ?? DateTime.MinValue).ThenBy(c => c.Name).ToList();
    }

    /// <summary>Adds the company or replaces the one with the same CIF.</summary>
    public static void SaveCompany(PaymentOrderCompany company) => Update(s =>
    {
        s.Companies.RemoveAll(c => string.Equals(c.Cif, company.Cif, StringComparison.OrdinalIgnoreCase));
        s.Companies.Add(company);
    });

    /// <summary>Marks the company as last used, so it leads the list next time.</summary>
    public static void TouchCompany(PaymentOrderCompany company)
    {
        company.LastUsedAt = DateTime.Now;
        SaveCompany(company);
    }

    /// <summary>The orders of one company, newest first.</summary>
    public static List<PaymentOrderDocument> LoadDocuments(string companyCif)
    {
        lock (SyncRoot)
            return Read().Documents
                .Where(d => string.Equals(d.CompanyCif, companyCif, StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(d => d.SavedAt ?? DateTime.MinValue)
                .ToList();
    }

    /// <summary>Saves (adds or replaces by Id) only a valid order; the result says why not.</summary>
    public static PaymentOrderValidation Save(PaymentOrderDocument document)
    {
        var validation = Validate(document);
        if (!validation.IsValid) return validation;
        document.SavedAt = DateTime.Now;
        Update(s =>
        {
            s.Documents.RemoveAll(d => d.Id == document.Id);
            s.Documents.Add(document);
        });
        return validation;
    }

    public static bool Delete(string id)
    {
        var removed = false;
        Update(s => removed = s.Documents.RemoveAll(d => d.Id == id) > 0);
        return removed;
    }

    /// <summary>One more than the highest numeric number of the company's orders of that type.</summary>
    public static int NextNumber(string companyCif, string type) =>
        LoadDocuments(companyCif)
            .Where(d => d.Type == type)
            .Select(d => int.TryParse(d.Number, out var n) ? n : 0)
            .DefaultIfEmpty(0)
            .Max() + 1;

    public static PaymentOrderValidation Validate(PaymentOrderDocument d)
    {
        var missing = new List<(string Field, string Label)>();
        if (string.IsNullOrWhiteSpace(d.Number)) missing.Add(("Number", "număr"));
        if (ParseAmount(d.Amount) is not > 0m) missing.Add(("Amount", "sumă"));
        if (string.IsNullOrWhiteSpace(d.PayerName)) missing.Add(("PayerName", "plătitor"));
        // An FV is paid in cash at the treasury, so only an OP needs the payer's IBAN.
        if ((d.Type != "FV" || !string.IsNullOrWhiteSpace(d.PayerIban)) && !IsValidIban(d.PayerIban))
            missing.Add(("PayerIban", "IBAN plătitor"));
        if (string.IsNullOrWhiteSpace(d.BeneficiaryName)) missing.Add(("BeneficiaryName", "beneficiar"));
        if (!IsValidIban(d.BeneficiaryIban)) missing.Add(("BeneficiaryIban", "IBAN beneficiar"));
        return new PaymentOrderValidation
        {
            IsValid = missing.Count == 0,
            Message = missing.Count == 0 ? "Document valid." : "Completează corect: " + string.Join(", ", missing.Select(m => m.Label)) + ".",
            InvalidFields = missing.Select(m => m.Field).ToList(),
        };
    }

    /// <summary>"1.234,56", "1234,56" and "1234.56" all give 1234.56; anything else null.</summary>
    public static decimal? ParseAmount(string? text)
    {
        var t = (text ?? "").Replace(" ", "").Trim();
        if (t.Contains(',')) t = t.Replace(".", "").Replace(',', '.');
        return decimal.TryParse(t, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out var v) ? v : null;
    }

    public static string FormatAmount(decimal amount) =>
        amount.ToString("#,##0.00", CultureInfo.InvariantCulture).Replace(',', ' ').Replace('.', ',').Replace(' ', '.');

    public static string NormalizeIban(string? iban) => new string((iban ?? "").Where(char.IsLetterOrDigit).ToArray()).ToUpperInvariant();

    public static bool IsValidIban(string? iban)
    {
        var s = NormalizeIban(iban);
        if (s.Length < 15 || s.Length > 34 || !char.IsLetter(s[0]) || !char.IsLetter(s[1])) return false;
        if (s.StartsWith("RO", StringComparison.Ordinal) && s.Length != 24) return false;
        return Mod97(s[4..] + s[..4]) == 1;
    }

    private static int Mod97(string s)
    {
        var rest = 0;
        foreach (var ch in s)
        {
            if (!char.IsAsciiLetterOrDigit(ch)) return -1;
            var value = char.IsDigit(ch) ? ch - '0' : ch - 'A' + 10;
            rest = (value > 9 ? rest * 100 + value : rest * 10 + value) % 97;
        }
        return rest;
    }

    /// <summary>
    /// RO + check digits + TREZ + the 3-digit treasury code + the budget account, filled with X to
    /// the 16 characters of a Romanian account; null when a part is missing or too long.
    /// </summary>
    public static string? TreasuryIban(string? treasuryCode, string? budgetAccount)
    {
        var code = NormalizeIban(treasuryCode);
        var account = NormalizeIban(budgetAccount);
        if (code.Length != 3 || !code.All(char.IsDigit) || account.Length == 0 || code.Length + account.Length > 16) return null;
        var bban = "TREZ" + code + account.PadRight(16 - code.Length, 'X');
        var check = 98 - Mod97(bban + "RO00");
        return "RO" + check.ToString("00", CultureInfo.InvariantCulture) + bban;
    }

    /// <summary>Bank name and BIC from the bank code of a Romanian IBAN; empty when unknown.</summary>
    public static (string Bank, string Bic) BankOf(string? iban)
    {
        var s = NormalizeIban(iban);
        return s.Length >= 8 && s.StartsWith("RO", StringComparison.Ordinal) && Banks.TryGetValue(s[4..8], out var bank) ? bank : ("", "");
    }

    public static IEnumerable<PaymentOrderCatalogItem> Search(IEnumerable<PaymentOrderCatalogItem> catalog, string? text)
    {
        var t = (text ?? "").Trim();
        return catalog.Where(i => t.Length == 0 || i.Label.Contains(t, StringComparison.CurrentCultureIgnoreCase));
    }

    private static readonly string[] Units = ["", "unu", "doi", "trei", "patru", "cinci", "șase", "șapte", "opt", "nouă"];
    private static readonly string[] Teens = ["zece", "unsprezece", "doisprezece", "treisprezece", "paisprezece", "cincisprezece", "șaisprezece", "șaptesprezece", "optsprezece", "nouăsprezece"];
    private static readonly string[] Tens = ["", "", "douăzeci", "treizeci", "patruzeci", "cincizeci", "șaizeci", "șaptezeci", "optzeci", "nouăzeci"];

    /// <summary>0..999 in words; one/two are the forms of 1 and 2 that the noun after needs.</summary>
    private static string Words999(int n, string one, string two)
    {
        var parts = new List<string>();
        var h = n / 100;
        var rest = n % 100;
        if (h > 0) parts.Add(h == 1 ? "o sută" : (h == 2 ? "două" : Units[h]) + " sute");
        string Unit(int u) => u == 1 ? one : u == 2 ? two : Units[u];
        if (rest >= 20) parts.Add(Tens[rest / 10] + (rest % 10 > 0 ? " și " + Unit(rest % 10) : ""));
        else if (rest >= 10) parts.Add(Teens[rest - 10]);
        else if (rest > 0) parts.Add(Unit(rest));
        return string.Join(" ", parts);
    }

    /// <summary>"de" comes before the noun when the number ends in 00 or in 20..99.</summary>
    private static string Group(long n, string single, string plural, string one, string two) =>
        n == 1 ? single : Words999((int)n, one, two) + (n % 100 == 0 || n % 100 >= 20 ? " de " : " ") + plural;

    /// <summary>The amount in words: lei in words, bani in digits ("o sută lei și 50 bani").</summary>
    public static string AmountInWords(string? amountText)
    {
        if (ParseAmount(amountText) is not { } amount || amount <= 0 || amount >= 1_000_000_000_000m) return "";
        var lei = (long)decimal.Truncate(amount);
        var bani = (int)((amount - lei) * 100);
        var parts = new List<string>();
        if (lei / 1_000_000_000 > 0) parts.Add(Group(lei / 1_000_000_000, "un miliard", "miliarde", "unu", "două"));
        if (lei / 1_000_000 % 1000 > 0) parts.Add(Group(lei / 1_000_000 % 1000, "un milion", "milioane", "unu", "două"));
        if (lei / 1000 % 1000 > 0) parts.Add(Group(lei / 1000 % 1000, "o mie", "mii", "una", "două"));
        if (lei % 1000 > 0) parts.Add(Words999((int)(lei % 1000), "unu", "doi"));
        var text = lei == 0 ? "zero lei" : lei == 1 ? "un leu" : string.Join(" ", parts) + (lei % 100 == 0 || lei % 100 >= 20 ? " de lei" : " lei");
        return bani > 0 ? $"{text} și {bani} bani" : text;
    }
}
