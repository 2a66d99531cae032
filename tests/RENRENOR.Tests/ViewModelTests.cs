using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Net.WebSockets;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using FirebirdSql.Data.FirebirdClient;
using RENRENOR.Infrastructure.Chat;
using RENRENOR.Infrastructure.Fiscal;
using RENRENOR.Infrastructure.Licensing;
using RENRENOR.Infrastructure.Portfolio;
using RENRENOR.Infrastructure.Reporting;
using RENRENOR.Infrastructure.Settings;
using RENRENOR.Infrastructure.Updates;
using Windows.Storage.Pickers;
using Xunit;

namespace RENRENOR.Tests;

[CollectionDefinition(nameof(ViewModelTests), DisableParallelization = true)]
public sealed class ViewModelCollection : ICollectionFixture<ViewModelTests.Servers> { }

/// <summary>
/// Each job through the view model as the program joins it: MainWindow builds the MainViewModel on
/// a UI thread, the test types and clicks there and reads what the page shows. The WinUI stand-in
/// (stubs/winui) answers the file pickers from FilePickerStandIn and the message boxes from its
/// user32 library. Alone in its collection, as the stand-ins' URLs are process-wide.
/// </summary>
[Collection(nameof(ViewModelTests))]
public class ViewModelTests
{
    [DllImport("user32.dll")] private static extern void SetMessageBoxAnswer(int button);

    [ModuleInitializer]
    internal static void UseUser32StandIn() =>
        NativeLibrary.SetDllImportResolver(typeof(MainViewModel).Assembly, (name, _, _) => name == "user32.dll"
            ? NativeLibrary.Load(Path.Combine(AppContext.BaseDirectory, "libuser32.so")) : IntPtr.Zero);

    /// <summary>The licence, ANAF and SMTP stand-ins; the licence cache file is put back after.</summary>
    public sealed class Servers : IDisposable
    {
        public readonly StubProcess Licence = new("licence/server.py");
        public readonly StubProcess Anaf = new("anaf/anaf_stub.py");
        public static readonly string MailFolder = Directory.CreateTempSubdirectory("vm-mail-").FullName;
        public readonly StubProcess Smtp = new("smtp/smtp_stub.py", MailFolder);
        public readonly string LicenceCache = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
            ".beltarel", LicensingService.GetMachineId().Replace("-", "") + ".lic");
        private readonly byte[]? _savedCache;

        public Servers()
        {
            _savedCache = File.Exists(LicenceCache) ? File.ReadAllBytes(LicenceCache) : null;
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
        File.Delete(servers.LicenceCache); // each window opens on a new installation, in its trial
        Environment.SetEnvironmentVariable(LicensingService.LicenseUrlVariable, servers.Licence.Url + "/api");
        Environment.SetEnvironmentVariable(AnafService.UrlVariable, $"http://localhost:{servers.Anaf.Port}");
        Environment.SetEnvironmentVariable(TelemetryClient.UrlVariable, $"http://127.0.0.1:{StubProcess.FreePort()}/api");
    }

    private Task<T> Ui<T>(Func<T> f) => _ui.Run(f);
    /// <summary>The window as the app opens it, once its licence check at start is done.</summary>
    private async Task<MainViewModel> NewViewModel()
    {
        var vm = await Ui(() => new MainWindow().ViewModel);
        await Act(() => { }, () => !vm.LicenseBusy);
        return vm;
    }

    /// <summary>Does what the user does on the UI thread, then waits until the page shows it done.</summary>
    private async Task Act(Action user, Func<bool>? done = null)
    {
        await Ui(() => { user(); return 0; });
        for (var i = 0; done is not null && i < 600; i++)
        {
            Assert.Null(_ui.Error);
            if (await Ui(done)) return;
            await Task.Delay(50);
        }
        Assert.True(done is null, "timed out");
    }

    /// <summary>
    /// Opens the SAGA root and waits, as the user does, for the first company's document counts and
    /// for its database to be closed again (on Linux the server's lock refuses a second reader).
    /// </summary>
    private Task OpenRoot(MainViewModel vm, string root) => Act(() => vm.SagaRootPath = root, () =>
    {
        try { using var _ = new FileStream(vm.SelectedCompany!.DatabasePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite); }
        catch (IOException) { return false; }
        return !vm.ArticoleCountText.StartsWith("Se numără");
    });

