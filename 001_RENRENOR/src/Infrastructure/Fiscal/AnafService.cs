/*
 * Asks the ANAF public web services about a company: the VAT registry (general data, VAT, VAT on
 * cash basis, split VAT, inactive status, addresses), one POST with [{"cui", "data"}], and the
 * published balance sheet of one year, a GET with ?an=&cui=. The CUI is checked with
 * CuiValidationService before any request. The services' base address comes from the environment
 * variable RENRENOR_ANAF_URL when set (the stand-in under stubs/anaf), else ANAF's own.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace RENRENOR.Infrastructure.Fiscal;

public static class AnafService
{
    public const string UrlVariable = "RENRENOR_ANAF_URL";
    private const string VatPath = "/api/PlatitorTvaRest/v9/tva";
    private const string BilantPath = "/bilant";

    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(20) };

    private static string BaseUrl
    {
        get
        {
            var url = Environment.GetEnvironmentVariable(UrlVariable);
            return (string.IsNullOrWhiteSpace(url) ? "https://webservicesp.anaf.ro" : url.Trim()).TrimEnd('/');
        }
    }

    /// <summary>
    /// The CUI as digits only ("RO 1234565" gives "1234565"); an invalid CUI (format or check
    /// digit) throws AnafException with the validator's message.
    /// </summary>
    public static string NormalizeCui(string? input)
    {
        var check = CuiValidationService.Validate(input);
        if (!check.IsValid)
            throw new AnafException(check.Message ?? "CUI invalid.");
        return new string((input ?? "").Where(char.IsDigit).ToArray());
    }

    /// <summary>
    /// The registry entry of the company on the given day (today by default), or null when ANAF
    /// does not know the CUI.
    /// </summary>
    public static async Task<AnafCompanyEntry?> LookupAsync(string? cui, DateTime? date = null, CancellationToken cancellationToken = default)
    {
        var digits = NormalizeCui(cui);
        var body = JsonSerializer.Serialize(new[]
        {
            new { cui = long.Parse(digits, CultureInfo.InvariantCulture), data = (date ?? DateTime.Today).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) },
        });
        var json = await SendAsync(new HttpRequestMessage(HttpMethod.Post, BaseUrl + VatPath)
        {
            Content = new StringContent(body, Encoding.UTF8, "application/json"),
        }, cancellationToken).ConfigureAwait(false);
        var response = Parse<AnafTvaResponse>(json);
        if (response.Cod is int cod && cod != 200)
            throw new AnafException($"ANAF a refuzat cererea ({cod}): {response.Message}");
        return response.Found?.FirstOrDefault();
    }

    /// <summary>The balance sheet published for the year, or null when there is none.</summary>
    public static async Task<AnafBilantResponse?> GetBilantAsync(string? cui, int year, CancellationToken cancellationToken = default)
    {
        var digits = NormalizeCui(cui);
        var json = await SendAsync(new HttpRequestMessage(HttpMethod.Get,
            $"{BaseUrl}{BilantPath}?an={year.ToString(CultureInfo.InvariantCulture)}&cui={digits}"), cancellationToken).ConfigureAwait(false);
        var bilant = Parse<AnafBilantResponse>(json);
        return bilant.Indicatori is { Count: > 0 } ? bilant : null;
    }

    private static async Task<string> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        try
        {
            using (request)
            using (var response = await Http.SendAsync(request, cancellationToken).ConfigureAwait(false))
            {
                if (!response.IsSuccessStatusCode)
                    throw new AnafException($"Serviciul ANAF a răspuns cu eroarea {(int)response.StatusCode}.");
                return await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
            }
        }
        catch (HttpRequestException ex)
        {
            throw new AnafException("Serviciul ANAF nu poate fi contactat: " + ex.Message, ex);
        }
        catch (TaskCanceledException ex) when (!cancellationToken.IsCancellationRequested)
        {
            throw new AnafException("Serviciul ANAF nu a răspuns la timp.", ex);
        }
    }

    private static T Parse<T>(string json) where T : class
    {
        try
        {
            return JsonSerializer.Deserialize<T>(json) ?? throw new AnafException("Răspuns ANAF gol.");
        }
        catch (JsonException ex)
        {
            throw new AnafException("Răspunsul ANAF nu a putut fi citit.", ex);
        }
    }
}
