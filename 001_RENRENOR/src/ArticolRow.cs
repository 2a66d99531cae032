/*
 * ArticolRow is a plain property bag for one stock article row, with no change notification.
 */
namespace RENRENOR;

    /// <summary>
    /// Auto-properties without notification, so editing a row that is already bound does not
    /// refresh the UI; string fields default to empty rather than null.
    /// </summary>
    public sealed class ArticolRow
    {
        public string COD { get; set; } = "";
        public string DENUMIRE { get; set; } = "";
        public string UM { get; set; } = "";
        public string DEN_TIP { get; set; } = "";
        public string TIP { get; set; } = "";
        public decimal TVA { get; set; }
        public decimal STOC { get; set; }
        public decimal PRET_VANZ { get; set; }
        public decimal PRET_V_TVA { get; set; }
    }