    /// <summary>
    /// A SAGA root: CONFIG.FDB lists each company with the CUI 1234565 (inactive at the ANAF
    /// stand-in), and each company has a database with one article and one receipt.
    /// </summary>
    private static string SagaRoot(params string[] codes)
    {
        var root = TestEnvironment.NewFolder("vm-saga-");
        TestEnvironment.NewDatabase(Path.Combine(root, "CONFIG.FDB"),
            ["CREATE TABLE FIRME (COD VARCHAR(20), COD_FISCAL VARCHAR(20))", .. codes.Select(c => $"INSERT INTO FIRME VALUES ('{c}', '1234565')")]);
        foreach (var code in codes) AddCompany(root, code);
        return root;
    }

    private static void AddCompany(string root, string code) => TestEnvironment.NewDatabase(Path.Combine(Directory.CreateDirectory(Path.Combine(root, code)).FullName, "BAZA.FDB"),
        "CREATE TABLE ARTICOLE (COD VARCHAR(20), DENUMIRE VARCHAR(60), UM VARCHAR(5), DEN_TIP VARCHAR(20), TIP VARCHAR(5), TVA NUMERIC(15,4), STOC NUMERIC(15,4), PRET_VANZ NUMERIC(15,4), PRET_V_TVA NUMERIC(15,4))",
        $"INSERT INTO ARTICOLE (COD, DENUMIRE, PRET_VANZ) VALUES ('A{code}', 'Șurub', 2.5)",
        "CREATE TABLE INTRARI (ID_INTRARE INTEGER, DATA DATE, COD_VALUTA VARCHAR(3))", "INSERT INTO INTRARI VALUES (1, CURRENT_DATE, 'RON')");

    private static string Temp(string file) => Path.Combine(Directory.CreateTempSubdirectory("vm-").FullName, file);

    private static List<string> Articole(string db)
    {
        using var con = FirebirdHelper.OpenEmbedded(db);
        using var r = new FbCommand("SELECT COD || ' ' || DENUMIRE || ' ' || PRET_VANZ FROM ARTICOLE ORDER BY COD", con).ExecuteReader();
        var rows = new List<string>();
        while (r.Read()) rows.Add(r.GetString(0));
        return rows;
    }

    [Fact]
    public async Task Rescan_lists_the_company_folders_of_the_saga_root()
    {
        var root = SagaRoot("0001");
        var vm = await NewViewModel();
        await Act(() => vm.SagaRootPath = root);
        AddCompany(root, "0002");

        await Act(() => vm.RescanCompaniesCommand.Execute(null));

        Assert.Equal(new[] { "0001", "0002" }, vm.Companies.Select(c => c.Code));
        Assert.Contains("Găsite: 2 firme.", vm.LogText);
    }

    [Fact]
    public async Task Saved_settings_become_the_working_root_and_load_in_the_next_window()
    {
        var root = SagaRoot("0001");
        var lastRun = DateTime.UtcNow.AddDays(-1);
        var saved = AppSettingsService.Load();
        saved.LastScheduledBackupUtc = lastRun;
        AppSettingsService.Save(saved);
        var vm = await NewViewModel();

        await Act(() =>
        {
            (vm.SettingsSagaRootPath, vm.SettingsMailSmtpHost, vm.BackupScheduleEnabled, vm.BackupScheduleIntervalIndex) = (root + "/", " localhost ", true, 1);
            vm.SaveSettingsCommand.Execute(null);
        });

        Assert.Equal("Setările au fost salvate.", vm.SettingsStatusText);
        Assert.Equal("0001", Assert.Single(vm.Companies).Code);
        var nextRunText = $"Programare activă · următorul backup: {lastRun.AddDays(7).ToLocalTime():dd.MM.yyyy HH:mm}";
        Assert.Equal(nextRunText, vm.BackupScheduleStatusText);
        var next = await NewViewModel();
        Assert.Equal((root, "localhost", 1, nextRunText), (next.SagaRootPath, next.SettingsMailSmtpHost, next.BackupScheduleIntervalIndex, next.BackupScheduleStatusText));
    }

