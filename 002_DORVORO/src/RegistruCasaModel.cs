/*
 * Carries one record as a sealed bag of get/set properties with no logic. It shares most names and
 * types with BankJournalRow without deriving from it, adds a long ID_NOTA, and has no ID_CONT_D,
 * ID_CONT_C or the two _NAME properties.
 */
using System;

public sealed class RegistruCasaModel
{
    public long ID_NOTA { get; set; }

    public DateTime DATA { get; set; }

    public string VALIDAT { get; set; }

    public string TIP { get; set; }

    public string CONT_D { get; set; }

    public string CONT_C { get; set; }

    public decimal SUMA { get; set; }

    public string COD_VALUTA { get; set; }

    public decimal CURS { get; set; }

    public decimal SUMA_VAL { get; set; }

    public decimal TVA { get; set; }

    public string EXPLICATIE { get; set; }

    public string NDP { get; set; }

    public string CATEGORIE { get; set; }

    public string FEL_D { get; set; }

    public string IP { get; set; }

    public string COD { get; set; }

    public string TIP_O { get; set; }

    /// <summary>
    /// This is spelled plan here but Plan in BankJournalRow, so copying between the two types by
    /// case-sensitive name would skip it.
    /// </summary>
    public string plan { get; set; }

    public string SECTOR { get; set; }

    public string SURSA { get; set; }

    public string CAPITOL { get; set; }

    public string ARTICOL { get; set; }

    public string TIP_TAXA_D { get; set; }

    public string COD_TAXA_D { get; set; }

    public string TIP_TAXA_C { get; set; }

    public string COD_TAXA_C { get; set; }
}
