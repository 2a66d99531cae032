/*
 * The CUI page ("Raport cod fiscal"): the typed CUI is checked locally (format and check digit),
 * then looked up at ANAF through AnafService; the registry data, the VAT / VAT on cash basis /
 * split VAT / inactive / e-Factura states and the balance sheets of the last five years fill the
 * CuiInfo* members the page binds, with warnings for what an accountant should notice.
 */
using RENRENOR.Infrastructure.Fiscal;
using RENRENOR.Infrastructure.Reporting;
using System.ComponentModel;

namespace RENRENOR;

public sealed partial class MainViewModel : INotifyPropertyChanged
{
    /// <summary>
    /// Runs the CUI lookup page from one button: the typed code is checked locally, then the
    /// company is fetched from ANAF, and FillCuiInfo fills the registry and VAT fields and starts
    /// the warnings list. Balance sheets for the five previous years are then requested together,
    /// and the years that return one are listed. ClearCuiInfo runs on every attempt that passes the
    /// loading guard, so an invalid or failed lookup never leaves the previous company's data on
    /// screen. CuiInfoIsLoading blocks a second run while one is awaiting, and the finally block
    /// resets it and refreshes the home dashboard on every path that gets past validation.
    /// </summary>
    private async void CheckCuiAction()
    {
        if (CuiInfoIsLoading) return;
        var input = (CuiValidatorInput ?? "").Trim();
        var check = CuiValidationService.Validate(input);
        // HasResult is set for invalid input too, so the page shows the validator's message rather
        // than staying blank.
        CuiValidatorHasResult = true;
        CuiValidatorIsInvalid = !check.IsValid;
        ClearCuiInfo();
        if (!check.IsValid)
        {
            CuiValidatorResultText = check.Message ?? "CUI invalid.";
            return;
        }

        // The normalized code, not the raw input, feeds the ANAF calls, the messages and the
        // history entry.
        var cui = AnafService.NormalizeCui(input);
        CuiValidatorResultText = $"CUI {cui} valid. Se interoghează ANAF…";
        CuiInfoIsLoading = true;
        try
        {
            var entry = await AnafService.LookupAsync(cui);
            // A missing entry and an entry without general data are both treated as not found and
            // recorded as a failed lookup.
            if (entry?.DateGenerale is null)
            {
                CuiValidatorResultText = $"CUI {cui} valid, dar nu a fost găsit la ANAF.";
                OperationHistoryService.Record(OperationHistoryService.CuiLookupKind, "ANAF", cui, success: false);
                return;
            }

            var warnings = FillCuiInfo(entry);
            // Previous five calendar years only; for example, in 2025 this gives 2024, 2023, 2022,
            // 2021, 2020, newest first.
            var years = Enumerable.Range(1, 5).Select(back => DateTime.Today.Year - back).ToList();
            // Each year's task turns an AnafException into an error tuple, so one missing year
            // does not abort the others. Any other exception fails WhenAll and reaches the outer
            // catch. WhenAll keeps the order of the years list.
            var bilants = await Task.WhenAll(years.Select(async y =>
            {
                try { return (y, bilant: await AnafService.GetBilantAsync(cui, y), error: (string?)null); }
                catch (AnafException ex) { return (y, bilant: (AnafBilantResponse?)null, error: ex.Message); }
            }));
            foreach (var (year, bilant, _) in bilants.Where(b => b.bilant is not null))
                CuiInfoBilantAni.Add(BilantYearItem.From(year, bilant!));
            // The CAEN description comes from the newest year whose balance sheet has a non-blank
            // one. FillCuiInfo never sets it, so otherwise it stays "-".
            if (bilants.Select(b => b.bilant?.DenumireCaen).FirstOrDefault(d => !string.IsNullOrWhiteSpace(d)) is string caen)
                CuiInfoDenumireCaen = caen;
            // Only the first year's error text is shown, even when several years failed.
            if (bilants.FirstOrDefault(b => b.error is not null).error is string bilantError)
                warnings.Add("Bilanțurile nu au putut fi citite integral: " + bilantError);
            CuiInfoHasBilant = CuiInfoBilantAni.Count > 0;
            CuiInfoHasNoBilant = !CuiInfoHasBilant;

            CuiInfoWarningsText = string.Join(Environment.NewLine, warnings);
            CuiInfoHasWarnings = warnings.Count > 0;
            CuiInfoDataInterogare = DateTime.Now.ToString("dd.MM.yyyy HH:mm");
            CuiInfoHasData = true;
            CuiValidatorResultText = $"CUI {cui} valid — {CuiInfoDenumire}.";
            OperationHistoryService.Record(OperationHistoryService.CuiLookupKind, "ANAF", cui, success: true);
        }
        catch (Exception ex)
        {
            CuiValidatorResultText = $"CUI {cui} valid, dar interogarea ANAF a eșuat: {ex.Message}";
        }
        finally
        {
            CuiInfoIsLoading = false;
            RefreshHomeDashboard();
        }
    }

