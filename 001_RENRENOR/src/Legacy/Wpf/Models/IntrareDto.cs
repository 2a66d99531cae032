/*
 * Header and detail records linked by ID_INTRARE. In the header, DATA and TVAI are required while
 * DATA_DOC, SCADENT and the amounts are nullable. In the detail, every amount is non-nullable, so
 * missing values become 0.
 */
using System;

namespace RENRENOR.Legacy.Wpf.Models;

public sealed class IntrareHeader
{
	public long ID_INTRARE { get; set; }
	public string NR_INTRARE { get; set; } = "";
	public string NR_NIR { get; set; } = "";
	public DateTime DATA { get; set; }
	public string COD { get; set; } = "";
	public string DENUMIRE { get; set; } = "";
	public short TVAI { get; set; }
	public string CONT_FUR { get; set; } = "";
	public DateTime? DATA_DOC { get; set; }
	public DateTime? SCADENT { get; set; }
	public decimal? NEACHITAT { get; set; }
	public decimal? BAZA_TVA { get; set; }
	public decimal? TRANSP_LEI { get; set; }
	public decimal? TVA { get; set; }
	public decimal? TOTAL { get; set; }
	/// <summary>
	/// VALIDAT defaults to "N", while every other header string starts empty.
	/// </summary>
	public string VALIDAT { get; set; } = "N";
	public string TIP { get; set; } = "";
	public string AGENT { get; set; } = "";
	public string DEN_AGENT { get; set; } = "";
	public string INF_SUPLM { get; set; } = "";
	public string RECIPISA { get; set; } = "";
	public string ID_SOLICIT { get; set; } = "";
	public string TIP_O { get; set; } = "";
}

/// <summary>
/// Detail strings default to empty, so a row built without them never carries null text.
/// </summary>
public sealed class IntrareDet
{
	public long ID_INTRARE { get; set; }
	public string GESTIUNE { get; set; } = "";
	public string DEN_GEST { get; set; } = "";
	public string DEN_TIP { get; set; } = "";
	public string COD { get; set; } = "";
	public string DENUMIRE { get; set; } = "";
	public string UM { get; set; } = "";
	public decimal CANTITATE { get; set; }
	public decimal PRET_UNITAR { get; set; }
	public decimal VALOARE { get; set; }
	public decimal TRANSP_LEI { get; set; }
	public decimal TVA_DED { get; set; }
	public decimal TOTAL { get; set; }
	public short TVA_ART { get; set; }
	public string CONT { get; set; } = "";
	public string plan { get; set; } = "";
}
