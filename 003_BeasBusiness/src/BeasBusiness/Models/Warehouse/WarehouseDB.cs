using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Warehouse;

/// <summary>
/// Read-only SAP B1 warehouse master (OWHS). Warehouses are maintained in SAP only.
/// Field codes/names match the SAP B1 schema.
/// </summary>
[PermissionResource("warehouses", Category = "Master Data", Module = "Inventory", ReadOnly = true)]
[Table("OWHS")]
[PrimaryKey("WhsCode")]
internal class WarehouseDB
{
  /// <summary>
  /// WarehouseCode. Primary key (PK).
  /// </summary>
  [Key]
  [Column("WhsCode")]
  [StringLength(8)]
  public required string WhsCode { get; set; }

  /// <summary>
  /// WarehouseName.
  /// </summary>
  [Column("WhsName")]
  [StringLength(100)]
  public string? WhsName { get; set; }

  /// <summary>
  /// InternalKey. SAP internal integer key.
  /// </summary>
  [Column("IntrnalKey")]
  public int? InternalKey { get; set; }

  /// <summary>
  /// GroupCode. Warehouse group.
  /// </summary>
  [Column("Grp_Code")]
  [StringLength(4)]
  public string? GroupCode { get; set; }

  /// <summary>
  /// Locked. Stored as "Y"/"N".
  /// </summary>
  [Column("Locked")]
  [StringLength(1)]
  public string? Locked { get; set; }

  /// <summary>
  /// Inactive. Stored as "Y"/"N".
  /// </summary>
  [Column("Inactive")]
  [StringLength(1)]
  public string? Inactive { get; set; }

  /// <summary>
  /// DataSource.
  /// </summary>
  [Column("DataSource")]
  [StringLength(1)]
  public string? DataSource { get; set; }

  /// <summary>
  /// DropShip. Stored as "Y"/"N".
  /// </summary>
  [Column("DropShip")]
  [StringLength(1)]
  public string? DropShip { get; set; }

  /// <summary>
  /// Nettable. Stored as "Y"/"N".
  /// </summary>
  [Column("Nettable")]
  [StringLength(1)]
  public string? Nettable { get; set; }

  /// <summary>
  /// Excisable. Stored as "Y"/"N".
  /// </summary>
  [Column("Excisable")]
  [StringLength(1)]
  public string? Excisable { get; set; }

  /// <summary>
  /// External. Stored as "Y"/"N".
  /// </summary>
  [Column("External")]
  [StringLength(1)]
  public string? External { get; set; }

  /// <summary>
  /// Location. FK to SAP Location master.
  /// </summary>
  [Column("Location")]
  public int? Location { get; set; }

  /// <summary>
  /// BPLid. Business Place ID.
  /// </summary>
  [Column("BPLid")]
  public int? BPLid { get; set; }

  /// <summary>
  /// Warehouse address: OwnerCode.
  /// </summary>
  [Column("OwnerCode")]
  [StringLength(1)]
  public string? OwnerCode { get; set; }

  /// <summary>
  /// Warehouse address: Street.
  /// </summary>
  [Column("Street")]
  [StringLength(100)]
  public string? Street { get; set; }

  /// <summary>
  /// Warehouse address: StreetNo.
  /// </summary>
  [Column("StreetNo")]
  [StringLength(100)]
  public string? StreetNo { get; set; }

  /// <summary>
  /// Warehouse address: Block.
  /// </summary>
  [Column("Block")]
  [StringLength(100)]
  public string? Block { get; set; }

  /// <summary>
  /// Warehouse address: Building.
  /// </summary>
  [Column("Building")]
  public string? Building { get; set; }

  /// <summary>
  /// Warehouse address: ZipCode.
  /// </summary>
  [Column("ZipCode")]
  [StringLength(20)]
  public string? ZipCode { get; set; }

  /// <summary>
  /// Warehouse address: City.
  /// </summary>
  [Column("City")]
  [StringLength(100)]
  public string? City { get; set; }

  /// <summary>
  /// Warehouse address: County.
  /// </summary>
  [Column("County")]
  [StringLength(100)]
  public string? County { get; set; }

  /// <summary>
  /// Warehouse address: Country (FK to OCRY).
  /// </summary>
  [Column("Country")]
  [StringLength(3)]
  public string? Country { get; set; }

  /// <summary>
  /// Warehouse address: State (FK to OCST).
  /// </summary>
  [Column("State")]
  [StringLength(3)]
  public string? State { get; set; }

