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

    /// <summary>The licence, ANAF and SMTP stand-ins for the class; the licence cache is put back after.</summary>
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
            Environment.SetEnvironmentVariable(FirebirdHelper.ServerVariable, "localhost");
            Environment.SetEnvironmentVariable(LicensingService.LicenseUrlVariable, Licence.Url + "/api");
            Environment.SetEnvironmentVariable(AnafService.UrlVariable, $"http://localhost:{Anaf.Port}");
            Environment.SetEnvironmentVariable(TelemetryClient.UrlVariable, $"http://127.0.0.1:{StubProcess.FreePort()}/api");
        }

        public void Dispose()
        {
            if (_savedCache is null) File.Delete(LicenceCache); else File.WriteAllBytes(LicenceCache, _savedCache);
            Licence.Dispose(); Anaf.Dispose(); Smtp.Dispose();
        }
    }

    private readonly Servers _servers;
    public ViewModelTests(Servers servers) => _servers = servers;

    private static MainViewModel NewViewModel() => new MainWindow().ViewModel;

    private static async Task Until(Func<bool> done, string what)
    {
        for (var i = 0; i < 600 && !done(); i++) await Task.Delay(50);
        Assert.True(done(), "timed out: " + what);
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
    public void Rescan_lists_the_company_folders_of_the_saga_root()
    {
        var root = SagaRoot("0001");
        var vm = NewViewModel();
        vm.SagaRootPath = root;
        AddCompany(root, "0002");
        Directory.CreateDirectory(Path.Combine(root, "Documente"));

        vm.RescanCompaniesCommand.Execute(null);

        Assert.Equal(new[] { "0001", "0002" }, vm.Companies.Select(c => c.Code));
        Assert.Equal("0001", vm.SelectedCompany?.Code);
        Assert.Contains("Găsite: 2 firme.", vm.LogText);
    }
}
