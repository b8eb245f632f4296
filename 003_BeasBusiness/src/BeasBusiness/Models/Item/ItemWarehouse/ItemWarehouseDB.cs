using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.Warehouse;

namespace BeasBusiness.Models.Item.ItemWarehouse {
    /// <summary>
    /// Rows map onto the OITW table, one per item and warehouse pair, so the composite key
    /// (ItemCode, WhsCode) must stay unique. The column order declared on both key properties
    /// decides the key order that Entity Framework uses, so ItemCode comes first and WhsCode
    /// second. Access is checked through the items permission rather than a separate resource, so
    /// any endpoint that exposes these rows has to apply the items check itself. Quantities and
    /// prices are stored with precision 19 and scale 6, so values with more than six decimal places
    /// are rounded by the provider when saved. Every figure is nullable, which means readers must
    /// treat a missing OnHand or AvgPrice separately from zero. The Y/N flags are single character
    /// strings and may also be null, so comparisons should test for "Y" rather than assume that any
    /// non-null value means true. The G/L account columns are limited to fifteen characters each.
    /// </summary>
    [Table("OITW")]
    [PrimaryKey(nameof(ItemCode), nameof(WhsCode))]
    [NoPermissionResource("Covered by 'items'")]
    internal class ItemWarehouseDB {
        /// <summary>Item code (OITM.ItemCode) of the item this warehouse record belongs to.</summary>
        [Key]
        [Column("ItemCode", Order = 0)]
        [StringLength(50)]
        public required string ItemCode { get; set; }

        /// <summary>
        /// The navigation has no initializer beyond the null-forgiving default, so it stays null
        /// unless the query includes it or the context loads it. Code that reads Item without an
        /// Include on a tracked query can therefore hit a null at run time even though the compiler
        /// allows it. The foreign key reuses the ItemCode key column, which means changing ItemCode
        /// on a tracked row changes both the key and the parent link together.
        /// </summary>
        [ForeignKey(nameof(ItemCode))]
        public virtual ItemDB Item { get; set; } = null!;

        /// <summary>Warehouse code (OWHS.WhsCode) of the warehouse location for this item record.</summary>
        [Key]
        [Column("WhsCode", Order = 1)]
        [StringLength(8)]
        public required string WhsCode { get; set; }

        /// <summary>
        /// Unlike Item, this navigation is marked required, so every object initializer has to
        /// supply a WarehouseDB instance even when only WhsCode is known. Entity Framework does not
        /// enforce this through the C# keyword when it materializes rows, so a query without
        /// Include can still leave it null. Its foreign key shares the WhsCode key column, so the
        /// warehouse and the second key part cannot disagree on a saved row. WhsCode is limited to
        /// eight characters, and a longer code fails validation before it reaches the key.
        /// </summary>
        [ForeignKey(nameof(WhsCode))]
        public required virtual WarehouseDB Warehouse { get; set; }

        /// <summary>Physical on-hand quantity of the item in this warehouse.</summary>
        [Column("OnHand")]
        [Precision(19, 6)]
        public decimal? OnHand { get; set; }

        /// <summary>Quantity of the item committed (reserved) for sales orders yet to be issued.</summary>
        [Column("IsCommited")]
        [Precision(19, 6)]
        public decimal? IsCommitted { get; set; }

        /// <summary>Quantity of the item ordered from suppliers but not yet received into this warehouse.</summary>
        [Column("OnOrder")]
        [Precision(19, 6)]
        public decimal? OnOrder { get; set; }

        /// <summary>Minimum stock level that should be maintained in this warehouse.</summary>
        [Column("MinStock")]
        [Precision(19, 6)]
        public decimal? MinStock { get; set; }

        /// <summary>Maximum stock level that should not be exceeded in this warehouse.</summary>
        [Column("MaxStock")]
        [Precision(19, 6)]
        public decimal? MaxStock { get; set; }

        /// <summary>Minimum purchase order quantity when replenishing this warehouse.</summary>
        [Column("MinOrder")]
        [Precision(19, 6)]
        public decimal? MinOrder { get; set; }

        /// <summary>Cost or average weighted cost per unit of the item in this warehouse.</summary>
        [Column("AvgPrice")]
        [Precision(19, 6)]
        public decimal? AvgPrice { get; set; }

        /// <summary>Total value of the stock currently in the warehouse (cost × OnHand).</summary>
        [Column("StockValue")]
        [Precision(19, 6)]
        public decimal? StockValue { get; set; }

