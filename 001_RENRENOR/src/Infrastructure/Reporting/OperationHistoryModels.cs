namespace RENRENOR.Infrastructure.Reporting;

public sealed class HomeRankedItem
{
}

public sealed class CompanyActivityRow
{
}

public sealed class OperationFrequencyRow
{
}

