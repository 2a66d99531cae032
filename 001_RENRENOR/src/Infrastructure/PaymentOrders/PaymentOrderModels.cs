/*
 * Data of the payment-order module: a treasury or budget-obligation catalog entry (code and label),
 * one payment order (OP) or deposit slip (FV) as typed in the form, and a payer company kept for
 * reuse. All text is stored as typed; PaymentOrderService stores the orders and the companies as
 * JSON in the app's data folder.
 */
using System;

namespace RENRENOR.Infrastructure.PaymentOrders;

public sealed class PaymentOrderCatalogItem
{
    public string Code { get; set; } = "";
    public string Label { get; set; } = "";

    public override string ToString() => Label;
}

public sealed class PaymentOrderDocument
{
    public string Id { get; set; } = Guid.NewGuid().ToString("N");
    /// <summary>CIF of the company whose archive holds the order.</summary>
    public string CompanyCif { get; set; } = "";
    /// <summary>"OP" or "FV".</summary>
    public string Type { get; set; } = "OP";
    public string Number { get; set; } = "";
    /// <summary>The amount as typed, e.g. "1.234,56".</summary>
    public string Amount { get; set; } = "";
    public string PayerName { get; set; } = "";
    public string PayerCif { get; set; } = "";
    public string PayerAddress { get; set; } = "";
    public string PayerIban { get; set; } = "";
    public string CommitmentCode { get; set; } = "";
    public string Indicator { get; set; } = "";
    public string ProgramCode { get; set; } = "";
    public string BeneficiaryName { get; set; } = "";
    public string BeneficiaryCif { get; set; } = "";
    public string BeneficiaryIban { get; set; } = "";
    public string EvidenceNumber { get; set; } = "";
    public string Obligation { get; set; } = "";
    /// <summary>"N" (normal), "U" (urgent) or "" (none chosen).</summary>
    public string TransferType { get; set; } = "";
    public string IssueDate { get; set; } = "";
    public string DebitDate { get; set; } = "";
    public string Exp { get; set; } = "";
    public string TreasuryCode { get; set; } = "";
    public string TaxObligationCode { get; set; } = "";
    public DateTime? SavedAt { get; set; }

    public override string ToString() => $"{Type} {Number} · {IssueDate} · {Amount} · {BeneficiaryName}";
}

public sealed class PaymentOrderCompany
{
    public string Cif { get; set; } = "";
    public string Name { get; set; } = "";
    public string Address { get; set; } = "";
    public string Iban { get; set; } = "";
    /// <summary>Set by TouchCompany; the company list shows the last used first.</summary>
    public DateTime? LastUsedAt { get; set; }

    public string DisplayName => string.IsNullOrWhiteSpace(Name) ? "CIF " + Cif : $"{Name} (CIF {Cif})";

    public override string ToString() => DisplayName;
}
