/*
 * Maps rows of the OWHS table to an Entity Framework Core entity keyed by the warehouse code. It
 * also defines a public transfer type that repeats every entity property with the same name and
 * type, in the same order, and then adds fields that no column here fills. The entity is internal,
 * so only the transfer type can be used outside the assembly. Any property the two share can be
 * copied across by name with no conversion. Column attributes bind each property to its table
 * column, so C# names can change freely, but the Column strings must match the database exactly.
 */
using System;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Permission;

namespace BeasBusiness.Models.Warehouse
{
    /// <summary>
    /// Table binds the class to OWHS whatever the class is called. PrimaryKey uses nameof, so
    /// renaming WhsCode updates it automatically, while the [Key] on the property declares the same
    /// key a second time; both must keep naming WhsCode. PermissionResource attaches the resource
    /// name "warehouses", its category and module, and ReadOnly = true as metadata for code that
    /// reads that attribute.
    /// </summary>
    [Table("OWHS")]
    [PrimaryKey(nameof(WhsCode))]
    [PermissionResource("warehouses", Category = "Master Data", Module = "Inventory", ReadOnly = true)]
    internal class WarehouseDB
    {
        /// <summary>
        /// As the single key column, WhsCode identifies the row. EF Core does not allow changing
        /// the key of a tracked entity, so a different code means a different row, not a rename.
        /// The required modifier makes the compiler reject any object initializer that leaves it
        /// unset. StringLength(8) records an eight-character maximum.
        /// </summary>
        [Key]
        [Column("WhsCode")]
        [StringLength(8)]
        public required string WhsCode { get; set; }

        [Column("WhsName")]
        [StringLength(100)]
        public string WhsName { get; set; }

        /// <summary>
        /// The column string is spelled differently from the property. Only the Column value has to
        /// match the database, so keep it exactly as written even if the property is renamed.
        /// </summary>
        [Column("IntrnalKey")]
        public int? InternalKey { get; set; }

        [Column("Grp_Code")]
        [StringLength(4)]
        public string GroupCode { get; set; }

        /// <summary>
        /// Locked, Inactive, DataSource, DropShip, Nettable, Excisable and External are each
        /// one-character text columns. Any value longer than one character exceeds the declared
        /// maximum.
        /// </summary>
        [Column("Locked")]
        [StringLength(1)]
        public string Locked { get; set; }

        [Column("Inactive")]
        [StringLength(1)]
        public string Inactive { get; set; }

        [Column("DataSource")]
        [StringLength(1)]
        public string DataSource { get; set; }

        [Column("DropShip")]
        [StringLength(1)]
        public string DropShip { get; set; }

        [Column("Nettable")]
        [StringLength(1)]
        public string Nettable { get; set; }

        [Column("Excisable")]
        [StringLength(1)]
        public string Excisable { get; set; }

        [Column("External")]
        [StringLength(1)]
        public string External { get; set; }

        /// <summary>
        /// Location and BPLid are nullable so that a row holding NULL can be read. A non-nullable
        /// int here would make materializing such a row fail instead of yielding null.
        /// </summary>
        [Column("Location")]
        public int? Location { get; set; }

        [Column("BPLid")]
        public int? BPLid { get; set; }

        [Column("OwnerCode")]
        [StringLength(1)]
        public string OwnerCode { get; set; }

        [Column("Street")]
        [StringLength(100)]
        public string Street { get; set; }

        [Column("StreetNo")]
        [StringLength(100)]
        public string StreetNo { get; set; }

        [Column("Block")]
        [StringLength(100)]
        public string Block { get; set; }

        /// <summary>
        /// Unlike the other address parts, Building declares no StringLength, so no maximum length
        /// is recorded for it in this model.
        /// </summary>
        [Column("Building")]
        public string Building { get; set; }

        [Column("ZipCode")]
        [StringLength(20)]
        public string ZipCode { get; set; }

        [Column("City")]
        [StringLength(100)]
        public string City { get; set; }

        [Column("County")]
        [StringLength(100)]
        public string County { get; set; }

        /// <summary>
        /// Country and State are capped at three characters, so a value longer than that does not
        /// fit either column.
        /// </summary>
        [Column("Country")]
        [StringLength(3)]
        public string Country { get; set; }

        [Column("State")]
        [StringLength(3)]
        public string State { get; set; }

        [Column("AddrType")]
        [StringLength(100)]
        public string AddressType { get; set; }

        [Column("WhShipTo")]
        [StringLength(100)]
        public string ShipToAddress { get; set; }

        [Column("Address2")]
        [StringLength(50)]
        public string Address2 { get; set; }