        /// <summary>Quantity of the item stored in this warehouse on consignment from a supplier.</summary>
        [Column("Consig")]
        [Precision(19, 6)]
        public decimal? Consignment { get; set; }

        /// <summary>Physical count quantity entered for this warehouse during the last inventory count.</summary>
        [Column("Counted")]
        [Precision(19, 6)]
        public decimal? Counted { get; set; }

        /// <summary>Indicates whether this item was included in the last inventory count (Y/N).</summary>
        [Column("WasCounted")]
        [StringLength(1)]
        public string? WasCounted { get; set; }

        /// <summary>Indicates whether this item is locked in this warehouse and cannot be received or issued (Y/N).</summary>
        [Column("Locked")]
        [StringLength(1)]
        public string? Locked { get; set; }

        /// <summary>Indicates whether this item is frozen in this warehouse, preventing stock transactions until unfrozen (Y/N).</summary>
        [Column("Freezed")]
        [StringLength(1)]
        public string? Frozen { get; set; }

        /// <summary>Document number of the inventory freeze that is currently blocking transactions for this warehouse item.</summary>
        [Column("FreezeDoc")]
        public int? FreezeDocument { get; set; }

        /// <summary>Default storage bin location (AbsEntry in OBIN) for picking this item in this warehouse.</summary>
        [Column("DftBinAbs")]
        public int? DefaultBinAbs { get; set; }

        /// <summary>Indicates whether the default bin must always be used when storing or picking this item (Y/N).</summary>
        [Column("DftBinEnfd")]
        [StringLength(1)]
        public string? DefaultBinEnforced { get; set; }

        /// <summary>Indicates whether this item requires weighing on a scale before it can be issued, transferred, returned, or counted (Y/N).</summary>
        [Column("IndEscala")]
        [StringLength(1)]
        public string? ScaleIndicator { get; set; }

        /// <summary>CNPJ or CPF of the authorized manufacturer importing this item.</summary>
        [Column("CNJPMan")]
        [StringLength(14)]
        public string? CnJpManufacturer { get; set; }

        /// <summary>Identifier of the user who created this item–warehouse record.</summary>
        [Column("UserSign")]
        public short? CreatedByUserId { get; set; }

        /// <summary>Identifier of the user who last updated this item–warehouse record, if any.</summary>
        [Column("userSign2")]
        public short? UpdatedByUserId { get; set; }

        /// <summary>Date and time when this item–warehouse record was created.</summary>
        [Column("createDate")]
        public DateTime? CreateDate { get; set; }

        /// <summary>Date and time when this item–warehouse record was last updated, if any.</summary>
        [Column("updateDate")]
        public DateTime? UpdateDate { get; set; }

        /// <summary>G/L account number used when the item is sold from this warehouse.</summary>
        [Column("BalInvntAc")]
        [StringLength(15)]
        public string? InventoryAccount { get; set; }

        /// <summary>G/L account number used to record cost when the item is sold or issued from this warehouse.</summary>
        [Column("SaleCostAc")]
        [StringLength(15)]
        public string? CostAccount { get; set; }

        /// <summary>G/L account number used when the item is transferred into this warehouse.</summary>
        [Column("TransferAc")]
        [StringLength(15)]
        public string? TransfersAccount { get; set; }

        /// <summary>G/L account number used to record revenues from sales of this item in this warehouse.</summary>
        [Column("RevenuesAc")]
        [StringLength(15)]
        public string? RevenuesAccount { get; set; }

        /// <summary>G/L account number used to record inventory variances for this item in this warehouse.</summary>
        [Column("VarianceAc")]
        [StringLength(15)]
        public string? VarianceAccount { get; set; }

        /// <summary>G/L account number used when inventory value for this item decreases in this warehouse.</summary>
        [Column("DecreasAc")]
        [StringLength(15)]
        public string? DecreaseAccount { get; set; }

        /// <summary>G/L account number used when inventory value for this item increases in this warehouse.</summary>
        [Column("IncreasAc")]
        [StringLength(15)]
        public string? IncreaseAccount { get; set; }

        /// <summary>G/L account number used when this item is returned from this warehouse.</summary>
        [Column("ReturnAc")]
        [StringLength(15)]
        public string? ReturningAccount { get; set; }

        /// <summary>G/L account number used to record expenses from sales of this item in this warehouse.</summary>
        [Column("ExpensesAc")]
        [StringLength(15)]
        public string? ExpensesAccount { get; set; }

