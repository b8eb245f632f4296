/*
 * Projects an item-warehouse database row into its DTO as a LINQ expression tree rather than a
 * compiled delegate, so the mapping can be passed to Queryable.Select and a query provider may
 * translate it into the query itself instead of mapping loaded rows in memory. Most fields are
 * copied across unchanged. The warehouse name and inventory unit of measure come from the
 * Warehouse and Item navigations, and Available is computed from the three stock quantities.
 */
using System.Linq.Expressions;
using BeasBusiness.Models.Item.ItemWarehouse;

namespace BeasBusiness.Mappings.Entities.Item.ItemWarehouse;

/// <summary>
/// Holds no state: its single expression is static readonly, built once and shared by every caller,
/// so callers must not need a per-call variation of the mapping.
/// </summary>
internal static class ItemWarehouseMapper
{
    /// <summary>
    /// Navigations use explicit null checks because expression-tree lambdas cannot contain the ?.
    /// operator, and a missing Warehouse or Item gives a null name or unit rather than an
    /// exception. Available treats each null quantity as zero, so it is never null even when all
    /// three sources are. It can also go negative: OnHand 10, IsCommitted 12, OnOrder 0 gives -2,
    /// while OnHand 10, IsCommitted null, OnOrder 5 gives 15. Every other nullable field keeps its
    /// null.
    /// </summary>
    public static readonly Expression<Func<ItemWarehouseDB, ItemWarehouseDto>> FromDbToDto = db => new ItemWarehouseDto
    {
        ItemCode = db.ItemCode,

        WhsCode = db.WhsCode,
        WhsName = db.Warehouse != null ? db.Warehouse.WhsName : null,

        Uom = db.Item != null ? db.Item.InventoryUoMCode : null,

        OnHand = db.OnHand,
        IsCommitted = db.IsCommitted,
        OnOrder = db.OnOrder,
        Available = (db.OnHand ?? 0) - (db.IsCommitted ?? 0) + (db.OnOrder ?? 0),

        MinStock = db.MinStock,
        MaxStock = db.MaxStock,
        MinOrder = db.MinOrder,
        AvgPrice = db.AvgPrice,
        StockValue = db.StockValue,
        Consignment = db.Consignment,
        Counted = db.Counted,
        WasCounted = db.WasCounted,

        Locked = db.Locked,
        Frozen = db.Frozen,
        FreezeDocument = db.FreezeDocument,

        DefaultBinAbs = db.DefaultBinAbs,
        DefaultBinEnforced = db.DefaultBinEnforced,
        ScaleIndicator = db.ScaleIndicator,
        CnJpManufacturer = db.CnJpManufacturer,

        CreatedByUserId = db.CreatedByUserId,
        UpdatedByUserId = db.UpdatedByUserId,
        CreateDate = db.CreateDate,
        UpdateDate = db.UpdateDate,

        InventoryAccount = db.InventoryAccount,
        CostAccount = db.CostAccount,
        TransfersAccount = db.TransfersAccount,
        RevenuesAccount = db.RevenuesAccount,
        VarianceAccount = db.VarianceAccount,
        DecreaseAccount = db.DecreaseAccount,
        IncreaseAccount = db.IncreaseAccount,
        ReturningAccount = db.ReturningAccount,
        ExpensesAccount = db.ExpensesAccount,
        EuRevenuesAccount = db.EuRevenuesAccount,
        EuExpensesAccount = db.EuExpensesAccount,
        ForeignRevenuesAccount = db.ForeignRevenuesAccount,
        ForeignExpensesAccount = db.ForeignExpensesAccount,
        ExemptIncomeAccount = db.ExemptIncomeAccount,
        PriceDifferenceAccount = db.PriceDifferenceAccount,
        ExchangeRateDifferencesAccount = db.ExchangeRateDifferencesAccount,
        BalanceAccount = db.BalanceAccount,
        PurchaseAccount = db.PurchaseAccount,
        PurchaseReturningAccount = db.PurchaseReturningAccount,
        PurchaseOffsetAccount = db.PurchaseOffsetAccount,
        ShippedGoodsAccount = db.ShippedGoodsAccount,
        VatRevenuesAccount = db.VatRevenuesAccount,
        DecreaseGlAccount = db.DecreaseGlAccount,
        IncreaseGlAccount = db.IncreaseGlAccount,
        StockInflationAdjustmentAccount = db.StockInflationAdjustmentAccount,
        StockInflationOffsetAccount = db.StockInflationOffsetAccount,
        WipAccount = db.WipAccount,
        WipVarianceAccount = db.WipVarianceAccount,
        CostInflationAccount = db.CostInflationAccount,
        CostInflationOffsetAccount = db.CostInflationOffsetAccount,
        ExpenseClearingAccount = db.ExpenseClearingAccount,
        ExpenseOffsetAccount = db.ExpenseOffsetAccount,
        ArCreditMemoAccount = db.ArCreditMemoAccount,
        ArCreditMemoForeignAccount = db.ArCreditMemoForeignAccount,
        ArCreditMemoEuAccount = db.ArCreditMemoEuAccount,
        ArCreditMemoExemptAccount = db.ArCreditMemoExemptAccount,
        ApCreditMemoAccount = db.ApCreditMemoAccount,
        ApCreditMemoForeignAccount = db.ApCreditMemoForeignAccount,
        ApCreditMemoEuAccount = db.ApCreditMemoEuAccount,
        RevenuesReturningAccount = db.RevenuesReturningAccount,
        NegativeInventoryAdjustmentAccount = db.NegativeInventoryAdjustmentAccount,
        StockInTransitAccount = db.StockInTransitAccount,
        PurchaseBalanceAccount = db.PurchaseBalanceAccount,
        IncomingCenvatAccount = db.IncomingCenvatAccount,
        OutgoingCenvatAccount = db.OutgoingCenvatAccount,
        WipOffsetAccount = db.WipOffsetAccount,
        StockOffsetAccount = db.StockOffsetAccount,
        FreeOfChargeSalesAccount = db.FreeOfChargeSalesAccount,
        FreeOfChargePurchaseAccount = db.FreeOfChargePurchaseAccount,
    };
}
