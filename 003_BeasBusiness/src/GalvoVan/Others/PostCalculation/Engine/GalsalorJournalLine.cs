namespace BeasBusiness.Others.PostCalculation.Engine;

/// <summary>
/// One row of the valuation's journal: a debit or credit on an account for one position of a transaction.
/// </summary>
internal sealed record GalsalorJournalLine(
    string Wip,
    int LineId,
    string Reference,
    int TransId,
    string Table,
    int PositionId,
    string ReceiptType,
    int TimeReceiptNumber,
    string Account,
    decimal Debit,
    decimal Credit);
