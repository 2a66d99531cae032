namespace RENRENOR.Core;

public sealed class SagaCompany
{
}

