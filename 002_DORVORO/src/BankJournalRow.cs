/*
 * Holds one row as a sealed set of independent get/set properties with no logic or checks; until
 * assigned, strings read as null, decimals as zero and DATA as DateTime.MinValue.
 */
using System;

public sealed class BankJournalRow
{
    public string VALIDAT { get; set; }

    public string IP { get; set; }

    public string CONT_D { get; set; }

    public string CONT_C { get; set; }

    public decimal SUMA { get; set; }

    public string COD_VALUTA { get; set; }

    public decimal CURS { get; set; }

    /// <summary>
    /// Nothing here derives SUMA_VAL from SUMA and CURS, so the code that fills the row must keep
    /// any relation between them.
    /// </summary>
    public decimal SUMA_VAL { get; set; }

    public decimal TVA { get; set; }

    public string EXPLICATIE { get; set; }

    public DateTime DATA { get; set; }

    public string ID_CONT_D { get; set; }

    public string ID_CONT_C { get; set; }

    public string CATEGORIE { get; set; }

    public string NDP { get; set; }

    public string FEL_D { get; set; }

    public string TIP { get; set; }

    public string COD { get; set; }

    public string TIP_O { get; set; }

    /// <summary>
    /// Plan is the only mixed-case name here, so any case-sensitive name mapping must match this
    /// exact spelling.
    /// </summary>
    public string Plan { get; set; }

    public string SECTOR { get; set; }

    public string SURSA { get; set; }

    public string CAPITOL { get; set; }

    public string ARTICOL { get; set; }

    public string TIP_TAXA_D { get; set; }

    public string COD_TAXA_D { get; set; }

    public string TIP_TAXA_C { get; set; }

    public string COD_TAXA_C { get; set; }

    public string CONT_D_NAME { get; set; }

    public string CONT_C_NAME { get; set; }
}
