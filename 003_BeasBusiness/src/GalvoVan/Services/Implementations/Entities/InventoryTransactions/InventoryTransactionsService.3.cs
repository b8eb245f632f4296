using BeasBusiness.Models.InventoryTransaction;
using BeasBusiness.Services.Repositories.Entities;

namespace BeasBusiness.Services.Implementations.Entities.InventoryTransactions {
    public partial class InventoryTransactionsService : IInventoryTransactionsRepository {

        private sealed partial record ReceivedOrderLine {
            /// <summary>
            /// Every member except ExpiryDate and Project must be set when the record is created.
            /// </summary>
            public required ResolvedLine Line { get; init; }
            public required string CardCode { get; init; }
            public required int PurchaseOrderEntry { get; init; }
            public required int PurchaseOrderLine { get; init; }
            public required decimal OrderQuantity { get; init; }
            public required bool NewBatch { get; init; }
            public required DateTime AdmissionDate { get; init; }
            public DateTime? ExpiryDate { get; init; }
            public string? Project { get; init; }
        }

        /// <summary>
        /// Line numbers sit in hash sets, so adding a line twice keeps one entry.
        /// </summary>
        private sealed record QcOrderOutcome(
            List<string> ChargeIds,
            List<InventoryTransactionQcOrderErrorDto> Errors,
            HashSet<int> LinesUnderInspection,
            HashSet<int> LinesDecidedByClosedOrder);

        private sealed record ResolvedTransferLine(
            ResolvedLine Source,
            ResolvedWarehouse ToWarehouse,
            ResolvedBin ToBin);

        /// <summary>
        /// Holds either a resolved warehouse and bin for a transfer or the result to return
        /// instead.
        /// </summary>
        private sealed record TargetResolution(
            InventoryTransactionResultDto? Refusal,
            string WarehouseCode,
            string BinCode,
            int? BinAbsEntry,
            bool BeasBin) {

            /// <summary>
            /// A refusal carries no target: both codes are empty, BinAbsEntry is null and
            /// BeasBin is false, so read the other fields only when Refusal is null.
            /// </summary>
            public static TargetResolution From(InventoryTransactionResultDto refusal) =>
                new(refusal, "", "", null, false);
        }
    }
}