        [Column("Address3")]
        [StringLength(50)]
        public string Address3 { get; set; }

        [Column("FedTaxID")]
        [StringLength(32)]
        public string FederalTaxId { get; set; }

        [Column("GlblLocNum")]
        [StringLength(50)]
        public string GlobalLocationNumber { get; set; }

        [Column("TaxOffice")]
        [StringLength(50)]
        public string TaxOffice { get; set; }

        [Column("LegalText")]
        [StringLength(250)]
        public string LegalText { get; set; }

        [Column("VatGroup")]
        [StringLength(8)]
        public string VatGroup { get; set; }

        [Column("UseTax")]
        [StringLength(1)]
        public string UseTax { get; set; }

        [Column("BinActivat")]
        [StringLength(1)]
        public string BinActivated { get; set; }

        /// <summary>
        /// BinSeparator allows up to five characters, while the surrounding bin flags allow one.
        /// </summary>
        [Column("BinSeptor")]
        [StringLength(5)]
        public string BinSeparator { get; set; }

        [Column("DftBinAbs")]
        public int? DefaultBinAbsEntry { get; set; }

        [Column("DftBinEnfd")]
        [StringLength(1)]
        public string DefaultBinEnforced { get; set; }

        /// <summary>
        /// AutoIssueMethod is a nullable 16-bit integer. Values must lie between -32768 and 32767,
        /// and an int must be cast explicitly before it can be assigned.
        /// </summary>
        [Column("AutoIssMtd")]
        public short? AutoIssueMethod { get; set; }

        [Column("ManageSnB")]
        [StringLength(1)]
        public string ManageSerialAndBatch { get; set; }

        [Column("RecItemsBy")]
        public short? ReceiveItemsBy { get; set; }

        [Column("RecBinEnab")]
        [StringLength(1)]
        public string ReceiveBinEnabled { get; set; }

        [Column("RecvEmpBin")]
        [StringLength(1)]
        public string ReceiveEmptyBin { get; set; }

        [Column("RecvMaxQty")]
        [StringLength(1)]
        public string ReceiveMaxQuantity { get; set; }

        [Column("AutoRecvMd")]
        public short? AutoReceiveMethod { get; set; }

        [Column("RecvMaxWT")]
        [StringLength(1)]
        public string ReceiveMaxWeight { get; set; }

        /// <summary>
        /// ReceiveUpTo is text of up to six characters, not a number, so any ordering or comparison
        /// done on it is a string comparison.
        /// </summary>
        [Column("RecvUpTo")]
        [StringLength(6)]
        public string ReceiveUpTo { get; set; }

        /// <summary>
        /// From here through FreeChargePurchaseAccount, every account property is text capped at 15
        /// characters. A new account column added to this run needs its own StringLength set to
        /// whatever that column allows.
        /// </summary>
        [Column("BalInvntAc")]
        [StringLength(15)]
        public string BalanceInventoryAccount { get; set; }

        [Column("SaleCostAc")]
        [StringLength(15)]
        public string SalesCostAccount { get; set; }

        [Column("TransferAc")]
        [StringLength(15)]
        public string TransferAccount { get; set; }

        [Column("RevenuesAc")]
        [StringLength(15)]
        public string RevenuesAccount { get; set; }

        [Column("VarianceAc")]
        [StringLength(15)]
        public string VarianceAccount { get; set; }

        [Column("DecreasAc")]
        [StringLength(15)]
        public string DecreaseAccount { get; set; }

        [Column("IncreasAc")]
        [StringLength(15)]
        public string IncreaseAccount { get; set; }

        [Column("ReturnAc")]
        [StringLength(15)]
        public string ReturnAccount { get; set; }

        [Column("ExpensesAc")]
        [StringLength(15)]
        public string ExpensesAccount { get; set; }

        [Column("EURevenuAc")]
        [StringLength(15)]
        public string EURevenueAccount { get; set; }

        [Column("EUExpensAc")]
        [StringLength(15)]
        public string EUExpenseAccount { get; set; }

        [Column("FrRevenuAc")]
        [StringLength(15)]
        public string ForeignRevenueAccount { get; set; }

        [Column("FrExpensAc")]
        [StringLength(15)]
        public string ForeignExpenseAccount { get; set; }

        [Column("ExmptIncom")]
        [StringLength(15)]
        public string ExemptIncomeAccount { get; set; }

        [Column("PriceDifAc")]
        [StringLength(15)]
        public string PriceDifferenceAccount { get; set; }

        [Column("ExchangeAc")]
        [StringLength(15)]
        public string ExchangeRateAccount { get; set; }

        [Column("BalanceAcc")]
        [StringLength(15)]
        public string BalanceAccount { get; set; }

