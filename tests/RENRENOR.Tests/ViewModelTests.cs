using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using FirebirdSql.Data.FirebirdClient;
using RENRENOR.Infrastructure.Fiscal;
using RENRENOR.Infrastructure.Licensing;
using RENRENOR.Infrastructure.Reporting;
using RENRENOR.Infrastructure.Updates;
using UglyToad.PdfPig;
using Windows.Storage.Pickers;
using Xunit;

namespace RENRENOR.Tests;

[CollectionDefinition(nameof(ViewModelTests), DisableParallelization = true)]
public sealed class ViewModelCollection : ICollectionFixture<ViewModelTests.Servers> { }

/// <summary>
/// Each job through the view model as the program joins it: MainWindow builds the MainViewModel,
/// the test sets what the user would type, runs the command and reads what the page shows. The
/// WinUI stand-in (stubs/winui) answers the file pickers from FilePickerStandIn and the message
/// boxes from its user32 library. Alone in its collection: the stand-ins' URLs are process-wide.
/// </summary>
[Collection(nameof(ViewModelTests))]
public class ViewModelTests
{
    [DllImport("libc")] private static extern uint umask(uint mask);
    [DllImport("user32.dll")] private static extern void SetMessageBoxAnswer(int button);

    /// <summary>user32.dll of the Win32 calls is the stand-in built beside the tests.</summary>
    [ModuleInitializer]
    internal static void UseUser32StandIn() =>
        NativeLibrary.SetDllImportResolver(typeof(MainViewModel).Assembly, (name, _, _) => name == "user32.dll"
            ? NativeLibrary.Load(Path.Combine(AppContext.BaseDirectory, "libuser32.so")) : IntPtr.Zero);

    /// <summary>The licence, ANAF and SMTP stand-ins for the class; the licence cache file is put back after.</summary>
    public sealed class Servers : IDisposable
    {
        internal StandIn Licence { get; } = StandIn.Start("licence");
        public StubProcess Anaf { get; } = new("anaf/anaf_stub.py");
        public string MailFolder { get; } = Directory.CreateTempSubdirectory("vm-mail-").FullName;
        public StubProcess Smtp { get; }
        public string LicenceCache { get; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".beltarel",
            LicensingService.GetMachineId().Replace("-", "") + ".lic");
        private readonly byte[]? _savedCache;

        public Servers()
        {
            Smtp = new StubProcess("smtp/smtp_stub.py", MailFolder);
            _savedCache = File.Exists(LicenceCache) ? File.ReadAllBytes(LicenceCache) : null;
            umask(0);
        }

        public void Dispose()
        {
            if (_savedCache is null) File.Delete(LicenceCache); else File.WriteAllBytes(LicenceCache, _savedCache);
            Licence.Dispose(); Anaf.Dispose(); Smtp.Dispose();
        }
    }

    private readonly Servers _servers;
    private readonly UiThread _ui = new();
    public ViewModelTests(Servers servers)
    {
        _servers = servers;
        Environment.SetEnvironmentVariable(FirebirdHelper.ServerVariable, "localhost");
        Environment.SetEnvironmentVariable(LicensingService.LicenseUrlVariable, servers.Licence.Url + "/api");
        Environment.SetEnvironmentVariable(AnafService.UrlVariable, $"http://localhost:{servers.Anaf.Port}");
        Environment.SetEnvironmentVariable(TelemetryClient.UrlVariable, $"http://127.0.0.1:{StubProcess.FreePort()}/api");
    }

    /// <summary>What the window does on its UI thread: clicks, typing, bindings.</summary>
    private Task<T> Ui<T>(Func<T> f) => _ui.Run(f);
    private Task Ui(Action a) => _ui.Run(() => { a(); return 0; });

    private Task<MainViewModel> NewViewModel() => Ui(() => new MainWindow().ViewModel);

    /// <summary>Waits for the handler's work to show on the page.</summary>
    private async Task Until(Func<bool> done, string what)
    {
        for (var i = 0; i < 600; i++)
        {
            if (_ui.Error is { } error) throw new Xunit.Sdk.XunitException("UI thread: " + error);
            if (await Ui(done)) return;
            await Task.Delay(50);
        }
        Assert.Fail("timed out: " + what);
    }

