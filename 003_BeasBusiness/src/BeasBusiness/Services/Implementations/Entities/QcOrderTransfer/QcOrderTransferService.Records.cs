/*
 * Declares small immutable record types, nested in the service class, for numbered movements,
 * posted document rows, per-base-type quantities and good versus rejected totals.
 */
using BeasBusiness.Services.Repositories.Entities;

namespace BeasBusiness.Services.Implementations.Entities.QcOrderTransfer;

public partial class QcOrderTransferService : IQcOrderTransferRepository
{
    internal sealed record NumberedMovement(
        int ObjectType,
        int DocEntry,
        int DocLine,
        string? ItemCode,
        int SysNumber);

    internal sealed record PostedDocument(string DocumentType, PostedDocumentRow Row);

    internal sealed record PostedDocumentRow(
        int DocEntry,
        int? DocNum,
        DateTime? DocDate,
        string? BaseType,
        string? FromWarehouse,
        string? ToWarehouse,
        string? Canceled,
        decimal Quantity);

    /// <summary>
    /// As a readonly record struct it compares by Good and Rejected values, and Total is recomputed
    /// on each read: for example, Good 8 and Rejected 2 give 10.
    /// </summary>
    internal readonly record struct TransferredTotals(decimal Good, decimal Rejected)
    {
        public decimal Total => Good + Rejected;
    }

    internal sealed record BaseTypeQuantity(string? BaseType, decimal Quantity);
}