        [Column("PurchaseAc")]
        [StringLength(15)]
        public string PurchaseAccount { get; set; }

        [Column("PAReturnAc")]
        [StringLength(15)]
        public string PurchaseReturnAccount { get; set; }

        [Column("PurchOfsAc")]
        [StringLength(15)]
        public string PurchaseOffsetAccount { get; set; }

        [Column("ShpdGdsAct")]
        [StringLength(15)]
        public string ShippedGoodsAccount { get; set; }

        [Column("VatRevAct")]
        [StringLength(15)]
        public string VatRevenueAccount { get; set; }

        [Column("DecresGlAc")]
        [StringLength(15)]
        public string DecreaseGLAccount { get; set; }

        [Column("IncresGlAc")]
        [StringLength(15)]
        public string IncreaseGLAccount { get; set; }

        [Column("StokRvlAct")]
        [StringLength(15)]
        public string StockRevaluationAccount { get; set; }

        [Column("StkOffsAct")]
        [StringLength(15)]
        public string StockOffsetAccount { get; set; }

        [Column("WipAcct")]
        [StringLength(15)]
        public string WipAccount { get; set; }

        [Column("WipVarAcct")]
        [StringLength(15)]
        public string WipVarianceAccount { get; set; }

        [Column("CostRvlAct")]
        [StringLength(15)]
        public string CostRevaluationAccount { get; set; }

        [Column("CstOffsAct")]
        [StringLength(15)]
        public string CostOffsetAccount { get; set; }

        [Column("ExpClrAct")]
        [StringLength(15)]
        public string ExpenseClearingAccount { get; set; }

        [Column("ExpOfstAct")]
        [StringLength(15)]
        public string ExpenseOffsetAccount { get; set; }

        [Column("ARCMAct")]
        [StringLength(15)]
        public string ARCreditMemoAccount { get; set; }

        [Column("ARCMFrnAct")]
        [StringLength(15)]
        public string ARCreditMemoForeignAccount { get; set; }

        [Column("ARCMEUAct")]
        [StringLength(15)]
        public string ARCreditMemoEUAccount { get; set; }

        [Column("ARCMExpAct")]
        [StringLength(15)]
        public string ARCreditMemoExpenseAccount { get; set; }

        [Column("APCMAct")]
        [StringLength(15)]
        public string APCreditMemoAccount { get; set; }

        [Column("APCMFrnAct")]
        [StringLength(15)]
        public string APCreditMemoForeignAccount { get; set; }

        [Column("APCMEUAct")]
        [StringLength(15)]
        public string APCreditMemoEUAccount { get; set; }

        [Column("RevRetAct")]
        [StringLength(15)]
        public string RevenueReturnAccount { get; set; }

        [Column("NegStckAct")]
        [StringLength(15)]
        public string NegativeStockAccount { get; set; }

        [Column("StkInTnAct")]
        [StringLength(15)]
        public string StockInTransitAccount { get; set; }

        [Column("PurBalAct")]
        [StringLength(15)]
        public string PurchaseBalanceAccount { get; set; }

        [Column("WhICenAct")]
        [StringLength(15)]
        public string WhIncomingCenterAccount { get; set; }

        [Column("WhOCenAct")]
        [StringLength(15)]
        public string WhOutgoingCenterAccount { get; set; }

        [Column("WipOffset")]
        [StringLength(15)]
        public string WipOffsetAccount { get; set; }

        [Column("StockOffst")]
        [StringLength(15)]
        public string StockOffsetPLAccount { get; set; }

        [Column("FreeChrgSA")]
        [StringLength(15)]
        public string FreeChargeSalesAccount { get; set; }

        [Column("FreeChrgPU")]
        [StringLength(15)]
        public string FreeChargePurchaseAccount { get; set; }

        /// <summary>
        /// StoreKeeper is a nullable integer, while the neighbouring Shipper is text of up to 15
        /// characters. The two are not interchangeable.
        /// </summary>
        [Column("StorKeeper")]
        public int? StoreKeeper { get; set; }

        [Column("Shipper")]
        [StringLength(15)]
        public string Shipper { get; set; }

        /// <summary>
        /// The Column strings from here through updateDate keep the table's mixed casing
        /// (userSign2, objType, logInstanc, createDate, updateDate). EF Core puts exactly these
        /// names into the SQL it generates.
        /// </summary>
        [Column("UserSign")]
        public short? UserSign { get; set; }

        [Column("userSign2")]
        public short? UserSign2 { get; set; }

        [Column("objType")]
        [StringLength(20)]
        public string ObjectType { get; set; }