    /// <summary>
    /// Sets the SAGA root and waits, as the user does, until the first company's document counts are
    /// read and its database is closed again (on Linux the server's lock on an open database would
    /// refuse a second reader such as the backup).
    /// </summary>
    private async Task OpenRoot(MainViewModel vm, string root)
    {
        await Ui(() => vm.SagaRootPath = root);
        var db = vm.SelectedCompany!.DatabasePath;
        await Until(() => !vm.ArticoleCountText.StartsWith("Se numără") && Closed(db), "company loaded");
    }

    private static bool Closed(string db)
    {
        try { using var _ = new FileStream(db, FileMode.Open, FileAccess.Read, FileShare.ReadWrite); return true; }
        catch (IOException) { return false; }
    }

    /// <summary>A SAGA root (CONFIG.FDB) with a company per code, each a Firebird database with ARTICOLE.</summary>
    private static string SagaRoot(params string[] codes)
    {
        var root = Directory.CreateTempSubdirectory("vm-saga-").FullName;
        File.SetUnixFileMode(root, (UnixFileMode)0x1FF);
        File.WriteAllBytes(Path.Combine(root, "CONFIG.FDB"), []);
        foreach (var code in codes) AddCompany(root, code);
        return root;
    }

    private static string AddCompany(string root, string code)
    {
        var db = Path.Combine(Directory.CreateDirectory(Path.Combine(root, code)).FullName, "BAZA.FDB");
        FbConnection.CreateDatabase(FirebirdHelper.BuildConnectionString(db), overwrite: true);
        using var con = FirebirdHelper.OpenEmbedded(db);
        foreach (var sql in new[]
        {
            "CREATE TABLE ARTICOLE (COD VARCHAR(20), DENUMIRE VARCHAR(60))",
            "INSERT INTO ARTICOLE VALUES ('A1', 'Șurub')",
            "CREATE TABLE INTRARI (ID_INTRARE INTEGER, DATA DATE, COD_VALUTA VARCHAR(3))",
            "INSERT INTO INTRARI VALUES (1, CURRENT_DATE, 'RON')",
        })
            new FbCommand(sql, con).ExecuteNonQuery();
        return db;
    }

    [Fact]
    public async Task Rescan_lists_the_company_folders_of_the_saga_root()
    {
        var root = SagaRoot("0001");
        var vm = await NewViewModel();
        await Ui(() => vm.SagaRootPath = root);
        AddCompany(root, "0002");
        Directory.CreateDirectory(Path.Combine(root, "Documente"));

        await Ui(() => vm.RescanCompaniesCommand.Execute(null));

        Assert.Equal(new[] { "0001", "0002" }, vm.Companies.Select(c => c.Code));
        Assert.Equal("0001", vm.SelectedCompany?.Code);
        Assert.Contains("Găsite: 2 firme.", vm.LogText);
    }

    [Fact]
    public async Task Saved_settings_become_the_working_root_and_load_in_the_next_window()
    {
        var root = SagaRoot("0001");
        var vm = await NewViewModel();

        await Ui(() =>
        {
            (vm.SettingsSagaRootPath, vm.SettingsMailSmtpHost) = (root + "/", " localhost ");
            vm.SaveSettingsCommand.Execute(null);
        });

        Assert.Equal("Setările au fost salvate.", vm.SettingsStatusText);
        Assert.Equal("0001", Assert.Single(vm.Companies).Code);
        var next = await NewViewModel();
        Assert.Equal((root, "localhost"), (next.SagaRootPath, next.SettingsMailSmtpHost));
    }

    [Fact]
    public async Task The_mail_server_test_reports_a_refused_connection()
    {
        var vm = await NewViewModel();

        await Ui(() =>
        {
            (vm.SettingsMailSmtpHost, vm.SettingsMailSmtpPort, vm.SettingsMailSmtpSecurity) = ("127.0.0.1", StubProcess.FreePort(), "none");
            vm.TestMailServerCommand.Execute(null);
        });
        await Until(() => !vm.IsMailTestBusy, "SMTP test");

        Assert.StartsWith("Test eșuat:", vm.SettingsMailTestStatusText);
        Assert.Contains("conexiune refuzată", vm.SettingsMailTestStatusText);
    }