    [Fact]
    public async Task The_mail_server_test_reports_a_refused_connection()
    {
        var vm = await NewViewModel();

        await Act(() =>
        {
            (vm.SettingsMailSmtpHost, vm.SettingsMailSmtpPort, vm.SettingsMailSmtpSecurity) = ("127.0.0.1", StubProcess.FreePort(), "none");
            vm.TestMailServerCommand.Execute(null);
        }, () => !vm.IsMailTestBusy);

        Assert.StartsWith("Test eșuat:", vm.SettingsMailTestStatusText);
        Assert.Contains("conexiune refuzată", vm.SettingsMailTestStatusText);
    }

    [Fact]
    public async Task A_cui_check_fills_the_company_card_from_anaf()
    {
        var vm = await NewViewModel();

        await Act(() => { vm.CuiValidatorInput = "RO14399840"; vm.CheckCuiCommand.Execute(null); }, () => !vm.CuiInfoIsLoading);

        Assert.True(vm.CuiInfoHasData, vm.CuiValidatorResultText);
        Assert.Equal("EXEMPLU CONTABIL SRL", vm.CuiInfoDenumire);
    }

    [Fact]
    public async Task A_picked_bank_statement_is_exported_as_mt940()
    {
        var vm = await NewViewModel();
        var sta = Temp("extras.sta");
        FilePickerStandIn.Enqueue(BankStatementTests.Statement.Value);
        await Act(() => vm.PickBankStatementCommand.Execute(null), () => vm.BankStatementLines.Count > 0);

        FilePickerStandIn.Enqueue(sta);
        await Act(() => vm.ExportBankStatementMt940Command.Execute(null), () => vm.BankStatementStatusText.StartsWith("MT940 exportat"));

        Assert.Contains(":25:RO49BTRL0000123456789012", File.ReadAllText(sta));
    }

    [Fact]
    public async Task A_backup_of_the_selected_company_is_made_and_passes_its_test()
    {
        var vm = await NewViewModel();
        await OpenRoot(vm, SagaRoot("0001"));

        await Act(() => { vm.BackupDestinationIndex = 0; vm.CreateBackupCommand.Execute(null); }, () => !vm.IsBackupBusy);
        await Act(() => { vm.SelectedBackupRow = vm.BackupCompanies.Single(); vm.TestSelectedBackupCommand.Execute(null); }, () => !vm.IsBackupBusy);

        Assert.Contains("Backup terminat: 1 arhive create", vm.BackupLogText);
        Assert.Contains("0001: test reușit", vm.BackupLogText);
        Assert.True(await Ui(() => vm.RestoreSelectedOverLiveCommand.CanExecute(null)));
    }

    [Fact]
    public async Task A_payment_order_is_saved_exported_as_pdf_and_mailed()
    {
        var vm = await NewViewModel();
        var pdf = Temp("op.pdf");
        await Act(() =>
        {
            (vm.PaymentOrderCompanyCif, vm.PaymentOrderCompanyName, vm.PaymentOrderCompanyIban) = ("RO14399840", "ALFA CONSTRUCT SRL", "RO49AAAA1B31007593840000");
            vm.SavePaymentOrderCompanyCommand.Execute(null);
            vm.NewPaymentOrderCommand.Execute(null);
            (vm.PaymentOrderAmount, vm.PaymentOrderBeneficiaryName, vm.PaymentOrderBeneficiaryCif, vm.PaymentOrderBeneficiaryIban) =
                ("1.234,56", "BETA DISTRIBUTIE SA", "1234565", "RO66BACX0000001234567890");
            vm.SavePaymentOrderCommand.Execute(null);
        });
        Assert.StartsWith("Document salvat: OP nr.", vm.PaymentOrderStatusText);

        using (File.Open(pdf, FileMode.Create, FileAccess.Write, FileShare.None)) // open in another program
        {
            FilePickerStandIn.Enqueue(pdf);
            await Act(() => vm.ExportPaymentOrderPdfCommand.Execute(null), () => vm.PaymentOrderStatusText.StartsWith("Export PDF eșuat"));
        }
        FilePickerStandIn.Enqueue(pdf);
        await Act(() => vm.ExportPaymentOrderPdfCommand.Execute(null), () => vm.PaymentOrderStatusText.StartsWith("PDF exportat"));
        Assert.StartsWith("%PDF", File.ReadAllText(pdf));

        await Act(() =>
        {
            (vm.SettingsMailSmtpHost, vm.SettingsMailSmtpPort, vm.SettingsMailSmtpSecurity, vm.SettingsMailFrom) = ("localhost", _servers.Smtp.Port, "none", "birou@firma.ro");
            vm.PaymentOrderEmailTo = "client@exemplu.ro";
            vm.SendPaymentOrderEmailCommand.Execute(null);
        }, () => !vm.IsPaymentOrderEmailBusy);

        Assert.Equal("E-mail trimis cu PDF-ul atașat.", vm.PaymentOrderStatusText);
        Assert.Contains(Directory.GetFiles(Servers.MailFolder, "*.eml"), f => File.ReadAllText(f).Contains("X-Envelope-To: client@exemplu.ro"));
    }

