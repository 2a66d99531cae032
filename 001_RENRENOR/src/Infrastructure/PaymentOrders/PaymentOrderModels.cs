namespace RENRENOR.Infrastructure.PaymentOrders;

public sealed class PaymentOrderCatalogItem
{
}

public sealed class PaymentOrderDocument
{
}

public sealed class PaymentOrderCompany
{
}

