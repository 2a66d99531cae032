/*
 * Defines export models: a header type, a detail type and a container bundling one list of each.
 * Apart from the ID_INTRARE link, nearly every field is nullable, so a missing JSON value or
 * database NULL stays null instead of collapsing to zero or an empty string. Details are tied to
 * headers only by matching ID_INTRARE, and nothing in these types checks that pairing.
 */
using System;
using System.Collections.Generic;

namespace RENRENOR.Legacy.Wpf.Models.IntrariValuta;

/// <summary>
/// ID_INTRARE is the only non-nullable field here and is the key that detail rows refer to. Every
/// other value, including dates and amounts, may be absent.
/// </summary>
public sealed class IntrariValutaHeaderModel
{
    public long ID_INTRARE { get; set; }
    public string? NR_NIR { get; set; }
    public string? NR_INTRARE { get; set; }
    public string? COD { get; set; }
    public string? DENUMIRE { get; set; }
    public short? TVAI { get; set; }
    public string? CONT_FUR { get; set; }
    public DateTime? DATA { get; set; }
    public DateTime? DATA_DOC { get; set; }
    public DateTime? SCADENT { get; set; }

    public decimal? NEACHITAT { get; set; }
    public decimal? NEACHITAT_VAL { get; set; }

    public string? COD_VALUTA { get; set; }
    public decimal? CURS { get; set; }
    public decimal? CURS_TVA { get; set; }

    public decimal? VAL_VAL { get; set; }
    public decimal? VAL_LEI { get; set; }

    public decimal? BAZA_TVA { get; set; }
    public decimal? TVA { get; set; }
    public decimal? TOTAL { get; set; }

    public string? VALIDAT { get; set; }
    public string? TIP { get; set; }

    public decimal? TAXA { get; set; }
    public decimal? C_TAXA { get; set; }
    public decimal? COMISION { get; set; }
    public decimal? C_COMISION { get; set; }
    public decimal? ACCIZE { get; set; }
    public decimal? C_ACCIZE { get; set; }

    public decimal? TRANSP_VAL { get; set; }
    public decimal? TRANSP_LEI { get; set; }

    public string? AGENT { get; set; }
    public string? DEN_AGENT { get; set; }

    public string? INF_SUPLM { get; set; }
    public string? RECIPISA { get; set; }
    public string? ID_SOLICIT { get; set; }
    public string? TIP_O { get; set; }

    public DateTime? D_LOCK { get; set; }

    public decimal? CURS_VECHI { get; set; }
    public decimal? C_TVA { get; set; }
}

/// <summary>
/// Detail rows mirror the header's nullable style. An absent amount stays null rather than zero, so
/// code summing these fields must decide how to treat null.
/// </summary>
public sealed class IntrariValutaDetModel
{
    /// <summary>
    /// PK is nullable, so rows without one keep null rather than 0.
    /// </summary>
    public long? PK { get; set; }

    /// <summary>
    /// This is the non-nullable link back to the header. A detail with no ID_INTRARE in the input
    /// ends up holding 0.
    /// </summary>
    public long ID_INTRARE { get; set; }
    public long? ID_U { get; set; }

    public string? ID_PT { get; set; }
    public string? DEN_PT { get; set; }

    public string? GESTIUNE { get; set; }
    public string? DEN_GEST { get; set; }

    public string? COD { get; set; }
    public string? DENUMIRE { get; set; }
    public string? DEN_TIP { get; set; }
    public string? UM { get; set; }

    public decimal? CANTITATE { get; set; }

    public decimal? PU_VAL { get; set; }
    public decimal? PU_LEI { get; set; }
    public decimal? VAL_VAL { get; set; }
    public decimal? VAL_LEI { get; set; }

    public decimal? TRANSP_VAL { get; set; }
    public decimal? TRANSP_LEI { get; set; }

    public decimal? VAL_STAT { get; set; }

    public decimal? TAXA_P { get; set; }
    public decimal? TAXA { get; set; }
    public decimal? COMISION_P { get; set; }
    public decimal? COMISION { get; set; }
    public decimal? ACCIZE_P { get; set; }
    public decimal? ACCIZE { get; set; }

    public decimal? BAZA_TVA { get; set; }
    public decimal? TVA_P { get; set; }
    public decimal? TVA { get; set; }
    public decimal? TOTAL { get; set; }

    public decimal? ADAOS_PROC { get; set; }
    public decimal? ADAOS { get; set; }
    public decimal? PRET_VANZ { get; set; }
    public string? CONT { get; set; }
    public string? PTVA_VANZ { get; set; }
    public string? plan { get; set; }

    public string? SECTOR { get; set; }
    public string? SURSA { get; set; }
    public string? CAPITOL { get; set; }
    public string? ARTICOL { get; set; }
    public string? CATEGORIE { get; set; }

    public string? ID_BC { get; set; }
    public short? TRAN_UE { get; set; }
    public string? TIP_DED { get; set; }
    public string? TEXT_SUPL { get; set; }
    public string? LOT { get; set; }

    public string? COD_TAXA { get; set; }
}

/// <summary>
/// Both lists start empty, so a freshly built model can be filled at once and serialises as two
/// empty arrays.
/// </summary>
public sealed class IntrariValutaExportModel
{
    public List<IntrariValutaHeaderModel> Headers { get; set; } = new();
    public List<IntrariValutaDetModel> Details { get; set; } = new();
}