    [Fact]
    public async Task A_cui_check_fills_the_company_card_from_anaf()
    {
        var vm = await NewViewModel();

        await Ui(() =>
        {
            vm.CuiValidatorInput = "RO14399840";
            vm.CheckCuiCommand.Execute(null);
        });
        await Until(() => !vm.CuiInfoIsLoading, "ANAF lookup");

        Assert.True(vm.CuiInfoHasData, vm.CuiValidatorResultText);
        Assert.Equal("EXEMPLU CONTABIL SRL", vm.CuiInfoDenumire);
        Assert.Equal("CUI 14399840 valid — EXEMPLU CONTABIL SRL.", vm.CuiValidatorResultText);
    }

    [Fact]
    public async Task A_picked_bank_statement_is_exported_as_mt940()
    {
        var vm = await NewViewModel();
        var sta = Path.Combine(Directory.CreateTempSubdirectory("vm-bank-").FullName, "extras.sta");
        FilePickerStandIn.Enqueue(BankStatementTests.Statement.Value);
        await Ui(() => vm.PickBankStatementCommand.Execute(null));
        await Until(() => vm.BankStatementLines.Count > 0, "statement read");

        FilePickerStandIn.Enqueue(sta);
        await Ui(() => vm.ExportBankStatementMt940Command.Execute(null));
        await Until(() => vm.BankStatementStatusText.StartsWith("MT940 exportat"), "MT940 written");

        Assert.Contains(":25:RO49BTRL0000123456789012", File.ReadAllText(sta));
        Assert.Equal($"MT940 exportat: {sta}", vm.BankStatementStatusText);
        Assert.True(File.Exists(Path.ChangeExtension(sta, ".validation.txt")));
    }

    [Fact]
    public async Task A_backup_of_the_selected_company_is_made_and_passes_its_test()
    {
        var root = SagaRoot("0001");
        var vm = await NewViewModel();

        await OpenRoot(vm, root);

        await Ui(() =>
        {
            vm.BackupDestinationIndex = 0;
            vm.CreateBackupCommand.Execute(null);
        });
        await Until(() => !vm.IsBackupBusy && vm.BackupCompanies.Single().HasBackup, "backup");
        await Ui(() =>
        {
            vm.SelectedBackupRow = vm.BackupCompanies.Single();
            vm.TestSelectedBackupCommand.Execute(null);
        });
        await Until(() => !vm.IsBackupBusy, "archive test");

        Assert.Contains("Backup terminat: 1 arhive create", vm.BackupLogText);
        Assert.Contains("0001: test reușit", vm.BackupLogText);
        Assert.True(await Ui(() => vm.RestoreSelectedOverLiveCommand.CanExecute(null)));
    }

    [Fact]
    public async Task A_payment_order_is_saved_exported_as_pdf_and_mailed()
    {
        var vm = await NewViewModel();
        await Ui(() =>
        {
            (vm.PaymentOrderCompanyCif, vm.PaymentOrderCompanyName, vm.PaymentOrderCompanyIban) = ("RO14399840", "ALFA CONSTRUCT SRL", "RO49AAAA1B31007593840000");
            vm.SavePaymentOrderCompanyCommand.Execute(null);
            vm.NewPaymentOrderCommand.Execute(null);
            (vm.PaymentOrderAmount, vm.PaymentOrderBeneficiaryName, vm.PaymentOrderBeneficiaryCif, vm.PaymentOrderBeneficiaryIban) =
                ("1.234,56", "BETA DISTRIBUTIE SA", "1234565", "RO66BACX0000001234567890");
            vm.SavePaymentOrderCommand.Execute(null);
        });
        Assert.StartsWith("Document salvat: OP nr.", vm.PaymentOrderStatusText);

        var pdf = Path.Combine(Directory.CreateTempSubdirectory("vm-op-").FullName, "op.pdf");
        FilePickerStandIn.Enqueue(pdf);
        await Ui(() => vm.ExportPaymentOrderPdfCommand.Execute(null));
        await Until(() => vm.PaymentOrderStatusText.StartsWith("PDF exportat"), "PDF written");
        using (var doc = PdfDocument.Open(pdf))
            Assert.Contains("1.234,56", string.Join(" ", doc.GetPages().SelectMany(p => p.GetWords()).Select(w => w.Text)));

        await Ui(() =>
        {
            (vm.SettingsMailSmtpHost, vm.SettingsMailSmtpPort, vm.SettingsMailSmtpSecurity, vm.SettingsMailFrom) = ("localhost", _servers.Smtp.Port, "none", "birou@firma.ro");
            vm.PaymentOrderEmailTo = "client@exemplu.ro";
            vm.SendPaymentOrderEmailCommand.Execute(null);
        });
        await Until(() => !vm.IsPaymentOrderEmailBusy, "mail sent");

        Assert.Equal("E-mail trimis cu PDF-ul atașat.", vm.PaymentOrderStatusText);
        Assert.Contains(Directory.GetFiles(_servers.MailFolder, "*.eml"), f => File.ReadAllText(f).Contains("X-Envelope-To: client@exemplu.ro"));
    }

