/*
 * Plain data holders for an export, with no behavior of their own: IesiriValutaExportModel carries
 * one flat list of header rows and one of detail rows. Header and detail rows both carry
 * ID_IESIRE, the only field by which the two lists can be matched. Text properties start as empty
 * strings and numbers as zero, so a new row holds no null text.
 */
namespace DORVORO.SAGA.Wpf.Models.IesiriValuta;

using System.Collections.Generic;

/// <summary>
/// One detail row; decimals, the long ids and the short TVA_ART default to zero.
/// </summary>
public sealed class ExportValutaDetModel
{
    public string GESTIUNE { get; set; } = "";
    public string DEN_GEST { get; set; } = "";
    public string COD { get; set; } = "";
    public string DENUMIRE { get; set; } = "";
    public string UM { get; set; } = "";
    public decimal CANTITATE { get; set; }
    public decimal PU_VAL { get; set; }
    public decimal PRET_UNITAR { get; set; }
    public decimal VAL_VAL { get; set; }
    public decimal VALOARE { get; set; }
    public decimal TVA_DED { get; set; }
    public decimal TVA_VAL { get; set; }
    public decimal TOTAL { get; set; }
    public decimal ADAOS { get; set; }
    public long ID_U { get; set; }
    /// <summary>
    /// Shares its name and type with ExportValutaHeaderModel.ID_IESIRE, so several detail rows with
    /// one value can be grouped under one header.
    /// </summary>
    public long ID_IESIRE { get; set; }
    public string CONT { get; set; } = "";
    public string TEXT_SUPL { get; set; } = "";
    public string DEN_TIP { get; set; } = "";
    public short TVA_ART { get; set; }
    public string plan { get; set; } = "";
    public string SECTOR { get; set; } = "";
    public string SURSA { get; set; } = "";
    public string CAPITOL { get; set; } = "";
    public string ARTICOL { get; set; } = "";
    public string CATEGORIE { get; set; } = "";
    public string COD_TAXA { get; set; } = "";
}

public sealed class ExportValutaHeaderModel
{
    public long ID_IESIRE { get; set; }
    public string NR_IESIRE { get; set; } = "";
    public string COD { get; set; } = "";
    public string DENUMIRE { get; set; } = "";
    public short TVAI { get; set; }
    public string COD_VALUTA { get; set; } = "";
    /// <summary>
    /// Nullable dates keep a missing date as null rather than DateTime.MinValue; SCADENT, DATA_DOC
    /// and D_LOCK follow the same rule.
    /// </summary>
    public System.DateTime? DATA { get; set; }
    public System.DateTime? SCADENT { get; set; }
    public decimal CURS { get; set; }
    public decimal VAL_VAL { get; set; }
    public decimal BAZA_TVA { get; set; }
    public decimal TVA { get; set; }
    public decimal TVA_VAL { get; set; }
    public decimal TOTAL { get; set; }
    public decimal NEACHITAT { get; set; }
    public decimal ADAOS { get; set; }
    public string VALIDAT { get; set; } = "";
    public decimal CURS_VECHI { get; set; }
    public System.DateTime? DATA_DOC { get; set; }
    public System.DateTime? D_LOCK { get; set; }
    public string CONT_CLI { get; set; } = "";
    public long ID_ADRLIV { get; set; }
    public string AGENT { get; set; } = "";
    public string DEN_AGENT { get; set; } = "";
    public string TIP { get; set; } = "";
    public short IS_EF { get; set; }
    public string INF_SUPLM { get; set; } = "";
    public short TIPARIT { get; set; }
    public string RECIPISA { get; set; } = "";
    public string ID_SOLICIT { get; set; } = "";
    public string TIP_O { get; set; } = "";
}

public sealed class IesiriValutaExportModel
{
    /// <summary>
    /// Both lists are created empty, so an export with no rows gives two empty lists, not null,
    /// unless a caller assigns null through a setter.
    /// </summary>
    public List<ExportValutaHeaderModel> Headers { get; set; } = new();
    public List<ExportValutaDetModel> Details { get; set; } = new();
}
