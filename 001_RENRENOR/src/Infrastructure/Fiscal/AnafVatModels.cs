/*
 * Data classes that the VAT registry response is deserialized into with System.Text.Json.
 * JsonPropertyName ties each property to its JSON key as written, including the mixed casing and
 * the "s" prefixes. The top-level response holds a status code, a message, the found entries and
 * the not-found items, and each found entry groups one company's registry sections. Dates are kept
 * as raw strings, with no parsing. The boolean flags go through FlexibleBoolConverter, and the VAT
 * periods go through SingleOrArrayConverter, so looser JSON shapes still deserialize.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace RENRENOR.Infrastructure.Fiscal
{
    /// <summary>
    /// All members are nullable, so a key missing from the response leaves the property null rather
    /// than failing.
    /// </summary>
    public sealed class AnafTvaResponse
    {
        [JsonPropertyName("cod")]
        public int? Cod { get; set; }

        [JsonPropertyName("message")]
        public string? Message { get; set; }

        [JsonPropertyName("found")]
        public List<AnafCompanyEntry>? Found { get; set; }

        /// <summary>
        /// Items are typed as object, so System.Text.Json fills them with JsonElement values
        /// instead of a model class.
        /// </summary>
        [JsonPropertyName("notFound")]
        public List<object>? NotFound { get; set; }
    }

    /// <summary>
    /// Each section is nullable and stays null when its key is missing, so callers must check a
    /// section before reading its fields.
    /// </summary>
    public sealed class AnafCompanyEntry
    {
        [JsonPropertyName("date_generale")]
        public AnafDateGenerale? DateGenerale { get; set; }

        /// <summary>
        /// Keys such as "inregistrare_scop_Tva" must match the response exactly, unless the
        /// caller's serializer options turn on case-insensitive matching.
        /// </summary>
        [JsonPropertyName("inregistrare_scop_Tva")]
        public AnafInregistrareScopTva? InregistrareScopTva { get; set; }

        [JsonPropertyName("inregistrare_RTVAI")]
        public AnafInregistrareRtvai? InregistrareRtvai { get; set; }

        [JsonPropertyName("stare_inactiv")]
        public AnafStareInactiv? StareInactiv { get; set; }

        [JsonPropertyName("inregistrare_SplitTVA")]
        public AnafInregistrareSplitTva? InregistrareSplitTva { get; set; }

        [JsonPropertyName("adresa_sediu_social")]
        public AnafAdresaSediu? AdresaSediuSocial { get; set; }

        [JsonPropertyName("adresa_domiciliu_fiscal")]
        public AnafAdresaDomiciliu? AdresaDomiciliuFiscal { get; set; }
    }

    /// <summary>
    /// Every field is text except the e-invoice flag. For example, the registration date and the
    /// trade-register number stay as strings just as received.
    /// </summary>
    public sealed class AnafDateGenerale
    {
        [JsonPropertyName("denumire")]
        public string? Denumire { get; set; }

        [JsonPropertyName("adresa")]
        public string? Adresa { get; set; }

        [JsonPropertyName("nrRegCom")]
        public string? NrRegCom { get; set; }

        [JsonPropertyName("telefon")]
        public string? Telefon { get; set; }

        [JsonPropertyName("fax")]
        public string? Fax { get; set; }

        [JsonPropertyName("codPostal")]
        public string? CodPostal { get; set; }

        [JsonPropertyName("act")]
        public string? Act { get; set; }

        [JsonPropertyName("stare_inregistrare")]
        public string? StareInregistrare { get; set; }

        [JsonPropertyName("data_inregistrare")]
        public string? DataInregistrare { get; set; }

        [JsonPropertyName("cod_CAEN")]
        public string? CodCaen { get; set; }

        [JsonPropertyName("iban")]
        public string? Iban { get; set; }

        /// <summary>
        /// This is a non-nullable bool, so a missing key leaves it false. The converter turns true,
        /// "true", "1" or any nonzero integer into true.
        /// </summary>
        [JsonPropertyName("statusRO_e_Factura")]
        [JsonConverter(typeof(FlexibleBoolConverter))]
        public bool StatusEFactura { get; set; }

        [JsonPropertyName("organFiscalCompetent")]
        public string? OrganFiscalCompetent { get; set; }

        [JsonPropertyName("forma_de_proprietate")]
        public string? FormaDeProprietate { get; set; }

        [JsonPropertyName("forma_organizare")]
        public string? FormaOrganizare { get; set; }

        [JsonPropertyName("forma_juridica")]
        public string? FormaJuridica { get; set; }
    }

    /// <summary>
    /// Holds the VAT-registration flag together with its list of registration periods.
    /// </summary>
    public sealed class AnafInregistrareScopTva
    {
        [JsonPropertyName("scpTVA")]
        [JsonConverter(typeof(FlexibleBoolConverter))]
        public bool ScpTva { get; set; }

        /// <summary>
        /// The converter accepts either one period object or an array of them, and either way the
        /// property gets a list.
        /// </summary>
        [JsonPropertyName("perioade_TVA")]
        [JsonConverter(typeof(SingleOrArrayConverter<AnafPerioadaTva>))]
        public List<AnafPerioadaTva>? PerioadeTva { get; set; }
    }

    /// <summary>
    /// Each period keeps its start, end and cancellation dates and the registry's message, all as
    /// strings.
    /// </summary>
    public sealed class AnafPerioadaTva
    {
        [JsonPropertyName("data_inceput_ScpTVA")]
        public string? DataInceput { get; set; }

        [JsonPropertyName("data_sfarsit_ScpTVA")]
        public string? DataSfarsit { get; set; }

        [JsonPropertyName("data_anul_imp_ScpTVA")]
        public string? DataAnulareImpozitare { get; set; }

        [JsonPropertyName("mesaj_ScpTVA")]
        public string? Mesaj { get; set; }
    }

    /// <summary>
    /// Period and publication fields for VAT on a cash basis, with the current status flag read
    /// flexibly.
    /// </summary>
    public sealed class AnafInregistrareRtvai
    {
        [JsonPropertyName("dataInceputTvaInc")]
        public string? DataInceput { get; set; }

        [JsonPropertyName("dataSfarsitTvaInc")]
        public string? DataSfarsit { get; set; }

        [JsonPropertyName("dataActualizareTvaInc")]
        public string? DataActualizare { get; set; }

        [JsonPropertyName("dataPublicareTvaInc")]
        public string? DataPublicare { get; set; }

        [JsonPropertyName("tipActTvaInc")]
        public string? TipAct { get; set; }

        /// <summary>
        /// This flag follows the same flexible rule as the other flags, and a missing key leaves it
        /// false.
        /// </summary>
        [JsonPropertyName("statusTvaIncasare")]
        [JsonConverter(typeof(FlexibleBoolConverter))]
        public bool StatusTvaIncasare { get; set; }
    }

    /// <summary>
    /// Inactivation, reactivation, publication and removal dates, plus a flag read by
    /// FlexibleBoolConverter.
    /// </summary>
    public sealed class AnafStareInactiv
    {
        [JsonPropertyName("dataInactivare")]
        public string? DataInactivare { get; set; }

        [JsonPropertyName("dataReactivare")]
        public string? DataReactivare { get; set; }

        [JsonPropertyName("dataPublicare")]
        public string? DataPublicare { get; set; }

        [JsonPropertyName("dataRadiere")]
        public string? DataRadiere { get; set; }

        [JsonPropertyName("statusInactivi")]
        [JsonConverter(typeof(FlexibleBoolConverter))]
        public bool StatusInactivi { get; set; }
    }

    /// <summary>
    /// Split-VAT start and cancellation dates, plus a status flag.
    /// </summary>
    public sealed class AnafInregistrareSplitTva
    {
        [JsonPropertyName("dataInceputSplitTVA")]
        public string? DataInceput { get; set; }

        [JsonPropertyName("dataAnulareSplitTVA")]
        public string? DataAnulare { get; set; }

        [JsonPropertyName("statusSplitTVA")]
        [JsonConverter(typeof(FlexibleBoolConverter))]
        public bool StatusSplitTva { get; set; }
    }

    /// <summary>
    /// The registered-office address. Every JSON key here carries an "s" prefix that the property
    /// names drop.
    /// </summary>
    public sealed class AnafAdresaSediu
    {
        [JsonPropertyName("sdenumire_Strada")]
        public string? DenumireStrada { get; set; }

        [JsonPropertyName("snumar_Strada")]
        public string? NumarStrada { get; set; }

        [JsonPropertyName("sdenumire_Localitate")]
        public string? Localitate { get; set; }

        [JsonPropertyName("scod_Localitate")]
        public string? CodLocalitate { get; set; }

        [JsonPropertyName("sdenumire_Judet")]
        public string? Judet { get; set; }

        [JsonPropertyName("scod_Judet")]
        public string? CodJudet { get; set; }

        [JsonPropertyName("scod_JudetAuto")]
        public string? CodJudetAuto { get; set; }

        [JsonPropertyName("stara")]
        public string? Tara { get; set; }

        [JsonPropertyName("sdetalii_Adresa")]
        public string? Detalii { get; set; }

        [JsonPropertyName("scod_Postal")]
        public string? CodPostal { get; set; }
    }
}