    [Fact]
    public async Task The_licence_server_refusing_the_key_restricts_the_app()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(_servers.LicenceCache)!);
        File.WriteAllText(_servers.LicenceCache, "{\"license_key\":\"ORICE-CHEIE\",\"install_date\":\"" + DateTime.Now.ToString("O") + "\",\"is_trial\":false}");
        var vm = await NewViewModel();
        await Until(() => !vm.LicenseBusy, "startup licence check");

        await Ui(() => vm.RefreshLicenseCommand.Execute(null));
        await Until(() => !vm.LicenseBusy, "licence check");

        Assert.True(vm.IsRestricted);
        Assert.Contains("nu este recunoscută", vm.LicenseStatusText);
    }

    [Fact]
    public async Task The_update_check_offers_a_newer_version()
    {
        var feed = Path.Combine(Directory.CreateTempSubdirectory("vm-feed-").FullName, "version.json");
        File.WriteAllText(feed, "{\"version\":\"9.1\",\"downloadUrl\":\"http://127.0.0.1/x.zip\"}");
        using var updates = StandIn.Start("updates", feed);
        Environment.SetEnvironmentVariable(UpdateChecker.UpdateUrlVariable, updates.Url + "/version.json");
        var vm = await NewViewModel();

        await Ui(() => vm.CheckUpdatesCommand.Execute(null));
        await Until(() => !vm.UpdateBusy, "update check");

        Assert.Equal("9.1", vm.UpdateServerVersionText);
        Assert.True(await Ui(() => vm.OpenUpdateDownloadCommand.CanExecute(null)));
    }

    [Fact]
    public async Task The_activity_report_of_the_selected_company_is_written()
    {
        var code = "R" + Guid.NewGuid().ToString("N")[..6];
        var root = SagaRoot(code);
        var vm = await NewViewModel();
        await Ui(() => vm.SagaRootPath = root);
        var file = Path.Combine(ActivityReportService.ReportsFolder, $"Raport_{code}_{vm.ReportFrom:yyyyMMdd}_{vm.ReportTo:yyyyMMdd}.txt");

        await Ui(() => vm.GenerateReportCommand.Execute(null));
        await Until(() => File.Exists(file) && File.ReadAllText(file).Contains("Ultimele operații"), "report");

        var text = File.ReadAllText(file);
        Assert.Contains($"Firmă: {code} ({code})", text);
        Assert.Contains("INTRĂRI: 1", text);
    }
}

/// <summary>
/// The window's UI thread: one thread running, in order, what is posted to it, as the message
/// loop does; an exception there is kept for the test to report.
/// </summary>
internal sealed class UiThread : SynchronizationContext
{
    private readonly System.Collections.Concurrent.BlockingCollection<Action> _posted = new();
    public Exception? Error { get; private set; }

    public UiThread() => new Thread(() =>
    {
        SetSynchronizationContext(this);
        foreach (var action in _posted.GetConsumingEnumerable())
            try { action(); } catch (Exception ex) { Error ??= ex; }
    }) { IsBackground = true }.Start();

    public override void Post(SendOrPostCallback d, object? state) => _posted.Add(() => d(state));
    public override SynchronizationContext CreateCopy() => this;

    public Task<T> Run<T>(Func<T> f)
    {
        var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        Post(_ => { try { done.SetResult(f()); } catch (Exception ex) { done.SetException(ex); } }, null);
        return done.Task;
    }
}
