/*
 * Flat header and detail records linked by ID_IESIRE. Strings default to empty and VALIDAT to "N".
 * Dates and amounts are non-nullable, so values missing from the input take their type defaults.
 */
using System;

namespace RENRENOR.Legacy.Wpf.Models;

public sealed class IesireHeader
{
	public long ID_IESIRE { get; set; }
	public string NR_IESIRE { get; set; } = "";
	public DateTime DATA { get; set; }
	public string COD { get; set; } = "";
	public string DENUMIRE { get; set; } = "";
	public string CONT_CLI { get; set; } = "";
	public DateTime SCADENT { get; set; }
	public decimal BAZA_TVA { get; set; }
	public decimal TVA { get; set; }
	public decimal TOTAL { get; set; }
	public string VALIDAT { get; set; } = "N";
	public short TVAI { get; set; }
	public string INF_SUPLM { get; set; } = "";
}

/// <summary>
/// Each row belongs to the header with the same ID_IESIRE, but nothing in the type enforces that
/// link.
/// </summary>
public sealed class IesireDet
{
	public long ID_IESIRE { get; set; }
	public string GESTIUNE { get; set; } = "";
	public string COD { get; set; } = "";
	public string DENUMIRE { get; set; } = "";
	public string UM { get; set; } = "";
	public decimal CANTITATE { get; set; }
	public decimal PRET_UNITAR { get; set; }
	public decimal VALOARE { get; set; }
	public decimal TVA_DED { get; set; }
	public decimal TOTAL { get; set; }
	public short TVA_ART { get; set; }
	public string CONT { get; set; } = "";
	public string plan { get; set; } = "";
}