    [Theory]
    [InlineData(6, new[] { "A0001 Șurub 2.5000", "A0002 Șurub 2.5000" })] // IDYES
    [InlineData(7, new[] { "A0002 Șurub 2.5000" })] // IDNO: nothing is written
    public async Task Articles_exported_from_one_company_are_imported_into_another_once_confirmed(int answer, string[] expected)
    {
        var zip = Temp("articole.zip");
        var vm = await NewViewModel();
        await OpenRoot(vm, SagaRoot("0001", "0002"));

        FilePickerStandIn.Enqueue(zip);
        await Act(() => vm.ExportArticoleCommand.Execute(null), () => !vm.IsBusy);
        Assert.Equal("Export ARTICOLE (OK)", vm.OperationText);
        SetMessageBoxAnswer(answer);
        FilePickerStandIn.Enqueue(zip);
        await Act(() => { vm.SelectedCompany = vm.Companies[1]; vm.ImportArticoleCommand.Execute(null); }, () => !vm.IsBusy);

        Assert.Equal(expected, Articole(vm.Companies[1].DatabasePath));
    }

    [Fact]
    public async Task The_clone_previews_then_copies_the_source_articles_into_the_checked_target()
    {
        var vm = await NewViewModel();
        await OpenRoot(vm, SagaRoot("0001", "0002"));
        SetMessageBoxAnswer(6);

        await Act(() =>
        {
            (vm.CloneClienti, vm.CloneFurnizori, vm.CloneConturi) = (false, false, false);
            vm.SelectedCloneSource = vm.Companies[0];
            vm.CloneTargets[1].IsChecked = true;
            vm.PreviewCloneCommand.Execute(null);
        }, () => !vm.IsCloneBusy);
        var row = Assert.Single(vm.ClonePreviewRows);
        Assert.Equal(("0002", "A0001", "Adăugare"), (row.TargetName, row.Cod, row.Action));
        await Act(() => vm.RunCloneCommand.Execute(null), () => !vm.IsCloneBusy);

        Assert.Equal(new[] { "A0001 Șurub 2.5000", "A0002 Șurub 2.5000" }, Articole(vm.Companies[1].DatabasePath));
    }

    [Fact]
    public async Task The_portfolio_refresh_flags_a_company_inactive_at_anaf_and_without_backup()
    {
        var root = SagaRoot("0001");
        var vm = await NewViewModel();

        await Act(() =>
        {
            (vm.SagaRootPath, vm.SettingsModulePortfolioEnabled) = (root, true);
            vm.RefreshPortfolioCommand.Execute(null);
        }, () => vm.PortfolioAlerts.Any(a => a.Kind == PortfolioAlertKind.Anaf));

        Assert.Contains(vm.PortfolioAlerts, a => a.Kind == PortfolioAlertKind.Backup && a.CompanyName == "0001");
        Assert.Equal("1 din 1 firme cu alerte (prag backup: 15 zile).", vm.PortfolioSummaryText);
    }

