namespace RENRENOR.Infrastructure.Portfolio;

public sealed class PortfolioAlert
{
}

