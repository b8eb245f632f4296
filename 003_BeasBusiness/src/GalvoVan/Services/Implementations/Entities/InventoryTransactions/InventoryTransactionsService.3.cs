/*
 * Declares part of a private nested record that bundles a resolved line with values kept beside
 * it; the compiler rejects creating one unless every required member is set in the initializer,
 * and init-only members cannot change after creation.
 */
using BeasBusiness.Models.InventoryTransaction;
using BeasBusiness.Services.Repositories.Entities;

namespace BeasBusiness.Services.Implementations.Entities.InventoryTransactions {
    public partial class InventoryTransactionsService : IInventoryTransactionsRepository {

        private sealed partial record ReceivedOrderLine {
            public required ResolvedLine Line { get; init; }
            public required string CardCode { get; init; }
            public required int PurchaseOrderEntry { get; init; }
            public required int PurchaseOrderLine { get; init; }
            public required decimal OrderQuantity { get; init; }
            public required bool NewBatch { get; init; }
            public required DateTime AdmissionDate { get; init; }
            /// <summary>
            /// Optional, so it stays null when the initializer leaves it out.
            /// </summary>
            public DateTime? ExpiryDate { get; init; }
            public string? Project { get; init; }
        }



    }
}
