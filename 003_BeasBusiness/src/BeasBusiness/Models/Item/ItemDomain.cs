/*
 * Holds one item's master data as a mutable property bag with no behaviour: identity, stock
 * figures, validity and freeze windows, units of measure, planning, lot-size and costing values.
 * Nothing here validates a value or ties properties together, so ranges and consistency rest with
 * whoever fills it. Reference properties end in Code (ScrapTableCode, RawMaterialCode,
 * IVersionCode, InventoryUoMCode), while ItemDto has counterparts without the suffix. Conversion
 * between the two types therefore has to pair those names explicitly.
 */
using System;

namespace BeasBusiness.Models.Item
{
    internal class ItemDomain
    {
        /// <summary>
        /// Non-nullable strings such as ItemCode have no initializer or required modifier, so they
        /// hold null on a new instance until assigned.
        /// </summary>
        public string ItemCode { get; set; }
        public int? Series { get; set; }

        public string ItemName { get; set; }
        public string? ForeignName { get; set; }

        public string MatchCode { get; set; }

        /// <summary>
        /// Typed short?, as in ItemDto, so group codes pass between the two without conversion.
        /// </summary>
        public short? ItemsGroupCode { get; set; }
        public string? BarCode { get; set; }
        /// <summary>
        /// Stock quantities are nullable, so an unset value stays distinct from zero.
        /// </summary>
        public decimal? OnHand { get; set; }
        public decimal? IsCommitted { get; set; }
        public decimal? OnOrder { get; set; }
        public string? InventoryUoMCode { get; set; }
        public string? ProcurementMethod { get; set; }
        public string TreeType { get; set; }
        public string DefaultWarehouse { get; set; }
        public string PreferredVendor { get; set; }
        public int? LeadTime { get; set; }
        public decimal? AvgPrice { get; set; }
        public decimal? NetWeight { get; set; }
        /// <summary>
        /// Settings like batch and serial management are plain strings, and no allowed values are
        /// enforced here.
        /// </summary>
        public string ManageBatchNumbers { get; set; }
        public string ManageSerialNumbers { get; set; }
        public string Valid { get; set; }
        /// <summary>
        /// The active and inactive windows are independent nullable dates, and nothing checks that
        /// a start precedes its end.
        /// </summary>
        public DateTime? ActiveFrom { get; set; }
        public DateTime? ActiveTo { get; set; }
        public string? ActiveRemarks { get; set; }
        public string Frozen { get; set; }
        public DateTime? InactiveFrom { get; set; }
        public DateTime? InactiveTo { get; set; }
        public string? InactiveRemarks { get; set; }
        public string? ItemRemarks { get; set; }
        public DateTime? CreateDate { get; set; }
        public DateTime? UpdateDate { get; set; }
        public string? PictureName { get; set; }
        public string SellItem { get; set; }
        public string PurchaseItem { get; set; }
        public string InventoryItem { get; set; }
        public string PlanningSystem { get; set; }
        public string IssueMethod { get; set; }
        public string Phantom { get; set; }
        public decimal? MinOrderQuantity { get; set; }
        public decimal? ReorderQuantity { get; set; }
        public string SetGlAccountsBy { get; set; }
        public string ValuationMethod { get; set; }
        public string ManageInventoryByWarehouse { get; set; }
        public string CountingUoM { get; set; }
        public decimal? ItemsPerCountingUnit { get; set; }
        public decimal? MinInventory { get; set; }
        public decimal? MaxInventory { get; set; }
        public string PurchaseUoM { get; set; }
        public string SalesUoM { get; set; }
        public string ScrapTableCode { get; set; }
        public decimal? Scrap { get; set; }
        public string IVersionCode { get; set; }
        public string RawMaterialCode { get; set; }
        public string MaterialGroupCode { get; set; }
        public string WareHouseRuleCode { get; set; }
        public string CalculationSchemaCode { get; set; }
        public decimal? LotSize { get; set; }
        public decimal? CalcLotSize { get; set; }
        public decimal? CalcLotSizeProductionUnit { get; set; }
        public string DinStandard { get; set; }
        public string DrawingNumber { get; set; }
        /// <summary>
        /// Kept apart from LeadTime; both are unconstrained int? values.
        /// </summary>
        public int? BeasLeadTime { get; set; }
        public string Disposition { get; set; }
        public string ResponsiblePerson { get; set; }
        public string CostCenter { get; set; }
        public int? LotSizeProductionUoM { get; set; }
        public string BatchSerialDetermination { get; set; }
        public string ProductionRelease { get; set; }
        public string MPS { get; set; }
        public int? Priority { get; set; }
        public decimal? SpecificGravity { get; set; }
        public decimal? GrossWeight { get; set; }
        public string CountryOfOrigin { get; set; }
        public decimal? ShelfLife { get; set; }
        public decimal? CalculationPrice { get; set; }
        public int? VersionControl { get; set; }
        public string Accumulation { get; set; }
    }
}
