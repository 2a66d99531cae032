/*
 * Data shapes for production exports. The production importer reads lists of ProductieBonHeader
 * and ProductieBonDet and writes them to BONURI and BON_DET. The other two row types are plain
 * records with nullable text and non-nullable amounts.
 */
using System;

namespace RENRENOR.Legacy.Wpf.Models;

/// <summary>
/// The importer replaces ID with a newly generated one and uses today's date when DATA is null. It
/// also trims NR and may renumber it.
/// </summary>
public sealed class ProductieBonHeader
{
	public long ID { get; set; }
	public string NR { get; set; } = "";
	public DateTime? DATA { get; set; }
	public string GESTIUNE { get; set; } = "";
	public string DEN_GEST { get; set; } = "";
	public string DEN_SAL { get; set; } = "";
	public string COD_SAL { get; set; } = "";
	public decimal VALOARE { get; set; }
	public string EXPLICATIE { get; set; } = "";
	public string VALIDAT { get; set; } = "";
	public short IS_OI { get; set; }
	public string COMANDA { get; set; } = "";
}

/// <summary>
/// Mapare 1:1 spre coloanele reale din tabela BON_DET (Firebird).
/// </summary>
public sealed class ProductieBonDet
{
	/// <summary>
	/// The importer uses this value only to look up the new header ID, which replaces it on insert.
	/// Lines with no matching imported header are dropped.
	/// </summary>
	public long ID { get; set; }                 // link spre BONURI.ID
	public long? ID_U { get; set; }

	public string VALIDAT { get; set; } = "";
	public DateTime? DATA { get; set; }

	public string GESTIUNE { get; set; } = "";
	public string DEN_GEST { get; set; } = "";

	public string COD { get; set; } = "";
	public string DENUMIRE { get; set; } = "";
	public string UM { get; set; } = "";
	public string DEN_TIP { get; set; } = "";

	public decimal CANTITATE { get; set; }
	public decimal PRET { get; set; }
	public decimal VALOARE { get; set; }

	public short IS_PROD { get; set; }

	public string COMANDA { get; set; } = "";
	public string plan { get; set; } = "";
	public string SECTOR { get; set; } = "";
	public string SURSA { get; set; } = "";
	public string CAPITOL { get; set; } = "";
	public string ARTICOL { get; set; } = "";
	public string CATEGORIE { get; set; } = "";

	public string EXPLICATIE { get; set; } = "";
}

/// <summary>
/// Carries no ID, so rows are told apart only by their field values. Amounts default to 0.
/// </summary>
public sealed class ProductieRetetarArtAnteRow
{
	public string? COD_ART { get; set; }
	public string? OPERATIE { get; set; }
	public string? DENUMIRE { get; set; }
	public string? DEN_TIP { get; set; }
	public string? UM { get; set; }
	public decimal CANTITATE { get; set; }
	public string? GESTIUNE { get; set; }
	public string? DEN_GEST { get; set; }
	public decimal SUMA_R { get; set; }
}

/// <summary>
/// Holds a long header ID, a long ID_UNIC and an int PK. Among the IDs only ID_FACTURA is nullable,
/// so the others read 0 when absent.
/// </summary>
public sealed class ProductieFinitePredDetRow
{
	public long ID { get; set; }                 // header id
	public long ID_UNIC { get; set; }
	public long? ID_FACTURA { get; set; }

	public string? VALIDAT { get; set; }
	public string? NR { get; set; }
	public DateTime? DATA { get; set; }

	public string? COD { get; set; }
	public string? DENUMIRE { get; set; }

	public string? GESTIUNE { get; set; }
	public string? DEN_GEST { get; set; }

	public string? UM { get; set; }
	public string? DEN_TIP { get; set; }

	public decimal CANTITATE { get; set; }
	public decimal PRET { get; set; }
	public decimal VALOARE { get; set; }
	public decimal CONSUMURI { get; set; }

	public string? COMANDA { get; set; }
	public long ID_COM { get; set; }
	public long ID_CP { get; set; }

	public string? plan { get; set; }
	public string? SECTOR { get; set; }
	public string? SURSA { get; set; }
	public string? CAPITOL { get; set; }
	public string? ARTICOL { get; set; }
	public string? CATEGORIE { get; set; }

	public short IS_DEZMEB { get; set; }
	public string? EXPLICATIE { get; set; }
	public string? LOT { get; set; }
	public int PK { get; set; }
}
