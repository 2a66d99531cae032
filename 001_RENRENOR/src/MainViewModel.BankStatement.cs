/*
 * The credit-line MT940 and JSON exports of a parsed bank statement, beside the MT940 export of
 * MainViewModel.6.cs and through the same document exporter.
 */
using RENRENOR.Infrastructure.BankStatement;
using RENRENOR.Infrastructure.Notifications;
using System.ComponentModel;
using Windows.Storage.Pickers;

namespace RENRENOR;

public sealed partial class MainViewModel : INotifyPropertyChanged
{
    /// <summary>
    /// One MT940 block for each credit-line contract that has lines, in one file, with the
    /// credit-line validation report beside it.
    /// </summary>
    private async void ExportBankCreditLineMt940Async()
    {
        var data = _lastBankStatementParse;
        if (data is null || !ValidateCreditLineStatements(data)) return;

        var picker = new FileSavePicker();
        picker.FileTypeChoices.Add("MT940 / STA", new List<string> { ".sta" });
        picker.SuggestedFileName = Path.GetFileNameWithoutExtension(data.SourcePdf) + "_linii_credit";
        WinRT.Interop.InitializeWithWindow.Initialize(picker, WinRT.Interop.WindowNative.GetWindowHandle(App.MainWindow));
        var file = await picker.PickSaveFileAsync();
        if (file is null) return;
        try
        {
            System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
            var text = string.Concat(data.CreditLineStatements
                .Where(item => item.Lines != null && item.Lines.Count > 0)
                .Select(item => BankStatementDocumentExporter.BuildMt940(new BankStatementParseResult { Lines = item.Lines, Currency = item.Currency })));
            File.WriteAllText(file.Path, text, System.Text.Encoding.GetEncoding(1252));
            File.WriteAllText(Path.ChangeExtension(file.Path, ".validation.txt"), BankStatementDocumentExporter.BuildCreditLineValidationReport(data));
            BankStatementStatusText = $"MT940 linii de credit exportat: {file.Path}";
            AppToastService.ShowSuccess("Fișier MT940 pentru liniile de credit exportat.");
        }
        catch (Exception ex)
        {
            BankStatementStatusText = $"Export eșuat: {ex.Message}";
        }
    }

    private async void ExportBankStatementJsonAsync()
    {
        var data = _lastBankStatementParse;
        if (data is null) return;

        var picker = new FileSavePicker();
        picker.FileTypeChoices.Add("JSON", new List<string> { ".json" });
        picker.SuggestedFileName = Path.GetFileNameWithoutExtension(data.SourcePdf);
        WinRT.Interop.InitializeWithWindow.Initialize(picker, WinRT.Interop.WindowNative.GetWindowHandle(App.MainWindow));
        var file = await picker.PickSaveFileAsync();
        if (file is null) return;
        try
        {
            File.WriteAllText(file.Path, BankStatementDocumentExporter.BuildJson(data));
            BankStatementStatusText = $"JSON exportat: {file.Path}";
            AppToastService.ShowSuccess("Fișier JSON exportat.");
        }
        catch (Exception ex)
        {
            BankStatementStatusText = $"Export eșuat: {ex.Message}";
        }
    }
}