    [Fact]
    public async Task The_licence_server_refusing_the_key_restricts_the_app()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(_servers.LicenceCache)!);
        File.WriteAllText(_servers.LicenceCache, $"{{\"license_key\":\"ORICE-CHEIE\",\"install_date\":\"{DateTime.Now:O}\",\"is_trial\":false}}");
        var vm = await NewViewModel();

        await Act(() => vm.RefreshLicenseCommand.Execute(null), () => !vm.LicenseBusy);

        Assert.True(vm.IsRestricted);
        Assert.Contains("nu este recunoscută", vm.LicenseStatusText);
    }

    [Fact]
    public async Task A_new_window_shows_a_newer_version_without_a_click_and_the_check_finds_it_again()
    {
        var feed = Temp("version.json");
        File.WriteAllText(feed, "{\"version\":\"9.1\",\"downloadUrl\":\"http://127.0.0.1/x.zip\"}");
        using var updates = new StubProcess("updates/server.py", feed);
        Environment.SetEnvironmentVariable(UpdateChecker.UpdateUrlVariable, updates.Url + "/version.json");
        try
        {
            var vm = await NewViewModel();
            await Act(() => { }, () => vm.UpdateAvailable);
            Assert.Equal("9.1", vm.UpdateServerVersionText);

            await Act(() => vm.CheckUpdatesCommand.Execute(null), () => !vm.UpdateBusy);

            Assert.Equal("9.1", vm.UpdateServerVersionText);
            Assert.True(await Ui(() => vm.OpenUpdateDownloadCommand.CanExecute(null)));
        }
        finally { Environment.SetEnvironmentVariable(UpdateChecker.UpdateUrlVariable, null); }
    }

    /// <summary>
    /// MainWindow.xaml as the user reaches the jobs: each binding names a property of what it is
    /// bound to (the view model or, inside an item template, the item of the list that shows it),
    /// each converter it names is declared, and every command has a control, bound in the view or
    /// on a card of the Export / Import pages.
    /// </summary>
    [Fact]
    public async Task The_window_binds_existing_properties_and_gives_every_command_a_control()
    {
        var vm = await NewViewModel();
        var dir = AppContext.BaseDirectory;
        while (!Directory.Exists(Path.Combine(dir, "001_RENRENOR"))) dir = Path.GetDirectoryName(dir)!;
        var view = XDocument.Load(Path.Combine(dir, "001_RENRENOR", "src", "MainWindow.xaml"));
        XNamespace x = "http://schemas.microsoft.com/winfx/2006/xaml";
        var resources = view.Descendants().Where(e => e.Attribute(x + "Key") is not null).ToDictionary(e => e.Attribute(x + "Key")!.Value);
        var boundOn = new Dictionary<Type, HashSet<string>>();

        static string PathOf(string binding) => Regex.Match(binding, @"^\{Binding\s*([\w.]*)").Groups[1].Value;
        static Type Resolve(Type type, string path)
        {
            foreach (var name in path.Split('.', StringSplitOptions.RemoveEmptyEntries))
                type = (type.GetProperty(name) ?? throw new Xunit.Sdk.XunitException($"{type.Name} has no property {name} ({path})")).PropertyType;
            return type;
        }
        static Type ItemType(Type list) => list.GetInterfaces().Append(list)
            .First(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>)).GetGenericArguments()[0];
        // The view model, or inside an item template the item type of each list that shows it.
        IEnumerable<Type> Contexts(XElement element)
        {
            if (element.AncestorsAndSelf().FirstOrDefault(a => a.Name.LocalName == "DataTemplate") is not { } template)
                return [typeof(MainViewModel)];
            var lists = template.Attribute(x + "Key") is { } key
                ? view.Descendants().Where(l => l.Attribute("ItemTemplate")?.Value == $"{{StaticResource {key.Value}}}")
                : [template.Parent!.Parent!];
            return lists.SelectMany(l => Contexts(l).Select(t => ItemType(Resolve(t, PathOf(l.Attribute("ItemsSource")!.Value))))).ToList();
        }

        foreach (var element in view.Descendants())
            foreach (var binding in element.Attributes().Select(a => a.Value).Where(v => v.StartsWith("{Binding")))
            {
                var contexts = Contexts(element).ToList();
                Assert.NotEmpty(contexts);
                foreach (var type in contexts)
                {
                    Resolve(type, PathOf(binding));
                    (boundOn.TryGetValue(type, out var paths) ? paths : boundOn[type] = []).Add(PathOf(binding));
                }
                if (Regex.Match(binding, @"Converter=\{StaticResource (\w+)\}") is { Success: true } converter)
                    Assert.True(resources.TryGetValue(converter.Groups[1].Value, out var declared)
                        && typeof(MainViewModel).Assembly.GetType("RENRENOR.Infrastructure." + declared.Name.LocalName) is { } type
                        && typeof(Microsoft.UI.Xaml.Data.IValueConverter).IsAssignableFrom(type), converter.Groups[1].Value + " is not declared");
            }

        var onCards = vm.ExportOperations.Concat(vm.ImportOperations).Select(card => card.Command).ToList();
        Assert.Contains("Command", boundOn[typeof(OperationCardItem)]);
        Assert.Superset(new HashSet<string> { "ExportOperations", "ImportOperations" }, boundOn[typeof(MainViewModel)]);
        foreach (var command in typeof(MainViewModel).GetProperties().Where(p => p.PropertyType == typeof(System.Windows.Input.ICommand)))
            Assert.True(boundOn[typeof(MainViewModel)].Contains(command.Name) || onCards.Contains(command.GetValue(vm)), command.Name + " has no control in the window");
    }

    [Fact]
    public async Task The_activity_report_of_the_selected_company_is_written()
    {
        var code = "R" + Guid.NewGuid().ToString("N")[..6];
        var vm = await NewViewModel();
        await Act(() => vm.SagaRootPath = SagaRoot(code));
        var file = Path.Combine(ActivityReportService.ReportsFolder, $"Raport_{code}_{vm.ReportFrom:yyyyMMdd}_{vm.ReportTo:yyyyMMdd}.txt");

        await Act(() => vm.GenerateReportCommand.Execute(null), () => File.Exists(file) && File.ReadAllText(file).Contains("Ultimele operații"));

        Assert.Contains($"Firmă: {code} ({code})", File.ReadAllText(file));
        Assert.Contains("INTRĂRI: 1", File.ReadAllText(file));
    }
    [Fact]
    public async Task The_support_chat_takes_the_server_modules_and_carries_messages_both_ways()
    {
        var modules = Temp("modules.json");
        File.WriteAllText(modules, "{\"chat\":true,\"fiscal\":false}");
        using var server = new StubProcess("chat/server.py", modules, Temp("chat.jsonl"));
        var url = new Uri($"ws://127.0.0.1:{server.Port}/");
        using var support = new ClientWebSocket();
        await support.ConnectAsync(url, default);
        // Set once the window's licence check is done, as its answer also replaces the module list.
        var vm = await NewViewModel();
        Environment.SetEnvironmentVariable(ChatViewModel.UrlVariable, url.ToString());
        try
        {
            await Act(() => _ = vm.StartChatAsync(), () => vm.Chat.IsConnected && !vm.ServerModuleFiscalEnabled);
            Assert.True(vm.ServerModuleChatEnabled);

            await Act(() => { vm.Chat.DraftText = "Nu pot importa intrările."; vm.Chat.SendCommand.Execute(null); });
            Assert.Equal("Nu pot importa intrările.", await NextMessageText(support));
            var reply = JsonSerializer.SerializeToUtf8Bytes(new { type = "message", from = "Suport", text = "Vă ajutăm imediat." });
            await support.SendAsync(reply, WebSocketMessageType.Text, true, default);

            await Act(() => { }, () => vm.Chat.Messages.Any(m => !m.IsMine && m.Author == "Suport" && m.Text == "Vă ajutăm imediat."));
            Assert.True(vm.Chat.Messages[0].IsMine);
        }
        finally { Environment.SetEnvironmentVariable(ChatViewModel.UrlVariable, null); }
    }

    /// <summary>The text of the next "message" frame the socket receives (the module list is skipped).</summary>
    private static async Task<string?> NextMessageText(ClientWebSocket socket)
    {
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(20));
        var buffer = new byte[8192];
        while (true)
        {
            var frame = new MemoryStream();
            WebSocketReceiveResult r;
            do { r = await socket.ReceiveAsync(buffer, timeout.Token); frame.Write(buffer, 0, r.Count); } while (!r.EndOfMessage);
            using var json = JsonDocument.Parse(frame.ToArray());
            if (json.RootElement.GetProperty("type").GetString() == "message") return json.RootElement.GetProperty("text").GetString();
        }
    }
}

/// <summary>The window's UI thread: runs what is posted to it in order, as its message loop does.</summary>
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