  /// <summary>
  /// Warehouse address: AddressType.
  /// </summary>
  [Column("AddrType")]
  [StringLength(100)]
  public string? AddressType { get; set; }

  /// <summary>
  /// Warehouse address: ShipToAddress.
  /// </summary>
  [Column("WhShipTo")]
  [StringLength(100)]
  public string? ShipToAddress { get; set; }

  /// <summary>
  /// Warehouse address field.
  /// </summary>
  [Column("Address2")]
  [StringLength(50)]
  public string? Address2 { get; set; }

  /// <summary>
  /// Warehouse address field.
  /// </summary>
  [Column("Address3")]
  [StringLength(50)]
  public string? Address3 { get; set; }

  /// <summary>
  /// FederalTaxId.
  /// </summary>
  [Column("FedTaxID")]
  [StringLength(32)]
  public string? FederalTaxId { get; set; }

  /// <summary>
  /// GlobalLocationNumber.
  /// </summary>
  [Column("GlblLocNum")]
  [StringLength(50)]
  public string? GlobalLocationNumber { get; set; }

  /// <summary>
  /// TaxOffice.
  /// </summary>
  [Column("TaxOffice")]
  [StringLength(50)]
  public string? TaxOffice { get; set; }

  /// <summary>
  /// LegalText.
  /// </summary>
  [Column("LegalText")]
  [StringLength(250)]
  public string? LegalText { get; set; }

  /// <summary>
  /// VatGroup (FK to OVTG).
  /// </summary>
  [Column("VatGroup")]
  [StringLength(8)]
  public string? VatGroup { get; set; }

  /// <summary>
  /// UseTax. Stored as "Y"/"N".
  /// </summary>
  [Column("UseTax")]
  [StringLength(1)]
  public string? UseTax { get; set; }

  /// <summary>
  /// BinActivated. Activates bin locations.
  /// </summary>
  [Column("BinActivat")]
  [StringLength(1)]
  public string? BinActivated { get; set; }

  /// <summary>
  /// BinSeparator.
  /// </summary>
  [Column("BinSeptor")]
  [StringLength(5)]
  public string? BinSeparator { get; set; }

  /// <summary>
  /// DefaultBinAbsEntry.
  /// </summary>
  [Column("DftBinAbs")]
  public int? DefaultBinAbsEntry { get; set; }

  /// <summary>
  /// DefaultBinEnforced. Stored as "Y"/"N".
  /// </summary>
  [Column("DftBinEnfd")]
  [StringLength(1)]
  public string? DefaultBinEnforced { get; set; }

  /// <summary>
  /// AutoIssueMethod.
  /// </summary>
  [Column("AutoIssMtd")]
  public short? AutoIssueMethod { get; set; }

  /// <summary>
  /// ManageSerialAndBatch. Stored as "Y"/"N".
  /// </summary>
  [Column("ManageSnB")]
  [StringLength(1)]
  public string? ManageSerialAndBatch { get; set; }

  /// <summary>
  /// ReceiveItemsBy.
  /// </summary>
  [Column("RecItemsBy")]
  public short? ReceiveItemsBy { get; set; }

  /// <summary>
  /// ReceiveBinEnabled. Stored as "Y"/"N".
  /// </summary>
  [Column("RecBinEnab")]
  [StringLength(1)]
  public string? ReceiveBinEnabled { get; set; }

  /// <summary>
  /// ReceiveEmptyBin. Stored as "Y"/"N".
  /// </summary>
  [Column("RecvEmpBin")]
  [StringLength(1)]
  public string? ReceiveEmptyBin { get; set; }

  /// <summary>
  /// ReceiveMaxQuantity. Stored as "Y"/"N".
  /// </summary>
  [Column("RecvMaxQty")]
  [StringLength(1)]
  public string? ReceiveMaxQuantity { get; set; }

  /// <summary>
  /// AutoReceiveMethod.
  /// </summary>
  [Column("AutoRecvMd")]
  public short? AutoReceiveMethod { get; set; }

  /// <summary>
  /// ReceiveMaxWeight. Stored as "Y"/"N".
  /// </summary>
  [Column("RecvMaxWT")]
  [StringLength(1)]
  public string? ReceiveMaxWeight { get; set; }

  /// <summary>
  /// ReceiveUpTo.
  /// </summary>
  [Column("RecvUpTo")]
  [StringLength(6)]
  public string? ReceiveUpTo { get; set; }

  /// <summary>
  /// BalanceInventoryAccount. GL account (OACT).
  /// </summary>
  [Column("BalInvntAc")]
  [StringLength(15)]
  public string? BalanceInventoryAccount { get; set; }

