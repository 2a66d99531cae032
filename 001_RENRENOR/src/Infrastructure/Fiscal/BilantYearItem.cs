namespace RENRENOR.Infrastructure.Fiscal;

public sealed class BilantYearItem
{
}