    /// <summary>Puts the page back to its empty state before a new lookup.</summary>
    private void ClearCuiInfo()
    {
        // Flags go false, detail lines go empty, and text fields go to "-", the same placeholder
        // Or uses for blank values.
        CuiInfoHasData = CuiInfoHasWarnings = CuiInfoHasBilant = CuiInfoHasNoBilant = false;
        CuiInfoPlatitorTvaBool = CuiInfoTvaIncasareBool = CuiInfoSplitTvaBool = CuiInfoInactivBool = CuiInfoEFacturaBool = false;
        CuiInfoWarningsText = CuiInfoPlatitorTvaDetaliu = CuiInfoTvaIncasareDetaliu = CuiInfoSplitTvaDetaliu = CuiInfoInactivDetaliu = "";
        CuiInfoDenumire = CuiInfoNrRegCom = CuiInfoFormaJuridica = CuiInfoFormaOrganizare = CuiInfoFormaProprietate = "-";
        CuiInfoCodCaen = CuiInfoDenumireCaen = CuiInfoAct = CuiInfoDataInregistrare = CuiInfoStareInregistrare = "-";
        CuiInfoOrganFiscal = CuiInfoAdresaFiscala = CuiInfoAdresaSediu = CuiInfoTelefon = CuiInfoFax = CuiInfoCodPostal = "-";
        CuiInfoIban = CuiInfoPlatitorTvaText = CuiInfoTvaIncasareText = CuiInfoSplitTvaText = CuiInfoInactivText = "-";
        CuiInfoEFacturaText = CuiInfoDataInterogare = "-";
        CuiInfoBilantAni.Clear();
    }