        [Column("logInstanc")]
        public int? LogInstance { get; set; }

        /// <summary>
        /// CreateDate and UpdateDate are nullable, so a row without a date reads as null rather
        /// than as DateTime.MinValue.
        /// </summary>
        [Column("createDate")]
        public DateTime? CreateDate { get; set; }

        [Column("updateDate")]
        public DateTime? UpdateDate { get; set; }

        /// <summary>
        /// BeasLocked allows five characters, unlike the one-character flags that follow
        /// (BeasReservation, BeasProduction, BeasVariant).
        /// </summary>
        [Column("U_beas_lck")]
        [StringLength(5)]
        public string BeasLocked { get; set; }

        [Column("U_beacardo")]
        [StringLength(15)]
        public string BeasCardCode { get; set; }

        [Column("U_beas_reservation")]
        [StringLength(1)]
        public string BeasReservation { get; set; }

        [Column("U_beas_production")]
        [StringLength(1)]
        public string BeasProduction { get; set; }

        [Column("U_beas_prodprllist")]
        public int? BeasProductionPriceList { get; set; }

        [Column("U_beas_variant")]
        [StringLength(1)]
        public string BeasVariant { get; set; }

        /// <summary>
        /// BeasQcWarehouseCode allows 20 characters, although the WhsCode key above is capped at 8.
        /// </summary>
        [Column("U_beas_qcwhscode")]
        [StringLength(20)]
        public string BeasQcWarehouseCode { get; set; }

        [Column("U_beas_bitmap")]
        [StringLength(100)]
        public string BeasBitmap { get; set; }

        /// <summary>
        /// BeasColor is a nullable integer, not text, so code that reads it must handle null.
        /// </summary>
        [Column("U_beas_color")]
        public int? BeasColor { get; set; }

        /// <summary>
        /// BeasWmsProductionLine is the last mapped column. Every property above it has a
        /// same-named counterpart in WarehouseDto.
        /// </summary>
        [Column("U_beas_WMS_PRODLINE")]
        [StringLength(50)]
        public string BeasWmsProductionLine { get; set; }
    }

