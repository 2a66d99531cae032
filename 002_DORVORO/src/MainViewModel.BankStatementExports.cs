/*
 * Runs the file and folder pickers behind the view model's settings, bank-statement and archive
 * actions. The export handlers start from `_lastBankStatementParse`. They build the statement to
 * write, ask for a destination through a WinRT picker bound to the main window handle, and write
 * the document. MT940 exports also write a sibling validation report. Errors raised while writing
 * are caught and shown through status-text properties or toasts. The ZIP helpers only return a
 * chosen path and leave reading or writing the archive to their callers.
 */
using System;

using System.Collections.Generic;

using System.IO;

using System.Linq;

using System.Text;

using System.Threading.Tasks;

using RENRENOR.Infrastructure.BankStatement;

using RENRENOR.Infrastructure.Notifications;

using Windows.Storage.Pickers;

namespace RENRENOR;



public sealed partial class MainViewModel

{

    #region Setari

    private async void BrowseSagaRootAsync()

    {

        try

        {

            var picker = new FolderPicker();



            picker.SuggestedStartLocation = PickerLocationId.ComputerFolder;

            // A WinRT FolderPicker needs at least one entry in FileTypeFilter, so "*" is added to
            // accept anything.
            picker.FileTypeFilter.Add("*");



            // If App.MainWindow is null, the picker is still initialized, but with a zero handle.
            var windowHandle = IntPtr.Zero;



            if (App.MainWindow != null)

                windowHandle = WinRT.Interop.WindowNative.GetWindowHandle(App.MainWindow);



            WinRT.Interop.InitializeWithWindow.Initialize(picker, windowHandle);



            var folder = await picker.PickSingleFolderAsync();



            // Folders with an empty or whitespace path are ignored, so StoreSagaRoot only receives
            // a usable file-system path.
            if (folder != null && !string.IsNullOrWhiteSpace(folder.Path))

                StoreSagaRoot(folder.Path);

        }

        catch (Exception ex)

        {

            // Picker failures appear in the settings status line, not as a toast.
            SettingsStatusText = "Nu s-a putut deschide selectorul de folder: " + ex.Message;

        }

    }

    #endregion



    #region Extrase bancare

    private async void ExportCreditLineMt940()

    {

        var parse = _lastBankStatementParse;



        // Unlike the main MT940 export, ForceBankStatementExport cannot bypass this check.
        if (!ValidateCreditLineStatements(parse))

        {

            AppToastService.ShowWarning(

                "Export blocat: extrasul liniei de credit nu a trecut controlul.");

            return;

        }



        // Lines from every credit-line statement are merged into one date-ordered list. OrderBy is
        // stable, so same-date lines keep their source order. For example, statement A with lines
        // dated the 3rd and the 1st, plus statement B dated the 2nd, gives 1st, 2nd, 3rd.
        var lines = parse.CreditLineStatements

            .SelectMany(item => item.Lines)

            .OrderBy(line => line.Date)

            .ToList();



        // This builds a separate statement that reuses the header fields of the main parse. Its
        // account is the fixed value "LINII-CREDIT" and its lines are the merged list.
        var creditLineStatement = new BankStatementParseResult

        {

            BankName = parse.BankName,

            AccountOwner = parse.AccountOwner,

            Iban = parse.Iban,

            StatementAccount = "LINII-CREDIT",

            StatementStart = parse.StatementStart,

            StatementEnd = parse.StatementEnd,

            Currency = parse.Currency,

            SourcePdf = parse.SourcePdf,

            Lines = lines,

            CreditLineStatements = parse.CreditLineStatements

        };



        var picker = new FileSavePicker();



        picker.FileTypeChoices.Add("MT940 / STA linie de credit", new List<string> { ".sta" });

        // For example, a source "extras.pdf" suggests "extras-linie-credit".
        picker.SuggestedFileName = Path.GetFileNameWithoutExtension(parse.SourcePdf) + "-linie-credit";



        WinRT.Interop.InitializeWithWindow.Initialize(

            picker,

            WinRT.Interop.WindowNative.GetWindowHandle(App.MainWindow));



        var file = await picker.PickSaveFileAsync();



        if (file == null)

            return;



        try

        {

            // The code-pages provider must be registered before GetEncoding(1252) can resolve
            // Windows-1252 on .NET.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);



            File.WriteAllText(

                file.Path,

                BankStatementDocumentExporter.BuildMt940(creditLineStatement),

                Encoding.GetEncoding(1252));



            // ChangeExtension turns "x.sta" into "x.validation.txt". This report is built from the
            // full parse, not from the merged statement.
            File.WriteAllText(

                Path.ChangeExtension(file.Path, ".validation.txt"),

                BankStatementDocumentExporter.BuildCreditLineValidationReport(parse));



            BankStatementStatusText = "MT940 linie de credit exportat: " + file.Path;

            AppToastService.ShowSuccess("Extrasul liniei de credit a fost exportat separat.");

        }

        catch (Exception ex)

        {

            // If the .sta file was written but the report failed, the .sta file remains on disk.
            BankStatementStatusText = "Export linie de credit eșuat: " + ex.Message;

        }

    }



    private async void ExportBankStatementJson()

