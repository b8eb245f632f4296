using BeasBusiness.Models.InventoryTransaction;
using BeasBusiness.Models.Reservation;
using BeasBusiness.Services.Repositories.Entities;

namespace BeasBusiness.Services.Implementations.Entities.InventoryTransactions;

public partial class InventoryTransactionsService : IInventoryTransactionsRepository
{


    /// <summary>
    /// Keeps each issue request together with its work order and material item code.
    /// </summary>


    /// <summary>
    /// AbsEntry is nullable, so a bin can be resolved by its code alone without a numeric entry.
    /// </summary>

    private sealed partial record ResolvedBatch(int SysNumber, string BatchNumber, string? SerialNumber, string? BeasKey, string? Version = null);

    private sealed partial record NewBatchDates;
}
