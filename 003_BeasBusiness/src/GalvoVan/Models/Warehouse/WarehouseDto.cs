/*
 * Carries one warehouse as a flat data holder with no behaviour, grouped by the section comments
 * into core codes, address, tax, bin, receipt, accounts, personnel, tracking, BEAS fields and
 * resolved display names. Only WhsCode is required. Every other member is nullable except
 * IsProductionReceiptWarehouse.
 */
namespace BeasBusiness.Models.Warehouse
{
    public class WarehouseDto
    {
        // Core
        public required string WhsCode { get; set; }
        public string? WhsName { get; set; }
        /// <summary>
        /// InternalKey is a nullable int beside the string code WhsCode. Nothing in this class ties
        /// the two together.
        /// </summary>
        public int? InternalKey { get; set; }
        public string? GroupCode { get; set; }
        /// <summary>
        /// Yes/no style settings such as Locked, Inactive, DropShip and Nettable are typed as
        /// strings, not bools. Their values arrive as text and must be compared as text.
        /// </summary>
        public string? Locked { get; set; }
        public string? Inactive { get; set; }
        public string? DataSource { get; set; }
        public string? DropShip { get; set; }
        public string? Nettable { get; set; }
        public string? Excisable { get; set; }
        public string? External { get; set; }
        /// <summary>
        /// Location is numeric, unlike most codes here. LocationName in the resolved-names group is
        /// its text counterpart by name.
        /// </summary>
        public int? Location { get; set; }
        public int? BPLid { get; set; }
        public string? OwnerCode { get; set; }

        // Address
        public string? Street { get; set; }
        public string? StreetNo { get; set; }
        public string? Block { get; set; }
        public string? Building { get; set; }
        public string? ZipCode { get; set; }
        public string? City { get; set; }
        public string? County { get; set; }
        /// <summary>
        /// Country holds a code, and CountryName further down carries its display text by name.
        /// </summary>
        public string? Country { get; set; }
        public string? State { get; set; }
        public string? AddressType { get; set; }
        public string? ShipToAddress { get; set; }
        public string? Address2 { get; set; }
        public string? Address3 { get; set; }

        // Tax
        public string? FederalTaxId { get; set; }
        public string? GlobalLocationNumber { get; set; }
        public string? TaxOffice { get; set; }
        public string? LegalText { get; set; }
        public string? VatGroup { get; set; }
        public string? UseTax { get; set; }

        // Bin Management
        public string? BinActivated { get; set; }
        public string? BinSeparator { get; set; }
        /// <summary>
        /// DefaultBinAbsEntry is a numeric bin reference. The bin's code text is carried separately
        /// in DefaultBinCode.
        /// </summary>
        public int? DefaultBinAbsEntry { get; set; }
        public string? DefaultBinEnforced { get; set; }
        /// <summary>
        /// AutoIssueMethod is a numeric setting held as a nullable short, like ReceiveItemsBy and
        /// AutoReceiveMethod below.
        /// </summary>
        public short? AutoIssueMethod { get; set; }

        // Receipt
        public string? ManageSerialAndBatch { get; set; }
        public short? ReceiveItemsBy { get; set; }
        public string? ReceiveBinEnabled { get; set; }
        public string? ReceiveEmptyBin { get; set; }
        /// <summary>
        /// ReceiveMaxQuantity and ReceiveMaxWeight are strings, not numbers, so they cannot be used
        /// in arithmetic without parsing.
        /// </summary>
        public string? ReceiveMaxQuantity { get; set; }
        public short? AutoReceiveMethod { get; set; }
        public string? ReceiveMaxWeight { get; set; }
        public string? ReceiveUpTo { get; set; }

