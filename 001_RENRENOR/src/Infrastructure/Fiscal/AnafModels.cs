/*
 * Model classes that System.Text.Json fills from the service's JSON, plus an exception for
 * reporting failed calls. Each property is bound to its short wire key by JsonPropertyName. The
 * balance-sheet response carries a year, a company name, an activity code with its label, and a
 * list of indicator entries. Each indicator holds a code, a label and a numeric value, and that
 * value is read through the custom FlexibleNullableDoubleConverter instead of the default number
 * handling. The model classes declare no constructors and every property has a public setter, so
 * the deserializer builds them through the default constructor, and any key absent from the JSON
 * leaves its property null.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace RENRENOR.Infrastructure.Fiscal;

/// <summary>
/// Adresa de domiciliu furnizată de API-ul ANAF.
/// </summary>
public sealed class AnafAdresaDomiciliu
{
    /// <summary>Denumirea străzii.</summary>
    [JsonPropertyName("ddenumire_Strada")]
    public string DenumireStrada { get; set; }

    /// <summary>Numărul străzii.</summary>
    [JsonPropertyName("dnumar_Strada")]
    public string NumarStrada { get; set; }

    /// <summary>Denumirea localității.</summary>
    [JsonPropertyName("ddenumire_Localitate")]
    public string Localitate { get; set; }

    /// <summary>Codul localității.</summary>
    [JsonPropertyName("dcod_Localitate")]
    public string CodLocalitate { get; set; }

    /// <summary>Denumirea județului.</summary>
    [JsonPropertyName("ddenumire_Judet")]
    public string Judet { get; set; }

    /// <summary>Codul județului.</summary>
    [JsonPropertyName("dcod_Judet")]
    public string CodJudet { get; set; }

    /// <summary>Indicativul auto al județului.</summary>
    [JsonPropertyName("dcod_JudetAuto")]
    public string CodJudetAuto { get; set; }

    /// <summary>Țara.</summary>
    [JsonPropertyName("dtara")]
    public string Tara { get; set; }

    /// <summary>Detalii suplimentare ale adresei.</summary>
    [JsonPropertyName("ddetalii_Adresa")]
    public string Detalii { get; set; }

    /// <summary>Codul poștal.</summary>
    [JsonPropertyName("dcod_Postal")]
    public string CodPostal { get; set; }
}

/// <summary>
/// Răspuns furnizat de API-ul ANAF Bilanț pentru o anumită firmă.
/// </summary>
public sealed class AnafBilantResponse
{
    /// <summary>Anul bilanțului.</summary>
    [JsonPropertyName("an")]
    public int? An { get; set; }

    /// <summary>Denumirea firmei.</summary>
    [JsonPropertyName("deni")]
    public string Denumire { get; set; }

    /// <summary>Codul CAEN principal.</summary>
    [JsonPropertyName("caen")]
    public string Caen { get; set; }

    /// <summary>Denumirea codului CAEN principal.</summary>
    [JsonPropertyName("den_caen")]
    public string DenumireCaen { get; set; }

    /// <summary>Lista indicatorilor financiari.</summary>
    [JsonPropertyName("i")]
    public List<AnafBilantIndicator> Indicatori { get; set; }
}

/// <summary>
/// Indicator financiar dintr-un bilanț.
/// </summary>
public sealed class AnafBilantIndicator
{
    /// <summary>Codul de indicator.</summary>
    [JsonPropertyName("indicator")]
    public string Cod { get; set; }

    /// <summary>Valoarea indicatorului.</summary>
    [JsonPropertyName("val_indicator")]
    [JsonConverter(typeof(FlexibleNullableDoubleConverter))]
    public double? Valoare { get; set; }

    /// <summary>Denumirea indicatorului.</summary>
    [JsonPropertyName("val_den_indicator")]
    public string Denumire { get; set; }
}

/// <summary>
/// Eroare apărută la comunicarea cu API-ul ANAF.
/// </summary>
public sealed class AnafException : Exception
{
    /// <summary>
    /// Carries only a message, so InnerException stays null; use the other overload when wrapping
    /// an exception that was caught.
    /// </summary>
    public AnafException(string message) : base(message)
    {
    }

    /// <summary>
    /// Passing the caught exception as inner keeps its type and stack trace reachable through
    /// InnerException, while callers still catch a single AnafException type.
    /// </summary>
    public AnafException(string message, Exception inner) : base(message, inner)
    {
    }
}
