/*
 * Tests PaymentOrderService saving, reloading, numbering and deleting orders, its validation of
 * amount and IBAN fields, the treasury IBAN it builds and the amount written in Romanian words. It
 * also checks that the PDF from PaymentOrderPdfExporter holds the order's data, by extracting its
 * words with PdfPig. Order gives a valid order for a CIF, and the validation theory breaks one
 * property of it.
 */
using System.Numerics;
using RENRENOR.Infrastructure.PaymentOrders;
using UglyToad.PdfPig;
using Xunit;

namespace RENRENOR.Tests;

public class PaymentOrderTests
{
    // The ISO 13616 example of a Romanian IBAN, and a second valid one.
    private const string PayerIban = "RO49AAAA1B31007593840000";
    private const string BeneficiaryIban = "RO66BACX0000001234567890";

    /// <summary>
    /// The order is number 7 of type OP, so the next OP number expected after saving is 8.
    /// </summary>
    private static PaymentOrderDocument Order(string cif) => new()
    {
        CompanyCif = cif, Type = "OP", Number = "7", Amount = "1.234,56", IssueDate = "25.12.2026",
        PayerName = "ALFA CONSTRUCT SRL", PayerCif = cif, PayerIban = PayerIban,
        BeneficiaryName = "BETA DISTRIBUTIE SA", BeneficiaryCif = "1234565", BeneficiaryIban = BeneficiaryIban,
    };

    [Fact]
    public void An_order_is_saved_reloaded_numbered_and_deleted()
    {
        // A random CIF keeps this order apart from orders saved under other CIFs, so Assert.Single
        // normally sees only it.
        var cif = Random.Shared.Next(100000, 999999).ToString();
        var order = Order(cif);

        Assert.True(PaymentOrderService.Save(order).IsValid);

        var reloaded = Assert.Single(PaymentOrderService.LoadDocuments(cif));
        Assert.Equal((order.Id, "1.234,56", PayerIban, "BETA DISTRIBUTIE SA"),
            (reloaded.Id, reloaded.Amount, reloaded.PayerIban, reloaded.BeneficiaryName));
        Assert.Equal(8, PaymentOrderService.NextNumber(cif, "OP"));
        // No FV order exists for the CIF, so numbering for that type starts at 1.
        Assert.Equal(1, PaymentOrderService.NextNumber(cif, "FV"));

        Assert.True(PaymentOrderService.Delete(order.Id));
        Assert.Empty(PaymentOrderService.LoadDocuments(cif));
    }

    [Theory]
    [InlineData("Amount", "")]
    [InlineData("Amount", "0")]
    [InlineData("BeneficiaryIban", "")]
    [InlineData("PayerIban", "")]
    [InlineData("PayerIban", "RO48AAAA1B31007593840000")] // wrong check digits
    public void An_order_with_a_missing_amount_or_iban_is_not_valid_and_not_saved(string field, string value)
    {
        var cif = Random.Shared.Next(100000, 999999).ToString();
        var order = Order(cif);
        // Reflection sets the property named by the case. The same name must then appear in
        // InvalidFields.
        typeof(PaymentOrderDocument).GetProperty(field)!.SetValue(order, value);

        var result = PaymentOrderService.Save(order);

        Assert.False(result.IsValid);
        Assert.Contains(field, result.InvalidFields);
        // An invalid order is not saved at all.
        Assert.Empty(PaymentOrderService.LoadDocuments(cif));
    }

    [Fact]
    public void The_pdf_holds_the_amount_ibans_and_names()
    {
        using var pdf = PdfDocument.Open(PaymentOrderPdfExporter.Build(Order("1234565"), twoPerPage: true));
        var text = string.Join(" ", pdf.GetPages().SelectMany(p => p.GetWords()).Select(w => w.Text));

        foreach (var expected in new[] { "1.234,56", PayerIban, BeneficiaryIban, "ALFA", "CONSTRUCT", "BETA", "DISTRIBUTIE", "ORDIN" })
            Assert.Contains(expected, text);
    }

    [Fact]
    public void The_treasury_iban_carries_valid_mod97_check_digits()
    {
        var iban = PaymentOrderService.TreasuryIban("701", "5503");

        Assert.NotNull(iban);
        // Expected shape: "RO", two check digits, "TREZ", the two arguments "701" and "5503", then
        // nine "X".
        Assert.Matches("^RO[0-9]{2}TREZ7015503X{9}$", iban);
        // ISO 13616: move the first four characters to the end, letters to 10..35, remainder 1.
        var digits = string.Concat((iban![4..] + iban[..4]).Select(c => char.IsDigit(c) ? c.ToString() : (c - 'A' + 10).ToString()));
        Assert.Equal(1, (int)(BigInteger.Parse(digits) % 97));
        // An empty first argument gives no IBAN.
        Assert.Null(PaymentOrderService.TreasuryIban("", "5503"));
    }

    /// <summary>
    /// 115 takes "lei" directly, while 1.234 and 2021 take "de lei". Both "1.234,56" and "2021,50"
    /// parse, and the decimals become "bani".
    /// </summary>
    [Theory]
    [InlineData("1", "un leu")]
    [InlineData("115", "o sută cincisprezece lei")]
    [InlineData("1.234,56", "o mie două sute treizeci și patru de lei și 56 bani")]
    [InlineData("2021,50", "două mii douăzeci și unu de lei și 50 bani")]
    public void The_amount_is_written_in_words(string amount, string words) =>
        Assert.Equal(words, PaymentOrderService.AmountInWords(amount));
}
