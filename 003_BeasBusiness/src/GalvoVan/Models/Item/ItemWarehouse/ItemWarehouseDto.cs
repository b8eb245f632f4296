/*
 * Carries one item's stock and account settings for one warehouse out of the service. It repeats
 * the scalar columns of ItemWarehouseDB under the same names and types and drops the navigations
 * to item and warehouse. It also adds WhsName, Uom and Available, which have no column on the
 * entity.
 */
namespace BeasBusiness.Models.Item.ItemWarehouse
{
    public class ItemWarehouseDto
    {
        /// <summary>
        /// Only ItemCode and WhsCode are required, so every instance names its item and warehouse
        /// while every other member may stay null.
        /// </summary>
        public required string ItemCode { get; set; }

        public required string WhsCode { get; set; }

        /// <summary>
        /// WhsName and Uom are not stored in OITW, so whatever fills this DTO must take them from
        /// elsewhere. If left unset, they are null.
        /// </summary>
        public string? WhsName { get; set; }

        public string? Uom { get; set; }

        /// <summary>
        /// Quantities stay nullable decimals as on the entity, so an absent stock figure stays null
        /// rather than zero.
        /// </summary>
        public decimal? OnHand { get; set; }

        public decimal? IsCommitted { get; set; }

        public decimal? OnOrder { get; set; }

        /// <summary>
        /// Available has no entity column. Its value is whatever the code filling this DTO assigns,
        /// and it stays null if none is set.
        /// </summary>
        public decimal? Available { get; set; }

        public decimal? MinStock { get; set; }

        public decimal? MaxStock { get; set; }

        public decimal? MinOrder { get; set; }

        public decimal? AvgPrice { get; set; }

        public decimal? StockValue { get; set; }

        public decimal? Consignment { get; set; }

        public decimal? Counted { get; set; }

        /// <summary>
        /// The one-character flag codes stay strings here, unchanged in type from the entity.
        /// </summary>
        public string? WasCounted { get; set; }

        public string? Locked { get; set; }

        public string? Frozen { get; set; }

        public int? FreezeDocument { get; set; }

        public int? DefaultBinAbs { get; set; }

        public string? DefaultBinEnforced { get; set; }

        public string? ScaleIndicator { get; set; }

        public string? CnJpManufacturer { get; set; }

        /// <summary>
        /// CreatedByUserId and UpdatedByUserId carry numeric ids only; no user name comes with
        /// them.
        /// </summary>
        public short? CreatedByUserId { get; set; }

        public short? UpdatedByUserId { get; set; }

        public DateTime? CreateDate { get; set; }

        public DateTime? UpdateDate { get; set; }

        /// <summary>
        /// The account members mirror the entity's 15-character account codes, but the DTO itself
        /// sets no length limit on them.
        /// </summary>
        public string? InventoryAccount { get; set; }

        public string? CostAccount { get; set; }

        public string? TransfersAccount { get; set; }

        public string? RevenuesAccount { get; set; }

        public string? VarianceAccount { get; set; }

        public string? DecreaseAccount { get; set; }

        public string? IncreaseAccount { get; set; }

        public string? ReturningAccount { get; set; }

        public string? ExpensesAccount { get; set; }

        public string? EuRevenuesAccount { get; set; }

        public string? EuExpensesAccount { get; set; }

        public string? ForeignRevenuesAccount { get; set; }

        public string? ForeignExpensesAccount { get; set; }

        public string? ExemptIncomeAccount { get; set; }

        public string? PriceDifferenceAccount { get; set; }

        public string? ExchangeRateDifferencesAccount { get; set; }

        public string? BalanceAccount { get; set; }

        public string? PurchaseAccount { get; set; }

        public string? PurchaseReturningAccount { get; set; }

        public string? PurchaseOffsetAccount { get; set; }

        public string? ShippedGoodsAccount { get; set; }

        public string? VatRevenuesAccount { get; set; }

        public string? DecreaseGlAccount { get; set; }

        public string? IncreaseGlAccount { get; set; }

        public string? StockInflationAdjustmentAccount { get; set; }

        public string? StockInflationOffsetAccount { get; set; }

        public string? WipAccount { get; set; }

        public string? WipVarianceAccount { get; set; }

        public string? CostInflationAccount { get; set; }

        public string? CostInflationOffsetAccount { get; set; }

        public string? ExpenseClearingAccount { get; set; }

        public string? ExpenseOffsetAccount { get; set; }

        public string? ArCreditMemoAccount { get; set; }

        public string? ArCreditMemoForeignAccount { get; set; }

        public string? ArCreditMemoEuAccount { get; set; }

        public string? ArCreditMemoExemptAccount { get; set; }

        public string? ApCreditMemoAccount { get; set; }

        public string? ApCreditMemoForeignAccount { get; set; }

        public string? ApCreditMemoEuAccount { get; set; }

        public string? RevenuesReturningAccount { get; set; }

        public string? NegativeInventoryAdjustmentAccount { get; set; }

        public string? StockInTransitAccount { get; set; }

        public string? PurchaseBalanceAccount { get; set; }

        public string? IncomingCenvatAccount { get; set; }

        public string? OutgoingCenvatAccount { get; set; }

        public string? WipOffsetAccount { get; set; }

        public string? StockOffsetAccount { get; set; }

        public string? FreeOfChargeSalesAccount { get; set; }

        /// <summary>
        /// This is the last account member. ItemWarehouseDB ends with the same property, so the two
        /// lists run in the same order.
        /// </summary>
        public string? FreeOfChargePurchaseAccount { get; set; }
    }
}
