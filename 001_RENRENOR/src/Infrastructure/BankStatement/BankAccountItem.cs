namespace RENRENOR.Infrastructure.BankStatement;

/// <summary>
/// One 5121 bank account of a company's chart of accounts (CONTURI), as BankAccountCatalog reads it.
/// </summary>
public sealed class BankAccountItem
{
    public string Cont { get; set; } = "";
    public string Denumire { get; set; } = "";

    public override string ToString() => string.IsNullOrWhiteSpace(Denumire) ? Cont : $"{Cont} - {Denumire}";
}