  /// <summary>
  /// SalesCostAccount. GL account (OACT).
  /// </summary>
  [Column("SaleCostAc")]
  [StringLength(15)]
  public string? SalesCostAccount { get; set; }

  /// <summary>
  /// TransferAccount. GL account (OACT).
  /// </summary>
  [Column("TransferAc")]
  [StringLength(15)]
  public string? TransferAccount { get; set; }

  /// <summary>
  /// RevenuesAccount. GL account (OACT).
  /// </summary>
  [Column("RevenuesAc")]
  [StringLength(15)]
  public string? RevenuesAccount { get; set; }

  /// <summary>
  /// VarianceAccount. GL account (OACT).
  /// </summary>
  [Column("VarianceAc")]
  [StringLength(15)]
  public string? VarianceAccount { get; set; }

  /// <summary>
  /// DecreaseAccount. GL account (OACT).
  /// </summary>
  [Column("DecreasAc")]
  [StringLength(15)]
  public string? DecreaseAccount { get; set; }

  /// <summary>
  /// IncreaseAccount. GL account (OACT).
  /// </summary>
  [Column("IncreasAc")]
  [StringLength(15)]
  public string? IncreaseAccount { get; set; }

  /// <summary>
  /// ReturnAccount. GL account (OACT).
  /// </summary>
  [Column("ReturnAc")]
  [StringLength(15)]
  public string? ReturnAccount { get; set; }

  /// <summary>
  /// ExpensesAccount. GL account (OACT).
  /// </summary>
  [Column("ExpensesAc")]
  [StringLength(15)]
  public string? ExpensesAccount { get; set; }

  /// <summary>
  /// EURevenueAccount. GL account (OACT).
  /// </summary>
  [Column("EURevenuAc")]
  [StringLength(15)]
  public string? EURevenueAccount { get; set; }

  /// <summary>
  /// EUExpenseAccount. GL account (OACT).
  /// </summary>
  [Column("EUExpensAc")]
  [StringLength(15)]
  public string? EUExpenseAccount { get; set; }

  /// <summary>
  /// ForeignRevenueAccount. GL account (OACT).
  /// </summary>
  [Column("FrRevenuAc")]
  [StringLength(15)]
  public string? ForeignRevenueAccount { get; set; }

  /// <summary>
  /// ForeignExpenseAccount. GL account (OACT).
  /// </summary>
  [Column("FrExpensAc")]
  [StringLength(15)]
  public string? ForeignExpenseAccount { get; set; }

  /// <summary>
  /// ExemptIncomeAccount. GL account (OACT).
  /// </summary>
  [Column("ExmptIncom")]
  [StringLength(15)]
  public string? ExemptIncomeAccount { get; set; }

  /// <summary>
  /// PriceDifferenceAccount. GL account (OACT).
  /// </summary>
  [Column("PriceDifAc")]
  [StringLength(15)]
  public string? PriceDifferenceAccount { get; set; }

  /// <summary>
  /// ExchangeRateAccount. GL account (OACT).
  /// </summary>
  [Column("ExchangeAc")]
  [StringLength(15)]
  public string? ExchangeRateAccount { get; set; }

  /// <summary>
  /// BalanceAccount. GL account (OACT).
  /// </summary>
  [Column("BalanceAcc")]
  [StringLength(15)]
  public string? BalanceAccount { get; set; }

  /// <summary>
  /// PurchaseAccount. GL account (OACT).
  /// </summary>
  [Column("PurchaseAc")]
  [StringLength(15)]
  public string? PurchaseAccount { get; set; }

  /// <summary>
  /// PurchaseReturnAccount. GL account (OACT).
  /// </summary>
  [Column("PAReturnAc")]
  [StringLength(15)]
  public string? PurchaseReturnAccount { get; set; }

  /// <summary>
  /// PurchaseOffsetAccount. GL account (OACT).
  /// </summary>
  [Column("PurchOfsAc")]
  [StringLength(15)]
  public string? PurchaseOffsetAccount { get; set; }

  /// <summary>
  /// ShippedGoodsAccount. GL account (OACT).
  /// </summary>
  [Column("ShpdGdsAct")]
  [StringLength(15)]
  public string? ShippedGoodsAccount { get; set; }

  /// <summary>
  /// VatRevenueAccount. GL account (OACT).
  /// </summary>
  [Column("VatRevAct")]
  [StringLength(15)]
  public string? VatRevenueAccount { get; set; }

