/*
 * Flat data row with one property per field and no behavior: text fields start as empty strings,
 * the short fields ZS, IS_TVA and BLOCAT start at zero, and the DateTime? fields stay null until a
 * value is set.
 */
namespace RENRENOR;

public sealed class FurnizorRow
{
    public string COD { get; set; } = "";
    public string DENUMIRE { get; set; } = "";
    public string COD_FISCAL { get; set; } = "";
    public string REG_COM { get; set; } = "";
    public short ZS { get; set; }
    public short IS_TVA { get; set; }
    /// <summary>
    /// A nullable date keeps a missing date distinct from any real one; D_TVAI_SF, DATA_V_TVA and
    /// DATA_S_TVA share this.
    /// </summary>
    public System.DateTime? DATA_TVAI { get; set; }
    public string ANALITIC { get; set; } = "";
    public System.DateTime? D_TVAI_SF { get; set; }
    public string JUDET { get; set; } = "";
    public string LOCALITATE { get; set; } = "";
    public string ADRESA { get; set; } = "";
    public string TARA { get; set; } = "";
    public string TEL { get; set; } = "";
    public string EMAIL { get; set; } = "";
    public string BANCA { get; set; } = "";
    public string CONT_BANCA { get; set; } = "";
    public string FILIALA { get; set; } = "";
    public string GRUPA { get; set; } = "";
    public string TIP_TERT { get; set; } = "";
    public string AGENT { get; set; } = "";
    public string DEN_AGENT { get; set; } = "";
    public string INF_SUPL { get; set; } = "";
    public string TIP_IMP { get; set; } = "";
    public System.DateTime? DATA_V_TVA { get; set; }
    public System.DateTime? DATA_S_TVA { get; set; }
    public short BLOCAT { get; set; }
    public string COD_POST { get; set; } = "";
    public string C_SAFT { get; set; } = "";
}