    /// <summary>Fills the registry fields and returns the warnings they give.</summary>
    private List<string> FillCuiInfo(AnafCompanyEntry entry)
    {
        // The caller has already returned when DateGenerale is null.
        var g = entry.DateGenerale!;
        static string Or(string? v) => string.IsNullOrWhiteSpace(v) ? "-" : v.Trim();
        CuiInfoDenumire = Or(g.Denumire);
        CuiInfoNrRegCom = Or(g.NrRegCom);
        CuiInfoFormaJuridica = Or(g.FormaJuridica);
        CuiInfoFormaOrganizare = Or(g.FormaOrganizare);
        CuiInfoFormaProprietate = Or(g.FormaDeProprietate);
        CuiInfoCodCaen = Or(g.CodCaen);
        CuiInfoAct = Or(g.Act);
        CuiInfoDataInregistrare = Or(g.DataInregistrare);
        CuiInfoStareInregistrare = Or(g.StareInregistrare);
        CuiInfoOrganFiscal = Or(g.OrganFiscalCompetent);
        CuiInfoTelefon = Or(g.Telefon);
        CuiInfoFax = Or(g.Fax);
        CuiInfoCodPostal = Or(g.CodPostal);
        CuiInfoIban = Or(g.Iban);
        var f = entry.AdresaDomiciliuFiscal;
        CuiInfoAdresaFiscala = Or(JoinAddress(f?.DenumireStrada, f?.NumarStrada, f?.Detalii, f?.Localitate, f?.Judet, f?.CodPostal));
        var s = entry.AdresaSediuSocial;
        // Falls back to the one-line general address only when every structured part of the
        // registered office is blank or the block is missing.
        CuiInfoAdresaSediu = Or(JoinAddress(s?.DenumireStrada, s?.NumarStrada, s?.Detalii, s?.Localitate, s?.Judet, s?.CodPostal) is { Length: > 0 } a ? a : g.Adresa);

        var warnings = new List<string>();
        var tva = entry.InregistrareScopTva;
        // Only the first VAT period feeds the detail line.
        var period = tva?.PerioadeTva?.FirstOrDefault();
        // A missing block or a null flag counts as not registered, so the text shows "NU".
        CuiInfoPlatitorTvaBool = tva?.ScpTva == true;
        CuiInfoPlatitorTvaText = CuiInfoPlatitorTvaBool ? "DA" : "NU";
        // With a start date and a message but no end date, this gives "de la <start>, <message>",
        // because blank parts are dropped.
        CuiInfoPlatitorTvaDetaliu = period is null ? "" : JoinAddress(
            Labeled("de la", period.DataInceput), Labeled("până la", period.DataSfarsit), period.Mesaj);

        var rtvai = entry.InregistrareRtvai;
        CuiInfoTvaIncasareBool = rtvai?.StatusTvaIncasare == true;
        CuiInfoTvaIncasareText = CuiInfoTvaIncasareBool ? "DA" : "NU";
        CuiInfoTvaIncasareDetaliu = JoinAddress(Labeled("de la", rtvai?.DataInceput), Labeled("până la", rtvai?.DataSfarsit));

        var split = entry.InregistrareSplitTva;
        CuiInfoSplitTvaBool = split?.StatusSplitTva == true;
        CuiInfoSplitTvaText = CuiInfoSplitTvaBool ? "DA" : "NU";
        CuiInfoSplitTvaDetaliu = JoinAddress(Labeled("de la", split?.DataInceput), Labeled("anulat", split?.DataAnulare));

        var inactiv = entry.StareInactiv;
        CuiInfoInactivBool = inactiv?.StatusInactivi == true;
        CuiInfoInactivText = CuiInfoInactivBool ? "INACTIV" : "ACTIV";
        CuiInfoInactivDetaliu = JoinAddress(Labeled("inactivat", inactiv?.DataInactivare), Labeled("reactivat", inactiv?.DataReactivare),
            Labeled("radiat", inactiv?.DataRadiere));

        CuiInfoEFacturaBool = g.StatusEFactura;
        CuiInfoEFacturaText = g.StatusEFactura ? "Înscrisă în Registrul RO e-Factura" : "Neînscrisă în Registrul RO e-Factura";

        if (CuiInfoInactivBool)
            warnings.Add("Firma este declarată inactivă fiscal.");
        // Deregistration is flagged from a removal date or from the registration state containing
        // "RADIAT" in any case, independently of the inactive flag.
        if (!string.IsNullOrWhiteSpace(inactiv?.DataRadiere) || (g.StareInregistrare ?? "").Contains("RADIAT", StringComparison.OrdinalIgnoreCase))
            warnings.Add("Firma figurează ca radiată.");
        if (CuiInfoSplitTvaBool)
            warnings.Add("Firma aplică plata defalcată a TVA (split TVA).");
        if (!g.StatusEFactura)
            warnings.Add("Firma nu este înscrisă în Registrul RO e-Factura.");
        return warnings;
    }

    /// <summary>
    /// Gives null for blank values so JoinAddress drops them; for example, ("anulat", " x ") gives
    /// "anulat x".
    /// </summary>
    private static string? Labeled(string label, string? value) => string.IsNullOrWhiteSpace(value) ? null : $"{label} {value.Trim()}";

    /// <summary>
    /// Used as a general comma joiner, not only for addresses: blank parts are skipped, the rest
    /// trimmed, and all-blank input gives "".
    /// </summary>
    private static string JoinAddress(params string?[] parts) =>
        string.Join(", ", parts.Where(p => !string.IsNullOrWhiteSpace(p)).Select(p => p!.Trim()));
}