  /// <summary>
  /// DecreaseGLAccount. GL account (OACT).
  /// </summary>
  [Column("DecresGlAc")]
  [StringLength(15)]
  public string? DecreaseGLAccount { get; set; }

  /// <summary>
  /// IncreaseGLAccount. GL account (OACT).
  /// </summary>
  [Column("IncresGlAc")]
  [StringLength(15)]
  public string? IncreaseGLAccount { get; set; }

  /// <summary>
  /// StockRevaluationAccount. GL account (OACT).
  /// </summary>
  [Column("StokRvlAct")]
  [StringLength(15)]
  public string? StockRevaluationAccount { get; set; }

  /// <summary>
  /// StockOffsetAccount. GL account (OACT).
  /// </summary>
  [Column("StkOffsAct")]
  [StringLength(15)]
  public string? StockOffsetAccount { get; set; }

  /// <summary>
  /// WipAccount. GL account (OACT).
  /// </summary>
  [Column("WipAcct")]
  [StringLength(15)]
  public string? WipAccount { get; set; }

  /// <summary>
  /// WipVarianceAccount. GL account (OACT).
  /// </summary>
  [Column("WipVarAcct")]
  [StringLength(15)]
  public string? WipVarianceAccount { get; set; }

  /// <summary>
  /// CostRevaluationAccount. GL account (OACT).
  /// </summary>
  [Column("CostRvlAct")]
  [StringLength(15)]
  public string? CostRevaluationAccount { get; set; }

  /// <summary>
  /// CostOffsetAccount. GL account (OACT).
  /// </summary>
  [Column("CstOffsAct")]
  [StringLength(15)]
  public string? CostOffsetAccount { get; set; }

  /// <summary>
  /// ExpenseClearingAccount. GL account (OACT).
  /// </summary>
  [Column("ExpClrAct")]
  [StringLength(15)]
  public string? ExpenseClearingAccount { get; set; }

  /// <summary>
  /// ExpenseOffsetAccount. GL account (OACT).
  /// </summary>
  [Column("ExpOfstAct")]
  [StringLength(15)]
  public string? ExpenseOffsetAccount { get; set; }

  /// <summary>
  /// ARCreditMemoAccount. GL account (OACT).
  /// </summary>
  [Column("ARCMAct")]
  [StringLength(15)]
  public string? ARCreditMemoAccount { get; set; }

  /// <summary>
  /// ARCreditMemoForeignAccount. GL account (OACT).
  /// </summary>
  [Column("ARCMFrnAct")]
  [StringLength(15)]
  public string? ARCreditMemoForeignAccount { get; set; }

  /// <summary>
  /// ARCreditMemoEUAccount. GL account (OACT).
  /// </summary>
  [Column("ARCMEUAct")]
  [StringLength(15)]
  public string? ARCreditMemoEUAccount { get; set; }

  /// <summary>
  /// ARCreditMemoExpenseAccount. GL account (OACT).
  /// </summary>
  [Column("ARCMExpAct")]
  [StringLength(15)]
  public string? ARCreditMemoExpenseAccount { get; set; }

  /// <summary>
  /// APCreditMemoAccount. GL account (OACT).
  /// </summary>
  [Column("APCMAct")]
  [StringLength(15)]
  public string? APCreditMemoAccount { get; set; }

  /// <summary>
  /// APCreditMemoForeignAccount. GL account (OACT).
  /// </summary>
  [Column("APCMFrnAct")]
  [StringLength(15)]
  public string? APCreditMemoForeignAccount { get; set; }

  /// <summary>
  /// APCreditMemoEUAccount. GL account (OACT).
  /// </summary>
  [Column("APCMEUAct")]
  [StringLength(15)]
  public string? APCreditMemoEUAccount { get; set; }

  /// <summary>
  /// RevenueReturnAccount. GL account (OACT).
  /// </summary>
  [Column("RevRetAct")]
  [StringLength(15)]
  public string? RevenueReturnAccount { get; set; }

  /// <summary>
  /// NegativeStockAccount. GL account (OACT).
  /// </summary>
  [Column("NegStckAct")]
  [StringLength(15)]
  public string? NegativeStockAccount { get; set; }

  /// <summary>
  /// StockInTransitAccount. GL account (OACT).
  /// </summary>
  [Column("StkInTnAct")]
  [StringLength(15)]
  public string? StockInTransitAccount { get; set; }

  /// <summary>
  /// PurchaseBalanceAccount. GL account (OACT).
  /// </summary>
  [Column("PurBalAct")]
  [StringLength(15)]
  public string? PurchaseBalanceAccount { get; set; }

