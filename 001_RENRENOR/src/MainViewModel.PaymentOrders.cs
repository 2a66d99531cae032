/*
 * Payment orders (OP / FV) in the view model: the company list and the archive of the chosen
 * company, the form (new, load, save, delete, print), its validation with the outputs the form
 * shows (amount in words, banks and BICs, invalid fields, QR code), the treasury IBAN, and the
 * payer companies (save, ANAF lookup, change). Storage, rules and the PDF live in
 * Infrastructure/PaymentOrders; while _paymentOrderValidationQuiet is set, a bulk fill of the form
 * neither marks it dirty nor revalidates it.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.InteropServices.WindowsRuntime;
using Microsoft.UI.Xaml.Media.Imaging;
using RENRENOR.Infrastructure;
using RENRENOR.Infrastructure.Fiscal;
using RENRENOR.Infrastructure.PaymentOrders;

namespace RENRENOR;

public sealed partial class MainViewModel : INotifyPropertyChanged
{
    /// <summary>The last generated e-mail subject; a subject the user typed is left alone.</summary>
    private string _paymentOrderAutoSubject = "";

    public bool IsPaymentOrderEmailBusy
    {
        get => _isPaymentOrderEmailBusy;
        // No equality check here, so each set notifies even when the value is unchanged; it also
        // notifies PaymentOrderCanSendEmail and re-queries the send command, so both re-read the
        // busy state.
        private set
        {
            _isPaymentOrderEmailBusy = value;
            OnPropertyChanged(nameof(IsPaymentOrderEmailBusy));
            OnPropertyChanged(nameof(PaymentOrderCanSendEmail));
            (SendPaymentOrderEmailCommand as RelayCommand)?.RaiseCanExecuteChanged();
        }
    }

    /// <summary>Common path of the form fields: store (null as ""), notify, dirty, revalidate.</summary>
    private void SetPaymentOrderField(ref string field, string value, string propertyName)
    {
        // A null from a binding is stored as "", which keeps the field non-null for later calls
        // such as Trim.
        value ??= "";
        // An equal value returns before anything else, so re-setting the same text neither marks
        // the form unsaved nor revalidates it.
        if (field == value) return;
        field = value;
        OnPropertyChanged(propertyName);
        MarkPaymentOrderDirty();
        RefreshPaymentOrderEmailSubject();
        RefreshPaymentOrderValidation();
    }

    private void MarkPaymentOrderDirty()
    {
        // During a quiet bulk fill the saved flag is left alone; NewPaymentOrder and
        // LoadPaymentOrder set it themselves once the fill ends.
        if (!_paymentOrderValidationQuiet) PaymentOrderIsSaved = false;
    }

    private void LoadPaymentOrderCompanies()
    {
        // Rebuilds the list from storage, then reapplies the current search so the filtered list
        // matches the new items.
        PaymentOrderCompanies.Clear();
        foreach (var company in PaymentOrderService.LoadCompanies()) PaymentOrderCompanies.Add(company);
        ApplyPaymentOrderCompanyFilter();
    }

    private void ApplyPaymentOrderCompanyFilter()
    {
        // Blank text after trimming shows every company. Otherwise a name match ignores case in
        // the current culture and a CIF match ignores case ordinally; " 123 " becomes "123" and
        // matches any CIF containing it.
        var text = PaymentOrderCompanySearchText.Trim();
        FilteredPaymentOrderCompanies.Clear();
        foreach (var company in PaymentOrderCompanies.Where(c => text.Length == 0
                     || c.Name.Contains(text, StringComparison.CurrentCultureIgnoreCase)
                     || c.Cif.Contains(text, StringComparison.OrdinalIgnoreCase)))
            FilteredPaymentOrderCompanies.Add(company);
    }

    private void ApplyPaymentOrderArchiveFilter()
    {
        var text = PaymentOrderArchiveSearchText.Trim();
        FilteredPaymentOrderDocuments.Clear();
        // Matches on the document's ToString text, so the search covers whatever that text
        // includes.
        foreach (var document in PaymentOrderDocuments.Where(d => text.Length == 0 || d.ToString().Contains(text, StringComparison.CurrentCultureIgnoreCase)))
            FilteredPaymentOrderDocuments.Add(document);
    }

    private void RefreshPaymentOrderCatalogSuggestions()
    {
        // Both suggestion lists are rebuilt from the service catalogs, each filtered by its own
        // search text.
        PaymentOrderTreasurySuggestions.Clear();
        foreach (var item in PaymentOrderService.Search(PaymentOrderService.Treasuries, PaymentOrderTreasurySearchText))
            PaymentOrderTreasurySuggestions.Add(item);
        PaymentOrderObligationSuggestions.Clear();
        foreach (var item in PaymentOrderService.Search(PaymentOrderService.Obligations, PaymentOrderObligationSearchText))
            PaymentOrderObligationSuggestions.Add(item);
    }

    /// <summary>The beneficiary IBAN from the chosen treasury code and budget account.</summary>
    private void ComputePaymentOrderTreasuryIban()
    {
        var iban = PaymentOrderService.TreasuryIban(PaymentOrderTreasuryCode, PaymentOrderTaxObligationCode);
        // With no IBAN for this pair of codes, the beneficiary IBAN already on the form is kept
        // and only the status text prompts for a choice.
        if (iban is null)
        {
            PaymentOrderStatusText = "Alege trezoreria și contul bugetar pentru IBAN-ul trezoreriei.";
            return;
        }
        PaymentOrderBeneficiaryIban = iban;
        PaymentOrderStatusText = $"IBAN trezorerie: {iban}";
    }

    private void LoadPaymentOrderDocuments()
    {
        PaymentOrderDocuments.Clear();
        // With no company selected the archive stays empty, and the filter still runs so the
        // filtered list is cleared too.
        if (SelectedPaymentOrderCompany is { } company)
            foreach (var document in PaymentOrderService.LoadDocuments(company.Cif)) PaymentOrderDocuments.Add(document);
        ApplyPaymentOrderArchiveFilter();
    }

    /// <summary>An empty form of the current type, with the selected company as payer and the next number.</summary>
    private void NewPaymentOrder()
    {
        var company = SelectedPaymentOrderCompany;
        // Silences the dirty flag, subject and validation for every setter FillPaymentOrder calls;
        // the finally clears the flag even if a setter throws.
        _paymentOrderValidationQuiet = true;
        try
        {
            // A fresh Id, as 32 hex digits without hyphens, so the new form no longer carries the
            // Id of a loaded document.
            _paymentOrderId = Guid.NewGuid().ToString("N");
            SelectedPaymentOrder = null;
            FillPaymentOrder(new PaymentOrderDocument
            {
                Type = PaymentOrderType,
                PayerName = company?.Name ?? "",
                PayerCif = company?.Cif ?? "",
                PayerAddress = company?.Address ?? "",
                PayerIban = company?.Iban ?? "",
                IssueDate = DateTime.Today.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture),
            });
        }
        finally
        {
            _paymentOrderValidationQuiet = false;
        }
        // Numbering runs after the quiet block, using the type just filled in; the subject and
        // validation then run once on the complete form.
        PaymentOrderIsSaved = false;
        AssignNextPaymentOrderNumber();
        RefreshPaymentOrderEmailSubject();
        RefreshPaymentOrderValidation();
        PaymentOrderStatusText = "Completează formularul.";
    }

    private void LoadPaymentOrder(PaymentOrderDocument document)
    {
        _paymentOrderValidationQuiet = true;
        try
        {
            // BuildPaymentOrder reuses this Id, so a later save or print refers to the loaded
            // document.
            _paymentOrderId = document.Id;
            FillPaymentOrder(document);
        }
        finally
        {
            _paymentOrderValidationQuiet = false;
        }
        // The form now matches the stored document, so it starts out saved.
        PaymentOrderIsSaved = true;
        RefreshPaymentOrderEmailSubject();
        RefreshPaymentOrderValidation();
        PaymentOrderStatusText = $"Document încărcat: {document.Type} nr. {document.Number}.";
    }

    /// <summary>
    /// Relies on the caller having set _paymentOrderValidationQuiet; called on its own, each
    /// assignment could mark the form dirty and revalidate it.
    /// </summary>
    private void FillPaymentOrder(PaymentOrderDocument d)
    {
        PaymentOrderType = d.Type;
        PaymentOrderNumber = d.Number;
        PaymentOrderAmount = d.Amount;
        PaymentOrderPayerName = d.PayerName;
        PaymentOrderPayerCif = d.PayerCif;
        PaymentOrderPayerAddress = d.PayerAddress;
        PaymentOrderPayerIban = d.PayerIban;
        PaymentOrderCommitmentCode = d.CommitmentCode;
        PaymentOrderIndicator = d.Indicator;
        PaymentOrderProgramCode = d.ProgramCode;
        PaymentOrderBeneficiaryName = d.BeneficiaryName;
        PaymentOrderBeneficiaryCif = d.BeneficiaryCif;
        PaymentOrderBeneficiaryIban = d.BeneficiaryIban;
        PaymentOrderEvidenceNumber = d.EvidenceNumber;
        PaymentOrderObligation = d.Obligation;
        PaymentOrderTransferType = d.TransferType;
        PaymentOrderIssueDate = d.IssueDate;
        PaymentOrderDebitDate = d.DebitDate;
        PaymentOrderExp = d.Exp;
        PaymentOrderTreasuryCode = d.TreasuryCode;
        PaymentOrderTaxObligationCode = d.TaxObligationCode;
    }

    /// <summary>
    /// The next number comes from the service, per company CIF ("" when none is selected) and
    /// document type.
    /// </summary>
    private void AssignNextPaymentOrderNumber() =>
        PaymentOrderNumber = PaymentOrderService.NextNumber(SelectedPaymentOrderCompany?.Cif ?? "", PaymentOrderType)
            .ToString(CultureInfo.InvariantCulture);

    private void RefreshPaymentOrderEmailSubject()
    {
        // Skipped during a quiet fill; the caller refreshes the subject once afterwards.
        if (_paymentOrderValidationQuiet) return;
        // Overwrites only an empty subject or one still equal to the last generated text. After
        // the user edits it, it stays; if the user clears it, the next refresh generates it again.
        if (PaymentOrderEmailSubject.Length > 0 && PaymentOrderEmailSubject != _paymentOrderAutoSubject) return;
        _paymentOrderAutoSubject = BuildPaymentOrderEmailSubject();
        PaymentOrderEmailSubject = _paymentOrderAutoSubject;
    }

    /// <summary>
    /// An OP form yields "Ordin de plată nr. 12 din …", any other type "Foaie de vărsământ nr. 12
    /// din …"; " – " and the payer name are appended only when the name is not blank.
    /// </summary>
    private string BuildPaymentOrderEmailSubject() =>
        $"{(PaymentOrderIsOp ? "Ordin de plată" : "Foaie de vărsământ")} nr. {PaymentOrderNumber} din {PaymentOrderIssueDate}"
        + (string.IsNullOrWhiteSpace(PaymentOrderPayerName) ? "" : " – " + PaymentOrderPayerName);

    /// <summary>Validity, invalid fields, amount in words, banks and the QR code of the form.</summary>
    private void RefreshPaymentOrderValidation()
    {
        // Skipped during a quiet fill; the caller runs it once afterwards.
        if (_paymentOrderValidationQuiet) return;
        // Validates the trimmed and normalized copy of the form, not the raw field text.
        var d = BuildPaymentOrder();
        var validation = PaymentOrderService.Validate(d);
        PaymentOrderIsValid = validation.IsValid;
        // The names of the invalid fields, comma-separated; empty when the form is valid.
        PaymentOrderInvalidCsv = string.Join(",", validation.InvalidFields);
        PaymentOrderAmountWords = PaymentOrderService.AmountInWords(d.Amount);
        (PaymentOrderPayerBank, PaymentOrderPayerBic) = PaymentOrderService.BankOf(d.PayerIban);
        (PaymentOrderBeneficiaryBank, PaymentOrderBeneficiaryBic) = PaymentOrderService.BankOf(d.BeneficiaryIban);
        PaymentOrderPayerBankText = BankText(d.PayerIban, PaymentOrderPayerBank, PaymentOrderPayerBic);
        PaymentOrderBeneficiaryBankText = BankText(d.BeneficiaryIban, PaymentOrderBeneficiaryBank, PaymentOrderBeneficiaryBic);
        // The QR image is drawn only for a valid form; null clears a previous image.
        PaymentOrderBarcodeImage = validation.IsValid ? BarcodeImage(PaymentOrderPdfExporter.BarcodeMatrix(d)) : null;
    }

    /// <summary>
    /// Checked in order: blank IBAN gives "", an invalid IBAN gives "IBAN invalid", an empty bank
    /// name gives "Bancă necunoscută", otherwise "Bank (BIC)".
    /// </summary>
    private static string BankText(string iban, string bank, string bic) =>
        string.IsNullOrWhiteSpace(iban) ? ""
        : !PaymentOrderService.IsValidIban(iban) ? "IBAN invalid"
        : bank.Length == 0 ? "Bancă necunoscută"
        : $"{bank} ({bic})";

    private static WriteableBitmap BarcodeImage(ZXing.Common.BitMatrix matrix)
    {
        // Each module becomes a 4×4 pixel block, so a 25×25 matrix gives a 100×100 bitmap.
        const int scale = 4;
        var bitmap = new WriteableBitmap(matrix.Width * scale, matrix.Height * scale);
        // Four bytes per pixel; the three colour bytes get the same grey value, and the fourth
        // byte is alpha.
        var pixels = new byte[bitmap.PixelWidth * bitmap.PixelHeight * 4];
        for (var y = 0; y < bitmap.PixelHeight; y++)
            for (var x = 0; x < bitmap.PixelWidth; x++)
            {
                var i = (y * bitmap.PixelWidth + x) * 4;
                // Dividing by the scale maps each pixel back to its module: a set module gives
                // black (0), an unset one white (255).
                pixels[i] = pixels[i + 1] = pixels[i + 2] = matrix[x / scale, y / scale] ? (byte)0 : (byte)255;
                pixels[i + 3] = 255;
            }
        // Copies the pixels into the bitmap's buffer; Invalidate makes the image redraw with them.
        using (var stream = bitmap.PixelBuffer.AsStream()) stream.Write(pixels, 0, pixels.Length);
        bitmap.Invalidate();
        return bitmap;
    }

    /// <summary>
    /// Text fields are trimmed and both IBANs normalized; TransferType, DebitDate and Exp are
    /// copied as they are, and CompanyCif is "" when no company is selected.
    /// </summary>
    private PaymentOrderDocument BuildPaymentOrder() => new()
    {
        Id = _paymentOrderId,
        CompanyCif = SelectedPaymentOrderCompany?.Cif ?? "",
        Type = PaymentOrderType,
        Number = PaymentOrderNumber.Trim(),
        Amount = PaymentOrderAmount.Trim(),
        PayerName = PaymentOrderPayerName.Trim(),
        PayerCif = PaymentOrderPayerCif.Trim(),
        PayerAddress = PaymentOrderPayerAddress.Trim(),
        PayerIban = PaymentOrderService.NormalizeIban(PaymentOrderPayerIban),
        CommitmentCode = PaymentOrderCommitmentCode.Trim(),
        Indicator = PaymentOrderIndicator.Trim(),
        ProgramCode = PaymentOrderProgramCode.Trim(),
        BeneficiaryName = PaymentOrderBeneficiaryName.Trim(),
        BeneficiaryCif = PaymentOrderBeneficiaryCif.Trim(),
        BeneficiaryIban = PaymentOrderService.NormalizeIban(PaymentOrderBeneficiaryIban),
        EvidenceNumber = PaymentOrderEvidenceNumber.Trim(),
        Obligation = PaymentOrderObligation.Trim(),
        TransferType = PaymentOrderTransferType,
        IssueDate = PaymentOrderIssueDate.Trim(),
        DebitDate = PaymentOrderDebitDate,
        Exp = PaymentOrderExp,
        TreasuryCode = PaymentOrderTreasuryCode.Trim(),
        TaxObligationCode = PaymentOrderTaxObligationCode.Trim(),
    };

    private void SavePaymentOrder()
    {
        var document = BuildPaymentOrder();
        try
        {
            // Save returns a validation result; an invalid one leaves the form unsaved and shows
            // its message, and an exception is reported the same way.
            var validation = PaymentOrderService.Save(document);
            if (!validation.IsValid)
            {
                PaymentOrderStatusText = validation.Message;
                return;
            }
        }
        catch (Exception ex)
        {
            PaymentOrderStatusText = "Salvare eșuată: " + ex.Message;
            return;
        }
        PaymentOrderIsSaved = true;
        // The archive is reloaded so the saved document appears in it.
        LoadPaymentOrderDocuments();
        // The backing field keeps the form as it is instead of reloading it from the archive.
        _selectedPaymentOrder = PaymentOrderDocuments.FirstOrDefault(d => d.Id == document.Id);
        // Notifies the list so it shows the selection without running the property setter.
        OnPropertyChanged(nameof(SelectedPaymentOrder));
        (DeletePaymentOrderCommand as RelayCommand)?.RaiseCanExecuteChanged();
        PaymentOrderStatusText = $"Document salvat: {document.Type} nr. {document.Number}.";
    }

    private void DeletePaymentOrder()
    {
        if (SelectedPaymentOrder is not { } document) return;
        // The question box offers Yes and No; any answer other than Yes leaves the document in
        // place.
        const uint MbYesNoQuestion = 0x04 | 0x20;
        const int IdYes = 6;
        if (ShowMessage($"Ștergi {document.Type} nr. {document.Number} din {document.IssueDate}?", "Ordine de plată", MbYesNoQuestion) != IdYes)
            return;
        try
        {
            // If deletion throws, the archive and the form stay as they were.
            PaymentOrderService.Delete(document.Id);
        }
        catch (Exception ex)
        {
            PaymentOrderStatusText = "Ștergere eșuată: " + ex.Message;
            return;
        }
        LoadPaymentOrderDocuments();
        // When the deleted document is the one on the form, the form resets to a new document;
        // otherwise only the archive selection is cleared.
        if (document.Id == _paymentOrderId) NewPaymentOrder();
        else SelectedPaymentOrder = null;
        PaymentOrderStatusText = $"Document șters: {document.Type} nr. {document.Number}.";
    }

    /// <summary>Writes the PDF to the temp folder and hands it to the system's "print" verb.</summary>
    private async void PrintPaymentOrderAsync()
    {
        // Prints the form as it stands, unsaved edits included, after validating it.
        var document = BuildPaymentOrder();
        var validation = PaymentOrderService.Validate(document);
        if (!validation.IsValid)
        {
            PaymentOrderStatusText = validation.Message;
            return;
        }
        // Read here, before the background task, so the task uses the value at the time of the
        // click.
        var twoPerPage = PaymentOrderTwoPerPage;
        // Yields a file such as "RENRENOR/OP_12.pdf" in the temp folder; any type other than "FV"
        // gets "OP_", a blank number gives "document", and printing the same number again
        // overwrites the file.
        var path = Path.Combine(Path.GetTempPath(), "RENRENOR",
            $"{(document.Type == "FV" ? "FV_" : "OP_")}{(string.IsNullOrWhiteSpace(document.Number) ? "document" : document.Number)}.pdf");
        PaymentOrderStatusText = "Se trimite la imprimantă…";
        try
        {
            // Folder creation, export and the shell call run off the UI thread; the await resumes
            // on the UI context for the status updates.
            await Task.Run(() =>
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path)!);
                PaymentOrderPdfExporter.Export(path, document, twoPerPage);
                Process.Start(new ProcessStartInfo(path) { UseShellExecute = true, Verb = "print", CreateNoWindow = true });
            });
            PaymentOrderStatusText = "Documentul a fost trimis la imprimantă.";
        }
        catch (Exception ex)
        {
            // Any failure from the folder, the export or the process start ends here; async void
            // has no caller to catch it.
            PaymentOrderStatusText = "Tipărire eșuată: " + ex.Message;
        }
    }

    /// <summary>Saves the company typed in the company fields and selects it.</summary>
    private void SavePaymentOrderCompany()
    {
        // Validates the raw text, but the stored Cif keeps only the digits, so "RO 12 34" is saved
        // as "1234".
        var check = CuiValidationService.Validate(PaymentOrderCompanyCif);
        if (!check.IsValid)
        {
            PaymentOrderCompanyStatusText = check.Message;
            return;
        }
        if (string.IsNullOrWhiteSpace(PaymentOrderCompanyName))
        {
            PaymentOrderCompanyStatusText = "Completează denumirea firmei.";
            return;
        }
        // The IBAN is optional: a blank one passes, while a non-blank one must be valid.
        if (PaymentOrderCompanyIban.Trim().Length > 0 && !PaymentOrderService.IsValidIban(PaymentOrderCompanyIban))
        {
            PaymentOrderCompanyStatusText = "IBAN invalid.";
            return;
        }
        var company = new PaymentOrderCompany
        {
            Cif = new string(PaymentOrderCompanyCif.Where(char.IsDigit).ToArray()),
            Name = PaymentOrderCompanyName.Trim(),
            Address = PaymentOrderCompanyAddress.Trim(),
            Iban = PaymentOrderService.NormalizeIban(PaymentOrderCompanyIban),
        };
        try
        {
            PaymentOrderService.SaveCompany(company);
        }
        catch (Exception ex)
        {
            PaymentOrderCompanyStatusText = "Salvare eșuată: " + ex.Message;
            return;
        }
        LoadPaymentOrderCompanies();
        PaymentOrderCompanyStatusText = $"Firma {company.Name} a fost salvată.";
        // Selects the reloaded list item with the same CIF; the object built here is used only if
        // the reload does not contain it.
        SelectedPaymentOrderCompany = PaymentOrderCompanies.FirstOrDefault(c => c.Cif == company.Cif) ?? company;
    }

    /// <summary>Fills the company fields from ANAF for the CUI typed; the user then saves.</summary>
    private async void LookupPaymentOrderCompanyAnafAsync()
    {
        // Ignores a second click while a lookup is running.
        if (IsPaymentOrderCompanyLookupBusy) return;
        var check = CuiValidationService.Validate(PaymentOrderCompanyCif);
        if (!check.IsValid)
        {
            PaymentOrderCompanyStatusText = check.Message;
            return;
        }
        IsPaymentOrderCompanyLookupBusy = true;
        PaymentOrderCompanyStatusText = "Se interoghează ANAF…";
        try
        {
            // A null answer, or one without general data, counts as not found.
            var company = (await AnafService.LookupAsync(PaymentOrderCompanyCif))?.DateGenerale;
            if (company is null)
            {
                PaymentOrderCompanyStatusText = "CUI-ul nu a fost găsit la ANAF.";
                return;
            }
            PaymentOrderCompanyName = company.Denumire ?? "";
            PaymentOrderCompanyAddress = company.Adresa ?? "";
            // Name and address are always replaced ("" when missing), but the IBAN only when ANAF
            // supplies one, so an IBAN the user typed is kept otherwise.
            if (!string.IsNullOrWhiteSpace(company.Iban)) PaymentOrderCompanyIban = company.Iban;
            PaymentOrderCompanyStatusText = "Date preluate de la ANAF. Verifică și salvează firma.";
        }
        catch (Exception ex)
        {
            PaymentOrderCompanyStatusText = "ANAF: " + ex.Message;
        }
        finally
        {
            // Runs on the not-found return as well, so the busy flag is always cleared.
            IsPaymentOrderCompanyLookupBusy = false;
        }
    }

    /// <summary>Back to the company list, freshly read, with empty company fields.</summary>
    private void ChangePaymentOrderCompany()
    {
        // Clears the selection before reloading, so the company list starts with nothing chosen.
        SelectedPaymentOrderCompany = null;
        LoadPaymentOrderCompanies();
        PaymentOrderCompanyCif = "";
        PaymentOrderCompanyName = "";
        PaymentOrderCompanyAddress = "";
        PaymentOrderCompanyIban = "";
        PaymentOrderCompanyStatusText = "Alege o firmă sau adaugă una nouă.";
    }
}
