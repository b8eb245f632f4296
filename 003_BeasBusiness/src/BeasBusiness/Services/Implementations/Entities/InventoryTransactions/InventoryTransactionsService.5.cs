using BeasBusiness.Models.InventoryTransaction;
using BeasBusiness.Models.Reservation;
using BeasBusiness.Services.Repositories.Entities;

namespace BeasBusiness.Services.Implementations.Entities.InventoryTransactions;

public partial class InventoryTransactionsService : IInventoryTransactionsRepository
{
    private sealed record ResolvedItem(
        string ItemCode,
        string Description,
        string? Version,
        decimal Quantity,
        bool BatchManaged,
        bool SerialManaged,
        string? DefaultWarehouse,
        string? ProjectCode,
        string? CostCenter);

    private sealed record ResolvedWarehouse(string Code, bool SapBins, bool BeasBins)
    {
        /// <summary>
        /// A warehouse counts as bin-managed when either bin flag is set; only when both are false
        /// is it treated as having no bins.
        /// </summary>
        public bool BinManaged => SapBins || BeasBins;
    }

    /// <summary>
    /// Keeps each issue request together with its work order and material item code.
    /// </summary>
    private sealed record IssueLine(
        GoodsIssueLineRequestDto Request,
        WorkOrderReservationOwner WorkOrder,
        string MaterialItemCode
    )
    {
    }

    private sealed record LineInput(
        string ItemCode,
        string? ItemDescription,
        string? Version,
        decimal Quantity,
        string? ProjectCode,
        string? CostCenter);

    /// <summary>
    /// AbsEntry is nullable, so a bin can be resolved by its code alone without a numeric entry.
    /// </summary>
    private sealed record ResolvedBin(string Code, int? AbsEntry);

    private sealed partial record ResolvedBatch(int SysNumber, string BatchNumber, string? SerialNumber, string? BeasKey, string? Version = null);

    private sealed partial record NewBatchDates;
}
