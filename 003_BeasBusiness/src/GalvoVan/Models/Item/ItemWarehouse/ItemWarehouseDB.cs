/*
 * Maps the OITW table, one row per item-and-warehouse pair, to an entity linked to both the item
 * and the warehouse through its two key columns. Each row carries stock quantities and valuation
 * as decimals, single-character flags for counting, locking and freezing, bin defaults, creating
 * and updating user and dates, and a long run of 15-character account codes. Property names are
 * spelled out, while each Column attribute keeps the table's short column name.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.Warehouse;
using Microsoft.EntityFrameworkCore;
using Microsoft.OData.ModelBuilder;

namespace BeasBusiness.Models.Item.ItemWarehouse
{
    [Table("OITW")]
    [PrimaryKey(nameof(ItemWarehouseDB.ItemCode), nameof(ItemWarehouseDB.WhsCode))]
    [NoPermissionResource("Covered by 'items'")]
    internal class ItemWarehouseDB
    {
        [Key]
        [Column("ItemCode", Order = 0)]
        [StringLength(50)]
        public required string ItemCode { get; set; }

        /// <summary>
        /// ForeignKey names ItemCode as the column joining this row to its ItemDB, so the key
        /// property doubles as the foreign key.
        /// </summary>
        [ForeignKey(nameof(ItemCode))]
        public virtual ItemDB Item { get; set; }

        [Key]
        [Column("WhsCode", Order = 1)]
        [StringLength(8)]
        public required string WhsCode { get; set; }

        /// <summary>
        /// Warehouse is marked required, so code that builds an ItemWarehouseDB with an object
        /// initializer must supply a WarehouseDB along with WhsCode.
        /// </summary>
        [ForeignKey(nameof(WhsCode))]
        public virtual required WarehouseDB Warehouse { get; set; }

        /// <summary>
        /// Quantities and values use decimal(19,6), which allows up to 13 digits before the point
        /// and 6 after. For example, 1234.5 is stored as 1234.500000, and a seventh decimal place
        /// lies beyond the column's scale.
        /// </summary>
        [Column("OnHand")] [Precision(19, 6)] public decimal? OnHand { get; set; }

        /// <summary>
        /// The column name IsCommited stays as spelled in the table. The property may be renamed,
        /// but the Column string must match the table.
        /// </summary>
        [Column("IsCommited")]
        [Precision(19, 6)]
        public decimal? IsCommitted { get; set; }

        [Column("OnOrder")] [Precision(19, 6)] public decimal? OnOrder { get; set; }

        [Column("MinStock")]
        [Precision(19, 6)]
        public decimal? MinStock { get; set; }

        [Column("MaxStock")]
        [Precision(19, 6)]
        public decimal? MaxStock { get; set; }

        [Column("MinOrder")]
        [Precision(19, 6)]
        public decimal? MinOrder { get; set; }

        [Column("AvgPrice")]
        [Precision(19, 6)]
        public decimal? AvgPrice { get; set; }

        [Column("StockValue")]
        [Precision(19, 6)]
        public decimal? StockValue { get; set; }

        [Column("Consig")] [Precision(19, 6)] public decimal? Consignment { get; set; }

        [Column("Counted")] [Precision(19, 6)] public decimal? Counted { get; set; }

        /// <summary>
        /// WasCounted, Locked, Frozen, DefaultBinEnforced and ScaleIndicator hold one-character
        /// codes as strings, not booleans, so any yes/no meaning is left to the code that reads
        /// them.
        /// </summary>
        [Column("WasCounted")]
        [StringLength(1)]
        public string? WasCounted { get; set; }

        [Column("Locked")]
        [StringLength(1)]
        public string? Locked { get; set; }

        /// <summary>
        /// Column Freezed is read into Frozen. As with IsCommited, the Column string, not the
        /// property name, ties the property to the table.
        /// </summary>
        [Column("Freezed")]
        [StringLength(1)]
        public string? Frozen { get; set; }

        [Column("FreezeDoc")] public int? FreezeDocument { get; set; }

        /// <summary>
        /// DefaultBinAbs is an integer held as a plain value, and no navigation property is
        /// declared for it.
        /// </summary>
        [Column("DftBinAbs")] public int? DefaultBinAbs { get; set; }

        [Column("DftBinEnfd")]
        [StringLength(1)]
        public string? DefaultBinEnforced { get; set; }

        [Column("IndEscala")]
        [StringLength(1)]
        public string? ScaleIndicator { get; set; }

        /// <summary>
        /// CnJpManufacturer allows 14 characters, one fewer than the account columns below.
        /// </summary>
        [Column("CNJPMan")]
        [StringLength(14)]
        public string? CnJpManufacturer { get; set; }

        /// <summary>
        /// UserSign and userSign2 are read as short, which limits their values to -32768 through
        /// 32767. The two column names differ in case exactly as written.
        /// </summary>
        [Column("UserSign")] public short? CreatedByUserId { get; set; }

        [Column("userSign2")] public short? UpdatedByUserId { get; set; }

        /// <summary>
        /// CreateDate and UpdateDate are nullable, so a row without these values loads them as
        /// null.
        /// </summary>
        [Column("createDate")]
        public DateTime? CreateDate { get; set; }

        [Column("updateDate")]
        public DateTime? UpdateDate { get; set; }

        /// <summary>
        /// Every account column from here to the end is a nullable string of at most 15 characters.
        /// Each Column attribute names the short table column behind the longer property name.
        /// </summary>
        [Column("BalInvntAc")]
        [StringLength(15)]
        public string? InventoryAccount { get; set; }

        [Column("SaleCostAc")]
        [StringLength(15)]
        public string? CostAccount { get; set; }

        [Column("TransferAc")]
        [StringLength(15)]
        public string? TransfersAccount { get; set; }

        [Column("RevenuesAc")]
        [StringLength(15)]
        public string? RevenuesAccount { get; set; }

        [Column("VarianceAc")]
        [StringLength(15)]
        public string? VarianceAccount { get; set; }

        [Column("DecreasAc")]
        [StringLength(15)]
        public string? DecreaseAccount { get; set; }

        [Column("IncreasAc")]
        [StringLength(15)]
        public string? IncreaseAccount { get; set; }

        [Column("ReturnAc")]
        [StringLength(15)]
        public string? ReturningAccount { get; set; }

        [StringLength(15)]
        [Column("ExpensesAc")]
        public string? ExpensesAccount { get; set; }

        [Column("EURevenuAc")]
        [StringLength(15)]
        public string? EuRevenuesAccount { get; set; }

        [Column("EUExpensAc")]
        [StringLength(15)]
        public string? EuExpensesAccount { get; set; }

        [Column("FrRevenuAc")]
        [StringLength(15)]
        public string? ForeignRevenuesAccount { get; set; }

        [Column("FrExpensAc")]
        [StringLength(15)]
        public string? ForeignExpensesAccount { get; set; }

        [Column("ExmptIncom")]
        [StringLength(15)]
        public string? ExemptIncomeAccount { get; set; }

        [Column("PriceDifAc")]
        [StringLength(15)]
        public string? PriceDifferenceAccount { get; set; }

        /// <summary>
        /// ExchangeAc is the table column behind ExchangeRateDifferencesAccount. A search by column
        /// name finds this property only through its attribute.
        /// </summary>
        [Column("ExchangeAc")]
        [StringLength(15)]
        public string? ExchangeRateDifferencesAccount { get; set; }

        [Column("BalanceAcc")]
        [StringLength(15)]
        public string? BalanceAccount { get; set; }

        [Column("PurchaseAc")]
        [StringLength(15)]
        public string? PurchaseAccount { get; set; }

        [Column("PAReturnAc")]
        [StringLength(15)]
        public string? PurchaseReturningAccount { get; set; }

        [Column("PurchOfsAc")]
        [StringLength(15)]
        public string? PurchaseOffsetAccount { get; set; }

        [Column("ShpdGdsAct")]
        [StringLength(15)]
        public string? ShippedGoodsAccount { get; set; }

        [Column("VatRevAct")]
        [StringLength(15)]
        public string? VatRevenuesAccount { get; set; }

        [Column("DecresGlAc")]
        [StringLength(15)]
        public string? DecreaseGlAccount { get; set; }

        [Column("IncresGlAc")]
        [StringLength(15)]
        public string? IncreaseGlAccount { get; set; }

        /// <summary>
        /// StokRvlAct and StkOffsAct, like CostRvlAct and CstOffsAct further down, keep their
        /// abbreviated spellings. Match them exactly when adding or renaming mappings.
        /// </summary>
        [Column("StokRvlAct")]
        [StringLength(15)]
        public string? StockInflationAdjustmentAccount { get; set; }

        [Column("StkOffsAct")]
        [StringLength(15)]
        public string? StockInflationOffsetAccount { get; set; }

        [Column("WipAcct")]
        [StringLength(15)]
        public string? WipAccount { get; set; }

        [Column("WipVarAcct")]
        [StringLength(15)]
        public string? WipVarianceAccount { get; set; }

        [Column("CostRvlAct")]
        [StringLength(15)]
        public string? CostInflationAccount { get; set; }

        [Column("CstOffsAct")]
        [StringLength(15)]
        public string? CostInflationOffsetAccount { get; set; }

        [Column("ExpClrAct")]
        [StringLength(15)]
        public string? ExpenseClearingAccount { get; set; }

        [Column("ExpOfstAct")]
        [StringLength(15)]
        public string? ExpenseOffsetAccount { get; set; }

        [Column("ARCMAct")]
        [StringLength(15)]
        public string? ArCreditMemoAccount { get; set; }

        [Column("ARCMFrnAct")]
        [StringLength(15)]
        public string? ArCreditMemoForeignAccount { get; set; }

        [Column("ARCMEUAct")]
        [StringLength(15)]
        public string? ArCreditMemoEuAccount { get; set; }

        [Column("ARCMExpAct")]
        [StringLength(15)]
        public string? ArCreditMemoExemptAccount { get; set; }

        [Column("APCMAct")]
        [StringLength(15)]
        public string? ApCreditMemoAccount { get; set; }

        [Column("APCMFrnAct")]
        [StringLength(15)]
        public string? ApCreditMemoForeignAccount { get; set; }

        [Column("APCMEUAct")]
        [StringLength(15)]
        public string? ApCreditMemoEuAccount { get; set; }

        [Column("RevRetAct")]
        [StringLength(15)]
        public string? RevenuesReturningAccount { get; set; }

        [Column("NegStckAct")]
        [StringLength(15)]
        public string? NegativeInventoryAdjustmentAccount { get; set; }

        [Column("StkInTnAct")]
        [StringLength(15)]
        public string? StockInTransitAccount { get; set; }

        [Column("PurBalAct")]
        [StringLength(15)]
        public string? PurchaseBalanceAccount { get; set; }

        /// <summary>
        /// WhICenAct and WhOCenAct map to the incoming and outgoing Cenvat account properties.
        /// </summary>
        [Column("WhICenAct")]
        [StringLength(15)]
        public string? IncomingCenvatAccount { get; set; }

        [Column("WhOCenAct")]
        [StringLength(15)]
        public string? OutgoingCenvatAccount { get; set; }

        [Column("WipOffset")]
        [StringLength(15)]
        public string? WipOffsetAccount { get; set; }

        [Column("StockOffst")]
        [StringLength(15)]
        public string? StockOffsetAccount { get; set; }

        /// <summary>
        /// FreeChrgSA and FreeChrgPU end the account run. A further OITW column would be added as
        /// another property with its own Column attribute.
        /// </summary>
        [Column("FreeChrgSA")]
        [StringLength(15)]
        public string? FreeOfChargeSalesAccount { get; set; }

        [Column("FreeChrgPU")]
        [StringLength(15)]
        public string? FreeOfChargePurchaseAccount { get; set; }
    }
}
