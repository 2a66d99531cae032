/*
 * Draws a payment order (OP) or deposit slip (FV) into an A4 PDF with PdfPig's document builder:
 * the boxed form with payer, beneficiary, amount (in figures and words), references and the QR
 * code of the order (ZXing). Two per page puts two copies on the sheet, one under the other.
 * The standard Helvetica font has no Romanian comma/breve letters, so text is written without
 * diacritics.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;
using ZXing;
using ZXing.Common;
using ZXing.QrCode;

namespace RENRENOR.Infrastructure.PaymentOrders;

/// <summary>
/// Builds an A4 page in PdfPig and draws the form once with its top edge at 806 points, or, for two
/// per page, a second copy from 400 under a dividing line. DrawOrder lays out the boxes row by row
/// from that top edge downwards and puts the QR matrix from BarcodeMatrix under the last row. Every
/// label and value goes through Plain first, because the standard fonts only take printable ASCII.
/// </summary>
public static class PaymentOrderPdfExporter
{
    /// <summary>
    /// A4 is 595 points wide, so a 36-point left edge and a 523-point width leave equal 36-point
    /// margins.
    /// </summary>
    private const double Left = 36, Width = 523;

    public static void Export(string path, PaymentOrderDocument document, bool twoPerPage) =>
        File.WriteAllBytes(path, Build(document, twoPerPage));

    public static byte[] Build(PaymentOrderDocument document, bool twoPerPage)
    {
        var builder = new PdfDocumentBuilder();
        var font = builder.AddStandard14Font(Standard14Font.Helvetica);
        var bold = builder.AddStandard14Font(Standard14Font.HelveticaBold);
        var page = builder.AddPage(PageSize.A4);
        DrawOrder(page, font, bold, document, 806);
        if (twoPerPage)
        {
            // The divider sits at 421, half of the 842-point page height, between the first copy
            // and the second, which starts at 400.
            page.DrawLine(new PdfPoint(Left, 421), new PdfPoint(Left + Width, 421), 0.3);
            DrawOrder(page, font, bold, document, 400);
        }
        return builder.Build();
    }

    /// <summary>The QR code of the order: type, number, date, amount, IBANs and beneficiary CIF.</summary>
    public static BitMatrix BarcodeMatrix(PaymentOrderDocument d) =>
        new QRCodeWriter().encode(
            Plain($"{d.Type}|{d.Number}|{d.IssueDate}|{d.Amount}|{PaymentOrderService.NormalizeIban(d.PayerIban)}|{PaymentOrderService.NormalizeIban(d.BeneficiaryIban)}|{d.BeneficiaryCif}"),
            BarcodeFormat.QR_CODE, 0, 0);

    /// <summary>
    /// PDF y grows upwards, so y starts at top and is lowered after each row: by 24 within a
    /// section and by 30 between sections, which leaves a 6-point gap.
    /// </summary>
    private static void DrawOrder(PdfPageBuilder page, PdfDocumentBuilder.AddedFont font, PdfDocumentBuilder.AddedFont bold, PaymentOrderDocument d, double top)
    {
        // An amount that parses is printed in the form's own format, so "1234.56" prints as
        // "1.234,56". Text that does not parse is printed as typed.
        var amount = PaymentOrderService.ParseAmount(d.Amount) is { } a ? PaymentOrderService.FormatAmount(a) : d.Amount;
        // Any type other than "FV" is titled as an OP.
        var title = d.Type == "FV" ? "FOAIE DE VARSAMANT" : "ORDIN DE PLATA";
        page.AddText($"{title}  Nr. {Plain(d.Number)}", 13, new PdfPoint(Left, top - 14), bold);
        page.AddText($"Data emiterii: {Plain(d.IssueDate)}", 9, new PdfPoint(Left + 330, top - 12), font);

        // The rectangle hangs down from y by height. The small label goes 8 points under the top
        // edge and the bold value 5 points above the bottom edge.
        void Box(double y, double height, string label, string value, double x = Left, double w = Width)
        {
            page.DrawRectangle(new PdfPoint(x, y - height), w, height, 0.5);
            page.AddText(Plain(label), 6.5, new PdfPoint(x + 3, y - 8), font);
            page.AddText(Plain(value), 9.5, new PdfPoint(x + 3, y - height + 5), bold);
        }

        // BankOf gives empty strings for a non-Romanian IBAN or an unknown bank code, so those
        // boxes print blank.
        var payer = PaymentOrderService.BankOf(d.PayerIban);
        var beneficiary = PaymentOrderService.BankOf(d.BeneficiaryIban);
        var y = top - 24;
        Box(y, 24, "Platitor", d.PayerName, w: 380);
        Box(y, 24, "Cod fiscal", d.PayerCif, Left + 380, 143);
        y -= 24;
        Box(y, 24, "Adresa", d.PayerAddress);
        y -= 24;
        Box(y, 24, "Cod IBAN platitor", PaymentOrderService.NormalizeIban(d.PayerIban), w: 260);
        Box(y, 24, "Prin banca", payer.Bank, Left + 260, 180);
        Box(y, 24, "Cod BIC", payer.Bic, Left + 440, 83);
        y -= 30;
        Box(y, 24, "Beneficiar", d.BeneficiaryName, w: 380);
        Box(y, 24, "Cod fiscal", d.BeneficiaryCif, Left + 380, 143);
        y -= 24;
        Box(y, 24, "Cod IBAN beneficiar", PaymentOrderService.NormalizeIban(d.BeneficiaryIban), w: 260);
        Box(y, 24, "Prin banca", beneficiary.Bank, Left + 260, 180);
        Box(y, 24, "Cod BIC", beneficiary.Bic, Left + 440, 83);
        y -= 30;
        Box(y, 24, "Suma (RON)", amount, w: 140);
        Box(y, 24, "Suma in litere", PaymentOrderService.AmountInWords(d.Amount), Left + 140, 383);
        y -= 24;
        Box(y, 24, "Nr. de evidenta a platii", d.EvidenceNumber, w: 200);
        Box(y, 24, "Reprezentand", d.Obligation, Left + 200, 323);
        y -= 24;
        Box(y, 24, "Cod angajament", d.CommitmentCode, w: 110);
        Box(y, 24, "Indicator angajament", d.Indicator, Left + 110, 110);
        Box(y, 24, "Cod program", d.ProgramCode, Left + 220, 110);
        // Any TransferType other than "U" or "N", including "", leaves the box empty.
        Box(y, 24, "Tip transfer", d.TransferType switch { "U" => "Urgent", "N" => "Normal", _ => "" }, Left + 330, 80);
        Box(y, 24, "Data debitarii", d.DebitDate, Left + 410, 113);
        y -= 28;
        page.AddText("Semnatura platitor", 7, new PdfPoint(Left, y - 10), font);

        var qr = BarcodeMatrix(d);
        // Cells are at most 2 points, and the code as a whole is at most 100 points wide. A
        // 21-module matrix gives 2-point cells (42 points); 60 modules give 100/60 ≈ 1.67.
        var cell = Math.Min(2.0, 100.0 / qr.Width);
        // Right-aligns the code with the form's right edge.
        var qrLeft = Left + Width - qr.Width * cell;
        // Row 0 is drawn highest, 4 points under the signature row, and each later row one cell
        // lower.
        for (var row = 0; row < qr.Height; row++)
            for (var col = 0; col < qr.Width; col++)
                if (qr[col, row])
                    page.DrawRectangle(new PdfPoint(qrLeft + col * cell, y - 4 - (row + 1) * cell), cell, cell, 0, fill: true);
    }

    /// <summary>Drops diacritics and keeps printable ASCII, which the standard font can write.</summary>
    private static string Plain(string? text)
    {
        var sb = new StringBuilder();
        // FormD splits letters such as "ă" or "ș" into a base letter and a combining mark, so
        // skipping the marks turns "Plătitor" into "Platitor". Null gives "".
        foreach (var ch in (text ?? "").Normalize(NormalizationForm.FormD))
        {
            if (CharUnicodeInfo.GetUnicodeCategory(ch) == UnicodeCategory.NonSpacingMark) continue;
            // Characters still outside space..'~' become spaces rather than being dropped, which
            // keeps the text the same length.
            sb.Append(ch is >= ' ' and <= '~' ? ch : ' ');
        }
        return sb.ToString();
    }
}
