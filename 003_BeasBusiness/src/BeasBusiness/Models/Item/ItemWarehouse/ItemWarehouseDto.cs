using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace BeasBusiness.Models.Item.ItemWarehouse {
    public class ItemWarehouseDto {
        /// <summary>Item code (OITM.ItemCode) of the item this warehouse record belongs to.</summary>
        public required string ItemCode { get; set; }

        /// <summary>Warehouse code (OWHS.WhsCode) of the warehouse location for this item record.</summary>
        public required string WhsCode { get; set; }

        /// <summary>Warehouse name (OWHS.WhsName) of <see cref="WhsCode"/>.</summary>
        public string? WhsName { get; set; }

        /// <summary>Inventory unit of measure of the parent item.</summary>
        public string? Uom { get; set; }

        /// <summary>Physical on-hand quantity of the item in this warehouse.</summary>
        public decimal? OnHand { get; set; }

        /// <summary>Quantity of the item committed (reserved) for sales orders yet to be issued.</summary>
        public decimal? IsCommitted { get; set; }

        /// <summary>Quantity of the item ordered from suppliers but not yet received into this warehouse.</summary>
        public decimal? OnOrder { get; set; }

        /// <summary>Available quantity of the item in this warehouse.</summary>
        public decimal? Available { get; set; }

        /// <summary>Minimum stock level that should be maintained in this warehouse.</summary>
        public decimal? MinStock { get; set; }

        /// <summary>Maximum stock level that should not be exceeded in this warehouse.</summary>
        public decimal? MaxStock { get; set; }

        /// <summary>Minimum purchase order quantity when replenishing this warehouse.</summary>
        public decimal? MinOrder { get; set; }

        /// <summary>Cost or average weighted cost per unit of the item in this warehouse.</summary>
        public decimal? AvgPrice { get; set; }

        /// <summary>Total value of the stock currently in the warehouse (cost × OnHand).</summary>
        public decimal? StockValue { get; set; }

        /// <summary>Quantity of the item stored in this warehouse on consignment from a supplier.</summary>
        public decimal? Consignment { get; set; }

        /// <summary>Physical count quantity entered for this warehouse during the last inventory count.</summary>
        public decimal? Counted { get; set; }

        /// <summary>Indicates whether this item was included in the last inventory count (Y/N).</summary>
        public string? WasCounted { get; set; }

        /// <summary>Indicates whether this item is locked in this warehouse and cannot be received or issued (Y/N).</summary>
        public string? Locked { get; set; }

        /// <summary>Indicates whether this item is frozen in this warehouse, preventing stock transactions until unfrozen (Y/N).</summary>
        public string? Frozen { get; set; }

        /// <summary>Document number of the inventory freeze that is currently blocking transactions for this warehouse item.</summary>
        public int? FreezeDocument { get; set; }

        /// <summary>Default storage bin location (AbsEntry in OBIN) for picking this item in this warehouse.</summary>
        public int? DefaultBinAbs { get; set; }

        /// <summary>Indicates whether the default bin must always be used when storing or picking this item (Y/N).</summary>
        public string? DefaultBinEnforced { get; set; }

        /// <summary>Indicates whether this item requires weighing on a scale before it can be issued, transferred, returned, or counted (Y/N).</summary>
        public string? ScaleIndicator { get; set; }

        /// <summary>CNPJ or CPF of the authorized manufacturer importing this item.</summary>
        public string? CnJpManufacturer { get; set; }

        /// <summary>Identifier of the user who created this item–warehouse record.</summary>
        public short? CreatedByUserId { get; set; }

        /// <summary>Identifier of the user who last updated this item–warehouse record, if any.</summary>
        public short? UpdatedByUserId { get; set; }

        /// <summary>Date and time when this item–warehouse record was created.</summary>
        public DateTime? CreateDate { get; set; }

        /// <summary>Date and time when this item–warehouse record was last updated, if any.</summary>
        public DateTime? UpdateDate { get; set; }

        /// <summary>G/L account number used when the item is sold from this warehouse.</summary>
        public string? InventoryAccount { get; set; }

        /// <summary>G/L account number used to record cost when the item is sold or issued from this warehouse.</summary>
        public string? CostAccount { get; set; }

        /// <summary>G/L account number used when the item is transferred into this warehouse.</summary>
        public string? TransfersAccount { get; set; }

        /// <summary>G/L account number used to record revenues from sales of this item in this warehouse.</summary>
        public string? RevenuesAccount { get; set; }

        /// <summary>G/L account number used to record inventory variances for this item in this warehouse.</summary>
        public string? VarianceAccount { get; set; }

        /// <summary>G/L account number used when inventory value for this item decreases in this warehouse.</summary>
        public string? DecreaseAccount { get; set; }

        /// <summary>G/L account number used when inventory value for this item increases in this warehouse.</summary>
        public string? IncreaseAccount { get; set; }

        /// <summary>G/L account number used when this item is returned from this warehouse.</summary>
        public string? ReturningAccount { get; set; }

        /// <summary>G/L account number used to record expenses from sales of this item in this warehouse.</summary>
        public string? ExpensesAccount { get; set; }

        /// <summary>G/L account number used to record revenues from sales of this item to EU countries.</summary>
        public string? EuRevenuesAccount { get; set; }

        /// <summary>G/L account number used to record expenses from sales of this item to EU countries.</summary>
        public string? EuExpensesAccount { get; set; }

        /// <summary>G/L account number used to record revenues from sales of this item to foreign countries.</summary>
        public string? ForeignRevenuesAccount { get; set; }

        /// <summary>G/L account number used to record expenses from sales of this item to foreign countries.</summary>
        public string? ForeignExpensesAccount { get; set; }

        /// <summary>G/L account number for exempt-from-tax incomings from sales of this item in this warehouse.</summary>
        public string? ExemptIncomeAccount { get; set; }

        /// <summary>G/L account number used to record the price difference for the item in this warehouse.</summary>
        public string? PriceDifferenceAccount { get; set; }

        /// <summary>G/L account number used to record exchange rate differences for the item in this warehouse.</summary>
        public string? ExchangeRateDifferencesAccount { get; set; }

        /// <summary>G/L account number used to record stock quantities reported in reporting currencies, e.g. IFRS.</summary>
        public string? BalanceAccount { get; set; }

        /// <summary>G/L account number used to record purchase of this item to this warehouse.</summary>
        public string? PurchaseAccount { get; set; }

        /// <summary>G/L account number used to record return of this item to vendors from this warehouse.</summary>
        public string? PurchaseReturningAccount { get; set; }

        /// <summary>G/L account number used to record recognition of purchasing expenses for this item in this warehouse.</summary>
        public string? PurchaseOffsetAccount { get; set; }

        /// <summary>G/L account number used to record during return of non invetorial goods to this warehouse.</summary>
        public string? ShippedGoodsAccount { get; set; }

        /// <summary>G/L account number used to recognize VAT revenues for this item in this warehouse.</summary>
        public string? VatRevenuesAccount { get; set; }

        /// <summary>G/L account number used when this item is issued from this warehouse.</summary>
        public string? DecreaseGlAccount { get; set; }

        /// <summary>G/L account number used to receipt this item to the inventory in this warehouse.</summary>
        public string? IncreaseGlAccount { get; set; }

        /// <summary>G/L account number used to record stock inflation adjustments for this item in this warehouse.</summary>
        public string? StockInflationAdjustmentAccount { get; set; }

        /// <summary>G/L account number used to record offsets of stock inflation adjustments for this item in this warehouse.</summary>
        public string? StockInflationOffsetAccount { get; set; }

        /// <summary>G/L account number used to record goods issued to work in progress for this item in this warehouse.</summary>
        public string? WipAccount { get; set; }

        /// <summary>G/L account number used to record variances of goods issued to work in progress for this item in this warehouse.</summary>
        public string? WipVarianceAccount { get; set; }

        /// <summary>G/L account number used to record cost inflation adjustments for this item in this warehouse.</summary>
        public string? CostInflationAccount { get; set; }

        /// <summary>G/L account number used to record offsets of cost inflation adjustments for this item in this warehouse.</summary>
        public string? CostInflationOffsetAccount { get; set; }

        /// <summary>G/L account number used to clear expenses during purchasing this item to this warehouse.</summary>
        public string? ExpenseClearingAccount { get; set; }

        /// <summary>G/L account number used to add expenses to offset other expenses while purchasing this item to this warehouse.</summary>
        public string? ExpenseOffsetAccount { get; set; }

        /// <summary>G/L account number used for A/R credit memo in this warehouse for this item.</summary>
        public string? ArCreditMemoAccount { get; set; }

        /// <summary>G/L account number used for foreign A/R credit memo in this warehouse for this item.</summary>
        public string? ArCreditMemoForeignAccount { get; set; }

        /// <summary>G/L account number used for A/R credit memo in EU (intra-community) for this item from this warehouse.</summary>
        public string? ArCreditMemoEuAccount { get; set; }

        /// <summary>G/L account number used for A/R credit memo for exempt-from-tax sales in this warehouse for this item.</summary>
        public string? ArCreditMemoExemptAccount { get; set; }

        /// <summary>G/L account number used for A/P credit memo in this warehouse for this item.</summary>
        public string? ApCreditMemoAccount { get; set; }

        /// <summary>G/L account number used for foreign A/P credit memo in this warehouse for this item.</summary>
        public string? ApCreditMemoForeignAccount { get; set; }

        /// <summary>G/L account number used for A/P credit memo in EU (intra-community) for this item in this warehouse.</summary>
        public string? ApCreditMemoEuAccount { get; set; }

        /// <summary>G/L account number used for returning sales revenue of this item to this warehouse.</summary>
        public string? RevenuesReturningAccount { get; set; }

        /// <summary>G/L account number used to record negative inventory adjustments for this item in this warehouse.</summary>
        public string? NegativeInventoryAdjustmentAccount { get; set; }

        /// <summary>G/L account number used to record the stock in transition value for this item from this warehouse.</summary>
        public string? StockInTransitAccount { get; set; }

        /// <summary>G/L account number for offsetting stock values when non-A/P receipt or A/R invoice is posted for this item.</summary>
        public string? PurchaseBalanceAccount { get; set; }

        /// <summary>G/L account number used to record the Incoming CENVAT (excise tax) of purchasing this item to this warehouse.</summary>
        public string? IncomingCenvatAccount { get; set; }

        /// <summary>G/L account number used to record CENVAT (excise tax) of selling this item from this warehouse.</summary>
        public string? OutgoingCenvatAccount { get; set; }

        /// <summary>G/L account number for offsetting WIP costs when goods are issued or received for this item in this warehouse.</summary>
        public string? WipOffsetAccount { get; set; }

        /// <summary>G/L account number for offsetting stock values when the item is received into or issued from the stock of this warehouse.</summary>
        public string? StockOffsetAccount { get; set; }

        /// <summary>G/L account number for free-of-charge sales of this item from this warehouse.</summary>
        public string? FreeOfChargeSalesAccount { get; set; }

        /// <summary>G/L account number for free-of-charge purchases of this item into this warehouse.</summary>
        public string? FreeOfChargePurchaseAccount { get; set; }
    }
}
