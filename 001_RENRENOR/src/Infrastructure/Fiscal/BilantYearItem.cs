/*
 * One row of the "Bilanțuri ANAF pe ani" list on the CUI page: the year of a published balance
 * sheet, its main figures picked by their labels (turnover, net profit or loss, average number of
 * employees) as display texts, and all of its indicators.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace RENRENOR.Infrastructure.Fiscal;

public sealed class BilantYearItem
{
    public int An { get; init; }
    public string CifraAfaceriText { get; init; } = "-";
    public string ProfitNetText { get; init; } = "-";
    public string SalariatiText { get; init; } = "-";
    public IReadOnlyList<AnafBilantIndicator> Indicatori { get; init; } = [];

    private static readonly CultureInfo Ro = CultureInfo.GetCultureInfo("ro-RO");

    /// <summary>A net loss is shown as a negative net profit.</summary>
    public static BilantYearItem From(int year, AnafBilantResponse bilant)
    {
        var list = bilant.Indicatori ?? [];
        double? Find(string label) => list.FirstOrDefault(i => Plain(i.Denumire).Contains(label))?.Valoare;
        var profit = Find("profit net");
        var loss = Find("pierdere neta");
        var net = profit is > 0 ? profit : loss is > 0 ? -loss : profit ?? loss;
        var employees = Find("salariati");
        return new BilantYearItem
        {
            An = bilant.An ?? year,
            CifraAfaceriText = Money(Find("cifra de afaceri")),
            ProfitNetText = Money(net),
            SalariatiText = employees is double n ? n.ToString("N0", Ro) : "-",
            Indicatori = list,
        };
    }

    private static string Money(double? value) => value is double v ? v.ToString("N0", Ro) + " lei" : "-";

    /// <summary>Lower case without diacritics, so "Cifra de afaceri netă" matches "cifra de afaceri".</summary>
    private static string Plain(string? text) =>
        new string((text ?? "").Normalize(NormalizationForm.FormD)
            .Where(c => CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark).ToArray())
            .ToLowerInvariant();
}