        /// <summary>G/L account number used to record revenues from sales of this item to EU countries.</summary>
        [Column("EURevenuAc")]
        [StringLength(15)]
        public string? EuRevenuesAccount { get; set; }

        /// <summary>G/L account number used to record expenses from sales of this item to EU countries.</summary>
        [Column("EUExpensAc")]
        [StringLength(15)]
        public string? EuExpensesAccount { get; set; }

        /// <summary>G/L account number used to record revenues from sales of this item to foreign countries.</summary>
        [Column("FrRevenuAc")]
        [StringLength(15)]
        public string? ForeignRevenuesAccount { get; set; }

        /// <summary>G/L account number used to record expenses from sales of this item to foreign countries.</summary>
        [Column("FrExpensAc")]
        [StringLength(15)]
        public string? ForeignExpensesAccount { get; set; }

        /// <summary>G/L account number for exempt-from-tax incomings from sales of this item in this warehouse.</summary>
        [Column("ExmptIncom")]
        [StringLength(15)]
        public string? ExemptIncomeAccount { get; set; }

        /// <summary>G/L account number used to record the price difference for the item in this warehouse.</summary>
        [Column("PriceDifAc")]
        [StringLength(15)]
        public string? PriceDifferenceAccount { get; set; }

        /// <summary>G/L account number used to record exchange rate differences for the item in this warehouse.</summary>
        [Column("ExchangeAc")]
        [StringLength(15)]
        public string? ExchangeRateDifferencesAccount { get; set; }

        /// <summary>G/L account number used to record stock quantities reported in reporting currencies, e.g. IFRS.</summary>
        [Column("BalanceAcc")]
        [StringLength(15)]
        public string? BalanceAccount { get; set; }

        /// <summary>G/L account number used to record purchase of this item to this warehouse.</summary>
        [Column("PurchaseAc")]
        [StringLength(15)]
        public string? PurchaseAccount { get; set; }

        /// <summary>G/L account number used to record return of this item to vendors from this warehouse.</summary>
        [Column("PAReturnAc")]
        [StringLength(15)]
        public string? PurchaseReturningAccount { get; set; }

        /// <summary>G/L account number used to record recognition of purchasing expenses for this item in this warehouse.</summary>
        [Column("PurchOfsAc")]
        [StringLength(15)]
        public string? PurchaseOffsetAccount { get; set; }

        /// <summary>G/L account number used to record during return of non invetorial goods to this warehouse.</summary>
        [Column("ShpdGdsAct")]
        [StringLength(15)]
        public string? ShippedGoodsAccount { get; set; }

        /// <summary>G/L account number used to recognize VAT revenues for this item in this warehouse.</summary>
        [Column("VatRevAct")]
        [StringLength(15)]
        public string? VatRevenuesAccount { get; set; }

        /// <summary>G/L account number used when this item is issued from this warehouse.</summary>
        [Column("DecresGlAc")]
        [StringLength(15)]
        public string? DecreaseGlAccount { get; set; }

        /// <summary>G/L account number used to receipt this item to the inventory in this warehouse.</summary>
        [Column("IncresGlAc")]
        [StringLength(15)]
        public string? IncreaseGlAccount { get; set; }

        /// <summary>G/L account number used to record stock inflation adjustments for this item in this warehouse.</summary>
        [Column("StokRvlAct")]
        [StringLength(15)]
        public string? StockInflationAdjustmentAccount { get; set; }

        /// <summary>G/L account number used to record offsets of stock inflation adjustments for this item in this warehouse.</summary>
        [Column("StkOffsAct")]
        [StringLength(15)]
        public string? StockInflationOffsetAccount { get; set; }

        /// <summary>G/L account number used to record goods issued to work in progress for this item in this warehouse.</summary>
        [Column("WipAcct")]
        [StringLength(15)]
        public string? WipAccount { get; set; }

        /// <summary>G/L account number used to record variances of goods issued to work in progress for this item in this warehouse.</summary>
        [Column("WipVarAcct")]
        [StringLength(15)]
        public string? WipVarianceAccount { get; set; }

        /// <summary>G/L account number used to record cost inflation adjustments for this item in this warehouse.</summary>
        [Column("CostRvlAct")]
        [StringLength(15)]
        public string? CostInflationAccount { get; set; }

        /// <summary>G/L account number used to record offsets of cost inflation adjustments for this item in this warehouse.</summary>
        [Column("CstOffsAct")]
        [StringLength(15)]
        public string? CostInflationOffsetAccount { get; set; }