    {

        // The JSON export covers only the selected lines and has no reconciliation gate.
        var selectedLines = GetSelectedBankStatementLines();

        var statement = BuildSelectedBankStatement(_lastBankStatementParse, selectedLines);



        var picker = new FileSavePicker();



        picker.FileTypeChoices.Add("Document JSON", new List<string> { ".json" });

        picker.SuggestedFileName = Path.GetFileNameWithoutExtension(statement.SourcePdf);



        WinRT.Interop.InitializeWithWindow.Initialize(

            picker,

            WinRT.Interop.WindowNative.GetWindowHandle(App.MainWindow));



        var file = await picker.PickSaveFileAsync();



        if (file == null)

            return;



        try

        {

            File.WriteAllText(file.Path, BankStatementDocumentExporter.BuildJson(statement));



            // The written path is kept in BankStatementJsonPath.
            BankStatementJsonPath = file.Path;

            BankStatementStatusText = "JSON exportat: " + file.Path;

            AppToastService.ShowSuccess("Fișier JSON exportat.");

        }

        catch (Exception ex)

        {

            BankStatementStatusText = "Export JSON eșuat: " + ex.Message;

        }

    }



    private async void ExportBankStatementMt940()

    {

        var selectedLines = GetSelectedBankStatementLines();

        var statement = BuildSelectedBankStatement(_lastBankStatementParse, selectedLines);



        // An unreconciled selection is exported only when ForceBankStatementExport is set.
        if (!statement.ValidationPassed && !ForceBankStatementExport)

        {

            AppToastService.ShowWarning("Export blocat: selecția nu este reconciliată.");

            return;

        }



        var picker = new FileSavePicker();



        picker.FileTypeChoices.Add("MT940 / STA", new List<string> { ".sta" });

        picker.SuggestedFileName = Path.GetFileNameWithoutExtension(statement.SourcePdf);



        WinRT.Interop.InitializeWithWindow.Initialize(

            picker,

            WinRT.Interop.WindowNative.GetWindowHandle(App.MainWindow));



        var file = await picker.PickSaveFileAsync();



        if (file == null)

            return;



        try

        {

            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);



            // Same write order as the credit-line export: the MT940 body in Windows-1252 first,
            // then the report beside it with the default encoding.
            File.WriteAllText(

                file.Path,

                BankStatementDocumentExporter.BuildMt940(statement),

                Encoding.GetEncoding(1252));



            File.WriteAllText(

                Path.ChangeExtension(file.Path, ".validation.txt"),

                BankStatementDocumentExporter.BuildValidationReport(statement));



            BankStatementStatusText = "MT940 exportat: " + file.Path;

            AppToastService.ShowSuccess("Fișier MT940 exportat.");

        }

        catch (Exception ex)

        {

            BankStatementStatusText = "Export eșuat: " + ex.Message;

        }

    }



    private async void OpenBankStatementPdf()

    {

        var picker = new FileOpenPicker();



        picker.FileTypeFilter.Add(".pdf");



        WinRT.Interop.InitializeWithWindow.Initialize(

            picker,

            WinRT.Interop.WindowNative.GetWindowHandle(App.MainWindow));



        var file = await picker.PickSingleFileAsync();



        // Cancelling the picker returns before the try block, so the finally block does not run on
        // this path.
        if (file == null)

            return;



        var path = file.Path;



        try

        {

            BankStatementLog("Citire extras: " + Path.GetFileName(path));



            // ConfigureAwait(true) resumes on the captured context, so ApplyParsedStatement and
            // the log updates run on the UI context.
            var parseResult = await ParseStatementWithPasswordAsync(path)

                .ConfigureAwait(true);



            // A null result means the password prompt or parse was cancelled. This is logged and
            // nothing is applied.
            if (parseResult == null)

            {

                BankStatementLog("Deschiderea extrasului a fost anulată.");

                return;

            }



            ApplyParsedStatement(parseResult);

        }

        catch (Exception ex)

        {

            BankStatementLog("Eroare extras: " + ex.Message);

            // A parse error is both logged and shown as a warning toast.
            AppToastService.ShowWarning(ex.Message);

        }

        finally

        {

            // Runs on every exit from the try block, whether it succeeds, is cancelled or fails.
            IsBankStatementBusy = false;

        }

    }

    #endregion



    #region Arhive

    private static async Task<string?> PickZipFileAsync()

    {

        var picker = new FileOpenPicker();



        picker.FileTypeFilter.Add(".zip");



        WinRT.Interop.InitializeWithWindow.Initialize(

            picker,

            WinRT.Interop.WindowNative.GetWindowHandle(App.MainWindow));



        var file = await picker.PickSingleFileAsync();



        // Returns null when the user cancels.
        return file?.Path;

    }



    private static async Task<string?> PickZipSaveFileAsync(string suggestedFileName)

    {

        var picker = new FileSavePicker();



        picker.FileTypeChoices.Add("Arhivă ZIP", new List<string> { ".zip" });

        picker.SuggestedFileName = Path.GetFileNameWithoutExtension(suggestedFileName);



        WinRT.Interop.InitializeWithWindow.Initialize(

            picker,

            WinRT.Interop.WindowNative.GetWindowHandle(App.MainWindow));



        var file = await picker.PickSaveFileAsync();



        var path = file?.Path;



        // An existing file at the chosen path is deleted so the caller can create the archive
        // fresh. Only IOException is swallowed; others, such as UnauthorizedAccessException,
        // propagate.
        if (!string.IsNullOrEmpty(path) && File.Exists(path))

        {

            try

            {

                File.Delete(path);

            }

            catch (IOException)

            {

            }

        }



        // The path is returned even if the delete failed, so the file may still exist.
        return path;

    }

    #endregion

}