  /// <summary>
  /// WhIncomingCenterAccount. GL account (OACT).
  /// </summary>
  [Column("WhICenAct")]
  [StringLength(15)]
  public string? WhIncomingCenterAccount { get; set; }

  /// <summary>
  /// WhOutgoingCenterAccount. GL account (OACT).
  /// </summary>
  [Column("WhOCenAct")]
  [StringLength(15)]
  public string? WhOutgoingCenterAccount { get; set; }

  /// <summary>
  /// WipOffsetAccount. GL account (OACT).
  /// </summary>
  [Column("WipOffset")]
  [StringLength(15)]
  public string? WipOffsetAccount { get; set; }

  /// <summary>
  /// StockOffsetPLAccount. GL account (OACT).
  /// </summary>
  [Column("StockOffst")]
  [StringLength(15)]
  public string? StockOffsetPLAccount { get; set; }

  /// <summary>
  /// FreeChargeSalesAccount. GL account (OACT).
  /// </summary>
  [Column("FreeChrgSA")]
  [StringLength(15)]
  public string? FreeChargeSalesAccount { get; set; }

  /// <summary>
  /// FreeChargePurchaseAccount. GL account (OACT).
  /// </summary>
  [Column("FreeChrgPU")]
  [StringLength(15)]
  public string? FreeChargePurchaseAccount { get; set; }

  /// <summary>
  /// StoreKeeper.
  /// </summary>
  [Column("StorKeeper")]
  public int? StoreKeeper { get; set; }

  /// <summary>
  /// Shipper. Cardcode FK to OCRD.
  /// </summary>
  [Column("Shipper")]
  [StringLength(15)]
  public string? Shipper { get; set; }

  /// <summary>
  /// UserSign. SAP user sign.
  /// </summary>
  [Column("UserSign")]
  public short? UserSign { get; set; }

  /// <summary>
  /// UserSign2. SAP user sign (secondary).
  /// </summary>
  [Column("userSign2")]
  public short? UserSign2 { get; set; }

  /// <summary>
  /// ObjectType. SAP B1 object type string.
  /// </summary>
  [Column("objType")]
  [StringLength(20)]
  public string? ObjectType { get; set; }

  /// <summary>
  /// LogInstance. SAP log instance number.
  /// </summary>
  [Column("logInstanc")]
  public int? LogInstance { get; set; }

  /// <summary>
  /// CreateDate. Record created at.
  /// </summary>
  [Column("createDate")]
  public DateTime? CreateDate { get; set; }

  /// <summary>
  /// UpdateDate. Record updated at.
  /// </summary>
  [Column("updateDate")]
  public DateTime? UpdateDate { get; set; }

  /// <summary>
  /// Warehouse locked in beas.
  /// </summary>
  [Column("U_beas_lck")]
  [StringLength(5)]
  public string? BeasLocked { get; set; }

  /// <summary>
  /// Partner's CardCode.
  /// </summary>
  [Column("U_beacardo")]
  [StringLength(15)]
  public string? BeasCardCode { get; set; }

  /// <summary>
  /// Beas reservation flag.
  /// </summary>
  [Column("U_beas_reservation")]
  [StringLength(1)]
  public string? BeasReservation { get; set; }

  /// <summary>
  /// Beas production flag.
  /// </summary>
  [Column("U_beas_production")]
  [StringLength(1)]
  public string? BeasProduction { get; set; }

  /// <summary>
  /// Warehouse's price list used for production.
  /// </summary>
  [Column("U_beas_prodprllist")]
  public int? BeasProductionPriceList { get; set; }

  /// <summary>
  /// Beas variant flag.
  /// </summary>
  [Column("U_beas_variant")]
  [StringLength(1)]
  public string? BeasVariant { get; set; }

  /// <summary>
  /// Quality control warehouse code used by Beas.
  /// </summary>
  [Column("U_beas_qcwhscode")]
  [StringLength(20)]
  public string? BeasQcWarehouseCode { get; set; }

  /// <summary>
  /// Warehouse image for Beas.
  /// </summary>
  [Column("U_beas_bitmap")]
  [StringLength(100)]
  public string? BeasBitmap { get; set; }

  /// <summary>
  /// Warehouse color in Beas.
  /// </summary>
  [Column("U_beas_color")]
  public int? BeasColor { get; set; }

  /// <summary>
  /// Beas WMS production line.
  /// </summary>
  [Column("U_beas_WMS_PRODLINE")]
  [StringLength(50)]
  public string? BeasWmsProductionLine { get; set; }
}
