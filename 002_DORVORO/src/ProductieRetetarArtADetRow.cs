/// <summary>
/// Holds one row as nine settable properties with no behaviour; the eight strings default to null
/// and CANTITATE, the only decimal, defaults to zero.
/// </summary>
public sealed class ProductieRetetarArtADetRow
{
    public string COD_ART { get; set; }

    public string COD_R { get; set; }

    public string COD { get; set; }

    public string DENUMIRE { get; set; }

    public string DEN_TIP { get; set; }

    public string UM { get; set; }

    public decimal CANTITATE { get; set; }

    public string GESTIUNE { get; set; }

    public string DEN_GEST { get; set; }
}