        // Accounting Accounts
        public string? BalanceInventoryAccount { get; set; }
        public string? SalesCostAccount { get; set; }
        public string? TransferAccount { get; set; }
        public string? RevenuesAccount { get; set; }
        public string? VarianceAccount { get; set; }
        public string? DecreaseAccount { get; set; }
        public string? IncreaseAccount { get; set; }
        public string? ReturnAccount { get; set; }
        public string? ExpensesAccount { get; set; }
        public string? EURevenueAccount { get; set; }
        public string? EUExpenseAccount { get; set; }
        public string? ForeignRevenueAccount { get; set; }
        public string? ForeignExpenseAccount { get; set; }
        public string? ExemptIncomeAccount { get; set; }
        public string? PriceDifferenceAccount { get; set; }
        public string? ExchangeRateAccount { get; set; }
        public string? BalanceAccount { get; set; }
        public string? PurchaseAccount { get; set; }
        public string? PurchaseReturnAccount { get; set; }
        public string? PurchaseOffsetAccount { get; set; }
        public string? ShippedGoodsAccount { get; set; }
        public string? VatRevenueAccount { get; set; }
        public string? DecreaseGLAccount { get; set; }
        public string? IncreaseGLAccount { get; set; }
        public string? StockRevaluationAccount { get; set; }
        public string? StockOffsetAccount { get; set; }
        public string? WipAccount { get; set; }
        public string? WipVarianceAccount { get; set; }
        public string? CostRevaluationAccount { get; set; }
        public string? CostOffsetAccount { get; set; }
        public string? ExpenseClearingAccount { get; set; }
        public string? ExpenseOffsetAccount { get; set; }
        public string? ARCreditMemoAccount { get; set; }
        public string? ARCreditMemoForeignAccount { get; set; }
        public string? ARCreditMemoEUAccount { get; set; }
        public string? ARCreditMemoExpenseAccount { get; set; }
        public string? APCreditMemoAccount { get; set; }
        public string? APCreditMemoForeignAccount { get; set; }
        public string? APCreditMemoEUAccount { get; set; }
        public string? RevenueReturnAccount { get; set; }
        public string? NegativeStockAccount { get; set; }
        public string? StockInTransitAccount { get; set; }
        public string? PurchaseBalanceAccount { get; set; }
        public string? WhIncomingCenterAccount { get; set; }
        public string? WhOutgoingCenterAccount { get; set; }
        public string? WipOffsetAccount { get; set; }
        public string? StockOffsetPLAccount { get; set; }
        public string? FreeChargeSalesAccount { get; set; }
        public string? FreeChargePurchaseAccount { get; set; }

        // Personnel
        public int? StoreKeeper { get; set; }
        public string? Shipper { get; set; }

        // Tracking
        public short? UserSign { get; set; }
        public short? UserSign2 { get; set; }
        public string? ObjectType { get; set; }
        public int? LogInstance { get; set; }
        public DateTime? CreateDate { get; set; }
        public DateTime? UpdateDate { get; set; }

        // BEAS-specific
        public string? BeasLocked { get; set; }
        public string? BeasCardCode { get; set; }
        public string? BeasReservation { get; set; }
        public string? BeasProduction { get; set; }
        public int? BeasProductionPriceList { get; set; }
        public string? BeasVariant { get; set; }
        public string? BeasQcWarehouseCode { get; set; }
        public string? BeasBitmap { get; set; }
        public int? BeasColor { get; set; }
        public string? BeasWmsProductionLine { get; set; }
        public string? BinType { get; set; }
        /// <summary>
        /// The dimensions are nullable decimals, so an unset size stays null rather than reading as
        /// zero.
        /// </summary>
        public decimal? LengthInMeters { get; set; }
        public decimal? WidthInMeters { get; set; }
        public int? LayoutColor { get; set; }
        /// <summary>
        /// These four BEAS stamps are distinct from CreateDate and UpdateDate in the tracking
        /// group, and both pairs may be filled.
        /// </summary>
        public DateTime? BeasCreatedAt { get; set; }
        public string? BeasCreatedBy { get; set; }
        public DateTime? BeasModifiedAt { get; set; }
        public string? BeasModifiedBy { get; set; }

        // Resolved names
        public string? CardName { get; set; }
        public string? BranchName { get; set; }
        public string? BranchBitmapName { get; set; }
        public int? BranchColorId { get; set; }
        public string? LocationName { get; set; }
        public string? CountryName { get; set; }
        public string? ProductionPriceListName { get; set; }
        public string? DefaultBinCode { get; set; }
        public string? ShipperName { get; set; }
        public string? StoreKeeperName { get; set; }
        /// <summary>
        /// IsProductionReceiptWarehouse is the only non-nullable member besides WhsCode. When left
        /// unset it reads false, which cannot be told apart from a real false.
        /// </summary>
        public bool IsProductionReceiptWarehouse { get; set; }
    }
}
