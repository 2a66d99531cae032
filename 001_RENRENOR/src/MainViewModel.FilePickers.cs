/*
 * Lets the user pick files through Windows pickers and then exports or loads bank and payment
 * documents. A bank statement export writes the reconciled selection as Windows-1252 MT940 text
 * and puts a validation report next to it. A payment order is validated before a save location is
 * asked for, then written as a PDF. A PDF statement is parsed, with a password prompt when one is
 * needed, and applied to the view model. Two helpers return a chosen ZIP path for opening or
 * saving.
 */
using RENRENOR.Infrastructure.BankStatement;
using RENRENOR.Infrastructure.Notifications;
using RENRENOR.Infrastructure.PaymentOrders;
using Saga.Manager.Data;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Windows.Storage.Pickers;

namespace RENRENOR;

public sealed partial class MainViewModel : INotifyPropertyChanged
{
    /// <summary>
    /// Builds the export from the last parsed statement and the currently selected lines before any
    /// picker is shown.
    /// </summary>
    private async void ExportBankStatementMt940Async()
    {
        var selected = GetSelectedBankStatementLines();
        var exportResult = BuildSelectedBankStatement(_lastBankStatementParse, selected);
        // A selection that fails validation is exported only when ForceBankStatementExport is set.
        if (!exportResult.ValidationPassed && !ForceBankStatementExport)
        {
            AppToastService.ShowWarning("Export blocat: selecția nu este reconciliată.");
            return;
        }

        var picker = new FileSavePicker();
        picker.FileTypeChoices.Add("MT940 / STA", new List<string> { ".sta" });
        picker.SuggestedFileName = Path.GetFileNameWithoutExtension(exportResult.SourcePdf);
        // In a WinUI 3 desktop app a picker needs the main window handle as its owner, or it fails
        // when shown.
        WinRT.Interop.InitializeWithWindow.Initialize(picker, WinRT.Interop.WindowNative.GetWindowHandle(App.MainWindow));
        var file = await picker.PickSaveFileAsync();
        // A cancelled picker ends the export without any message.
        if (file is null) return;
        try
        {
            // Code page 1252 is not available in .NET 8 until the code-pages provider is
            // registered, so GetEncoding(1252) depends on this call.
            System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
            File.WriteAllText(file.Path, BankStatementDocumentExporter.BuildMt940(exportResult), System.Text.Encoding.GetEncoding(1252));
            // The report goes beside the chosen file with the default UTF-8 encoding, so
            // "stmt.sta" gets "stmt.validation.txt".
            File.WriteAllText(Path.ChangeExtension(file.Path, ".validation.txt"), BankStatementDocumentExporter.BuildValidationReport(exportResult));
            BankStatementStatusText = $"MT940 exportat: {file.Path}";
            AppToastService.ShowSuccess("Fișier MT940 exportat.");
        }
        catch (Exception ex)
        {
            // A write failure is reported only in the status text, with no toast.
            BankStatementStatusText = $"Export eșuat: {ex.Message}";
        }
    }
    /// <summary>
    /// Validation runs first, so an invalid order never opens the picker.
    /// </summary>
    private async void ExportPaymentOrderPdfAsync()
    {
        var document = BuildPaymentOrder();
        var validation = PaymentOrderService.Validate(document);
        if (!validation.IsValid)
        {
            PaymentOrderStatusText = validation.Message;
            return;
        }

        var picker = new FileSavePicker();
        picker.FileTypeChoices.Add("Document PDF", new List<string> { ".pdf" });
        // Type "FV" with Number "12" suggests "FV_12". Any other type with a blank number suggests
        // "OP_document".
        picker.SuggestedFileName = $"{(document.Type == "FV" ? "FV_" : "OP_")}{(string.IsNullOrWhiteSpace(document.Number) ? "document" : document.Number)}";
        WinRT.Interop.InitializeWithWindow.Initialize(picker, WinRT.Interop.WindowNative.GetWindowHandle(App.MainWindow));
        var file = await picker.PickSaveFileAsync();
        if (file is null)
        {
            return;
        }

        try
        {
            // PaymentOrderTwoPerPage is passed through to choose the page layout.
            PaymentOrderPdfExporter.Export(file.Path, document, PaymentOrderTwoPerPage);
            PaymentOrderStatusText = $"PDF exportat: {file.Path}";
            AppToastService.ShowSuccess("PDF-ul a fost exportat.");
        }
        catch (Exception ex)
        {
            PaymentOrderStatusText = "Export PDF eșuat: " + ex.Message;
        }
    }
    private async void PickBankStatementAsync()
    {
        var picker = new FileOpenPicker();
        picker.FileTypeFilter.Add(".pdf");
        WinRT.Interop.InitializeWithWindow.Initialize(picker, WinRT.Interop.WindowNative.GetWindowHandle(App.MainWindow));
        var file = await picker.PickSingleFileAsync();
        if (file is null)
        {
            return;
        }

        var filePath = file.Path;
        try
        {
            BankStatementLog($"Citire extras: {Path.GetFileName(filePath)}");
            // ConfigureAwait(true) brings the method back to the UI thread, which the log and
            // ApplyParsedStatement update. A null result means opening was cancelled.
            var parse = await ParseStatementWithPasswordAsync(filePath).ConfigureAwait(true);
            if (parse is null)
            {
                BankStatementLog("Deschiderea extrasului a fost anulată.");
                return;
            }

            ApplyParsedStatement(parse);
        }
        catch (Exception ex)
        {
            BankStatementLog($"Eroare extras: {ex.Message}");
            AppToastService.ShowWarning(ex.Message);
        }
        finally
        {
            // Runs on success, cancel and error alike, so the busy flag is always cleared.
            IsBankStatementBusy = false;
        }
    }
    /// <summary>
    /// Returns the chosen path, or null if the picker is cancelled.
    /// </summary>
    private static async Task<string?> PickOpenZipAsync()
    {
        var picker = new FileOpenPicker();
        picker.FileTypeFilter.Add(".zip");
        WinRT.Interop.InitializeWithWindow.Initialize(picker, WinRT.Interop.WindowNative.GetWindowHandle(App.MainWindow));
        var file = await picker.PickSingleFileAsync();
        return file?.Path;
    }
    private static async Task<string?> PickSaveZipAsync(string suggestedFileName)
    {
        var picker = new FileSavePicker();
        picker.FileTypeChoices.Add("Arhivă ZIP", new List<string> { ".zip" });
        picker.SuggestedFileName = Path.GetFileNameWithoutExtension(suggestedFileName);
        WinRT.Interop.InitializeWithWindow.Initialize(picker, WinRT.Interop.WindowNative.GetWindowHandle(App.MainWindow));
        var file = await picker.PickSaveFileAsync();
        if (file is null)
        {
            return null;
        }

        try
        {
            // Any existing file is deleted so the caller starts from an empty archive. If the
            // delete throws an IOException it is ignored and the path is still returned.
            if (File.Exists(file.Path))
            {
                File.Delete(file.Path);
            }
        }
        catch (IOException)
        {
        }

        return file.Path;
    }
}