        /// <summary>G/L account number used to clear expenses during purchasing this item to this warehouse.</summary>
        [Column("ExpClrAct")]
        [StringLength(15)]
        public string? ExpenseClearingAccount { get; set; }

        /// <summary>G/L account number used to add expenses to offset other expenses while purchasing this item to this warehouse.</summary>
        [Column("ExpOfstAct")]
        [StringLength(15)]
        public string? ExpenseOffsetAccount { get; set; }

        /// <summary>G/L account number used for A/R credit memo in this warehouse for this item.</summary>
        [Column("ARCMAct")]
        [StringLength(15)]
        public string? ArCreditMemoAccount { get; set; }

        /// <summary>G/L account number used for foreign A/R credit memo in this warehouse for this item.</summary>
        [Column("ARCMFrnAct")]
        [StringLength(15)]
        public string? ArCreditMemoForeignAccount { get; set; }

        /// <summary>G/L account number used for A/R credit memo in EU (intra-community) for this item from this warehouse.</summary>
        [Column("ARCMEUAct")]
        [StringLength(15)]
        public string? ArCreditMemoEuAccount { get; set; }

        /// <summary>G/L account number used for A/R credit memo for exempt-from-tax sales in this warehouse for this item.</summary>
        [Column("ARCMExpAct")]
        [StringLength(15)]
        public string? ArCreditMemoExemptAccount { get; set; }

        /// <summary>G/L account number used for A/P credit memo in this warehouse for this item.</summary>
        [Column("APCMAct")]
        [StringLength(15)]
        public string? ApCreditMemoAccount { get; set; }

        /// <summary>G/L account number used for foreign A/P credit memo in this warehouse for this item.</summary>
        [Column("APCMFrnAct")]
        [StringLength(15)]
        public string? ApCreditMemoForeignAccount { get; set; }

        /// <summary>G/L account number used for A/P credit memo in EU (intra-community) for this item in this warehouse.</summary>
        [Column("APCMEUAct")]
        [StringLength(15)]
        public string? ApCreditMemoEuAccount { get; set; }

        /// <summary>G/L account number used for returning sales revenue of this item to this warehouse.</summary>
        [Column("RevRetAct")]
        [StringLength(15)]
        public string? RevenuesReturningAccount { get; set; }

        /// <summary>G/L account number used to record negative inventory adjustments for this item in this warehouse.</summary>
        [Column("NegStckAct")]
        [StringLength(15)]
        public string? NegativeInventoryAdjustmentAccount { get; set; }

        /// <summary>G/L account number used to record the stock in transition value for this item from this warehouse.</summary>
        [Column("StkInTnAct")]
        [StringLength(15)]
        public string? StockInTransitAccount { get; set; }

        /// <summary>G/L account number for offsetting stock values when non-A/P receipt or A/R invoice is posted for this item.</summary>
        [Column("PurBalAct")]
        [StringLength(15)]
        public string? PurchaseBalanceAccount { get; set; }

        /// <summary>G/L account number used to record the Incoming CENVAT (excise tax) of purchasing this item to this warehouse.</summary>
        [Column("WhICenAct")]
        [StringLength(15)]
        public string? IncomingCenvatAccount { get; set; }

        /// <summary>G/L account number used to record CENVAT (excise tax) of selling this item from this warehouse.</summary>
        [Column("WhOCenAct")]
        [StringLength(15)]
        public string? OutgoingCenvatAccount { get; set; }

        /// <summary>G/L account number for offsetting WIP costs when goods are issued or received for this item in this warehouse.</summary>
        [Column("WipOffset")]
        [StringLength(15)]
        public string? WipOffsetAccount { get; set; }

        /// <summary>G/L account number for offsetting stock values when the item is received into or issued from the stock of this warehouse.</summary>
        [Column("StockOffst")]
        [StringLength(15)]
        public string? StockOffsetAccount { get; set; }

        /// <summary>G/L account number for free-of-charge sales of this item from this warehouse.</summary>
        [Column("FreeChrgSA")]
        [StringLength(15)]
        public string? FreeOfChargeSalesAccount { get; set; }

        /// <summary>G/L account number for free-of-charge purchases of this item into this warehouse.</summary>
        [Column("FreeChrgPU")]
        [StringLength(15)]
        public string? FreeOfChargePurchaseAccount { get; set; }
    }
}
