/*
 * One row of the portfolio page: a company that needs attention and why — ANAF lists it as
 * inactive, it is not enrolled in the RO e-Factura registry, or its newest local backup is missing
 * or older than the staleness threshold chosen in Settings.
 */
namespace RENRENOR.Infrastructure.Portfolio;

public enum PortfolioAlertKind
{
    Anaf,
    EFactura,
    Backup,
}

public sealed class PortfolioAlert
{
    public PortfolioAlertKind Kind { get; init; }
    public string CompanyName { get; init; } = "";
    public string? CodFiscal { get; init; }
    public string Message { get; init; } = "";

    public string KindText => Kind switch
    {
        PortfolioAlertKind.Anaf => "ANAF",
        PortfolioAlertKind.EFactura => "e-Factura",
        _ => "Backup",
    };
}
