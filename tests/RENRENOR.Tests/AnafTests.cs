/*
 * Tests the CUI lookup and balance-sheet calls of AnafService against a Python stub server that
 * the Stub fixture starts once for the class. The constructor points AnafService at that server
 * through an environment variable before each test. The check-digit test then redirects the URL to
 * an empty TCP listener, so it can see whether any connection was attempted.
 */
using System.Net;
using System.Net.Sockets;
using RENRENOR.Infrastructure.Fiscal;
using Xunit;

namespace RENRENOR.Tests;

/// <summary>The CUI lookup against the ANAF stand-in (stubs/anaf, data from its data.json).</summary>
public class AnafTests : IClassFixture<AnafTests.Stub>
{
    /// <summary>
    /// xUnit creates one Stub for the whole test class and disposes it after the last test, so all
    /// three tests share the stub process and its port.
    /// </summary>
    public sealed class Stub : IDisposable
    {
        public StubProcess Process { get; } = new("anaf/anaf_stub.py");
        public void Dispose() => Process.Dispose();
    }

    private readonly Stub _stub;
    public AnafTests(Stub stub)
    {
        _stub = stub;
        // xUnit builds a new AnafTests for each test, so this restores the stub URL for every
        // test, including after the check-digit test has pointed it elsewhere.
        Environment.SetEnvironmentVariable(AnafService.UrlVariable, $"http://localhost:{stub.Process.Port}");
    }

    [Fact]
    public async Task A_cui_with_a_bad_check_digit_is_refused_before_any_request()
    {
        // Port 0 lets the operating system pick a free port. Nothing ever accepts on this
        // listener, so Pending being true afterwards would mean the lookup tried to connect before
        // refusing the code.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        Environment.SetEnvironmentVariable(AnafService.UrlVariable, $"http://localhost:{((IPEndPoint)listener.LocalEndpoint).Port}");
        try
        {
            var ex = await Assert.ThrowsAsync<AnafException>(() => AnafService.LookupAsync("RO14399841"));
            Assert.Contains("Cifra de control", ex.Message);
            Assert.False(listener.Pending());
        }
        finally { listener.Stop(); }
    }

    [Fact]
    public async Task A_known_cui_gets_its_name_address_vat_state_and_balance_sheet()
    {
        var entry = await AnafService.LookupAsync("RO 14399840");

        Assert.Equal("EXEMPLU CONTABIL SRL", entry!.DateGenerale!.Denumire);
        Assert.Contains("MEMORANDUMULUI", entry.DateGenerale.Adresa);
        Assert.Equal("Mun. Cluj-Napoca", entry.AdresaSediuSocial!.Localitate);
        Assert.True(entry.InregistrareScopTva!.ScpTva);
        Assert.True(entry.DateGenerale.StatusEFactura);
        Assert.False(entry.StareInactiv!.StatusInactivi);

        // One VAT period given as a single object, and an inactive company.
        var inactive = await AnafService.LookupAsync("1234565");
        Assert.False(inactive!.InregistrareScopTva!.ScpTva);
        Assert.Equal("2019-06-30", Assert.Single(inactive.InregistrareScopTva.PerioadeTva!).DataSfarsit);
        Assert.True(inactive.StareInactiv!.StatusInactivi);

        var year = BilantYearItem.From(2023, (await AnafService.GetBilantAsync("14399840", 2023))!);
        Assert.Equal(705100, year.Indicatori.Single(i => i.Cod == "I13").Valoare);
        Assert.StartsWith("-15", year.ProfitNetText);
        Assert.Null(await AnafService.GetBilantAsync("14399840", 2019));
    }

    [Fact]
    public async Task A_valid_cui_unknown_to_anaf_is_reported_not_found()
    {
        Assert.Null(await AnafService.LookupAsync("22222229"));
    }
}