    /// <summary>
    /// WarehouseDto carries no data annotations. None of the entity's StringLength limits apply to
    /// it, so a value accepted here can still exceed a column limit when copied back onto the
    /// entity.
    /// </summary>
    public class WarehouseDto
    {
        /// <summary>
        /// The required modifier forces every initializer that creates a WarehouseDto to supply
        /// WhsCode. Any copy from the entity must set it explicitly inside the initializer, not
        /// afterwards.
        /// </summary>
        public required string WhsCode { get; set; }
        public string WhsName { get; set; }
        public int? InternalKey { get; set; }
        public string GroupCode { get; set; }
        public string Locked { get; set; }
        public string Inactive { get; set; }
        public string DataSource { get; set; }
        public string DropShip { get; set; }
        public string Nettable { get; set; }
        public string Excisable { get; set; }
        public string External { get; set; }
        public int? Location { get; set; }
        public int? BPLid { get; set; }
        public string OwnerCode { get; set; }
        public string Street { get; set; }
        public string StreetNo { get; set; }
        public string Block { get; set; }
        public string Building { get; set; }
        public string ZipCode { get; set; }
        public string City { get; set; }
        public string County { get; set; }
        public string Country { get; set; }
        public string State { get; set; }
        public string AddressType { get; set; }
        public string ShipToAddress { get; set; }
        public string Address2 { get; set; }
        public string Address3 { get; set; }
        public string FederalTaxId { get; set; }
        public string GlobalLocationNumber { get; set; }
        public string TaxOffice { get; set; }
        public string LegalText { get; set; }
        public string VatGroup { get; set; }
        public string UseTax { get; set; }
        public string BinActivated { get; set; }
        public string BinSeparator { get; set; }
        public int? DefaultBinAbsEntry { get; set; }
        public string DefaultBinEnforced { get; set; }
        /// <summary>
        /// The short? types here match the entity exactly, so copying these values needs no cast
        /// and cannot overflow.
        /// </summary>
        public short? AutoIssueMethod { get; set; }
        public string ManageSerialAndBatch { get; set; }
        public short? ReceiveItemsBy { get; set; }
        public string ReceiveBinEnabled { get; set; }
        public string ReceiveEmptyBin { get; set; }
        public string ReceiveMaxQuantity { get; set; }
        public short? AutoReceiveMethod { get; set; }
        public string ReceiveMaxWeight { get; set; }
        public string ReceiveUpTo { get; set; }
        public string BalanceInventoryAccount { get; set; }
        public string SalesCostAccount { get; set; }
        public string TransferAccount { get; set; }
        public string RevenuesAccount { get; set; }
        public string VarianceAccount { get; set; }
        public string DecreaseAccount { get; set; }
        public string IncreaseAccount { get; set; }
        public string ReturnAccount { get; set; }
        public string ExpensesAccount { get; set; }
        public string EURevenueAccount { get; set; }
        public string EUExpenseAccount { get; set; }
        public string ForeignRevenueAccount { get; set; }
        public string ForeignExpenseAccount { get; set; }
        public string ExemptIncomeAccount { get; set; }
        public string PriceDifferenceAccount { get; set; }
        public string ExchangeRateAccount { get; set; }
        public string BalanceAccount { get; set; }
        public string PurchaseAccount { get; set; }
        public string PurchaseReturnAccount { get; set; }
        public string PurchaseOffsetAccount { get; set; }
        public string ShippedGoodsAccount { get; set; }
        public string VatRevenueAccount { get; set; }
        public string DecreaseGLAccount { get; set; }
        public string IncreaseGLAccount { get; set; }
        public string StockRevaluationAccount { get; set; }
        public string StockOffsetAccount { get; set; }
        public string WipAccount { get; set; }
        public string WipVarianceAccount { get; set; }
        public string CostRevaluationAccount { get; set; }
        public string CostOffsetAccount { get; set; }
        public string ExpenseClearingAccount { get; set; }
        public string ExpenseOffsetAccount { get; set; }
        public string ARCreditMemoAccount { get; set; }
        public string ARCreditMemoForeignAccount { get; set; }
        public string ARCreditMemoEUAccount { get; set; }
        public string ARCreditMemoExpenseAccount { get; set; }
        public string APCreditMemoAccount { get; set; }
        public string APCreditMemoForeignAccount { get; set; }
        public string APCreditMemoEUAccount { get; set; }
        public string RevenueReturnAccount { get; set; }
        public string NegativeStockAccount { get; set; }
        public string StockInTransitAccount { get; set; }
        public string PurchaseBalanceAccount { get; set; }
        public string WhIncomingCenterAccount { get; set; }
        public string WhOutgoingCenterAccount { get; set; }
        public string WipOffsetAccount { get; set; }
        public string StockOffsetPLAccount { get; set; }
        public string FreeChargeSalesAccount { get; set; }
        public string FreeChargePurchaseAccount { get; set; }
        public int? StoreKeeper { get; set; }
        public string Shipper { get; set; }
        public short? UserSign { get; set; }
        public short? UserSign2 { get; set; }
        public string ObjectType { get; set; }
        public int? LogInstance { get; set; }
        /// <summary>
        /// CreateDate and UpdateDate mirror the entity's createDate and updateDate columns. They
        /// are separate from BeasCreatedAt and BeasModifiedAt further down, which have no column
        /// here.
        /// </summary>
        public DateTime? CreateDate { get; set; }
        public DateTime? UpdateDate { get; set; }
        public string BeasLocked { get; set; }
        public string BeasCardCode { get; set; }
        public string BeasReservation { get; set; }
        public string BeasProduction { get; set; }
        public int? BeasProductionPriceList { get; set; }
        public string BeasVariant { get; set; }
        public string BeasQcWarehouseCode { get; set; }
        public string BeasBitmap { get; set; }
        public int? BeasColor { get; set; }
        public string BeasWmsProductionLine { get; set; }
        /// <summary>
        /// Starting here, BinType through IsProductionReceiptWarehouse have no counterpart on
        /// WarehouseDB. They are declared with nullable annotations, unlike the mirrored strings,
        /// and stay null until some code assigns them.
        /// </summary>
        public string? BinType { get; set; }
        public DateTime? BeasCreatedAt { get; set; }
        public string? BeasCreatedBy { get; set; }
        public DateTime? BeasModifiedAt { get; set; }
        public string? BeasModifiedBy { get; set; }
        /// <summary>
        /// CardName, BranchName, BranchBitmapName and BranchColorId sit beside BeasCardCode, BPLid,
        /// BeasBitmap and BeasColor but are independent properties. Setting one does not change the
        /// other.
        /// </summary>
        public string? CardName { get; set; }
        public string? BranchName { get; set; }
        public string? BranchBitmapName { get; set; }
        public int? BranchColorId { get; set; }
        /// <summary>
        /// IsProductionReceiptWarehouse is a non-nullable bool, so "unknown" cannot be represented.
        /// A DTO built without setting it, or read from input that omits it, reports false, which
        /// is the same as the explicit initializer.
        /// </summary>
        public bool IsProductionReceiptWarehouse { get; set; } = false;
    }
}
