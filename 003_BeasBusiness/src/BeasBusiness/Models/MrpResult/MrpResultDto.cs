/*
 * Public shape of one MRP result row, as an output of MrpResultDB. It repeats the table's column
 * properties and adds item-master fields (from OITM, as the inline comment says) and results-grid
 * fields. Several fields that are one-character strings in MrpResultDB, such as Shortfall and
 * IsGrossPrice, are bools here.
 */
using System;

namespace BeasBusiness.Models.MrpResult;

/// <summary>
/// This is public, unlike MrpResultDB, so it can leave the assembly. It has no mapping attributes,
/// so nothing here ties it to a table.
/// </summary>
public class MrpResultDto
{
    public int ScenarioId { get; set; }

    /// <summary>
    /// The required modifier means both ItemCode and ItemVersion must be set in every initializer,
    /// which mirrors their key role in MrpResultDB.
    /// </summary>
    public required string ItemCode { get; set; }

    public required string ItemVersion { get; set; }

    /// <summary>
    /// This has no counterpart in MrpResultDB and has to be filled from another source.
    /// </summary>
    public string? ItemName { get; set; }

    public decimal? ProductionInflow { get; set; }

    public decimal? ProductionOutflow { get; set; }

    public decimal? PurchaseInflow { get; set; }

    public decimal? SalesDemand { get; set; }

    public decimal? OnHand { get; set; }

    public decimal? Balance { get; set; }

    public decimal? MinLevel { get; set; }

    public decimal? MaxLevel { get; set; }

    public decimal? OrderQuantity { get; set; }

    public decimal? ReorderQuantity { get; set; }

    public decimal? Reservation { get; set; }

    public decimal? Price { get; set; }

    public string? Currency { get; set; }

    public string? CardCode { get; set; }

    public int? LeadTime { get; set; }

    public DateTime? DeliveryDate { get; set; }

    public DateTime? RequirementDate { get; set; }

    public string? Project { get; set; }

    public decimal? PurchaseFactor { get; set; }

    public int? Priority { get; set; }

    public DateTime? FirstDemand { get; set; }

    public string? UDF1 { get; set; }

    public string? UDF2 { get; set; }

    public string? UDF3 { get; set; }

    public int? BranchId { get; set; }

    public decimal? Week1 { get; set; }

    public decimal? Week2 { get; set; }

    public decimal? Week3 { get; set; }

    public decimal? Week4 { get; set; }

    public decimal? Week5 { get; set; }

    public decimal? Week6 { get; set; }

    public decimal? Week7 { get; set; }

    public decimal? Week8 { get; set; }

    public decimal? Week9 { get; set; }

    public decimal? Week10 { get; set; }

    public decimal? Week11 { get; set; }

    public decimal? Week12 { get; set; }

    public decimal? Week13 { get; set; }

    public decimal? Week14 { get; set; }

    public decimal? Week15 { get; set; }

    public decimal? Week16 { get; set; }

    public decimal? Week17 { get; set; }

    public decimal? Week18 { get; set; }

    public int? DirectItem { get; set; }

    // From OITM
    public string? Mrp { get; set; }

    public string? ProcurementMethod { get; set; }

    /// <summary>
    /// These flags are non-nullable bools, so an instance that never had them set reports false
    /// rather than unknown.
    /// </summary>
    public bool IsMake { get; set; }

    public bool IsBuy { get; set; }

    public bool IsOrderRelated { get; set; }

    public bool IsSalesItem { get; set; }

    public bool IsPurchaseItem { get; set; }

    public string? MaterialGroup { get; set; }

    public string? DrawingNumber { get; set; }

    public string? Din { get; set; }

    public string? MatchCode { get; set; }

    public string? RawMaterial { get; set; }

    public bool ByWarehouse { get; set; }

    public string? DefaultWarehouse { get; set; }

    public bool ReleaseProduction { get; set; }

    public bool IsProductionBlocked { get; set; }

    public bool ManagedByBatch { get; set; }

    public bool ManagedBySerial { get; set; }

    /// <summary>
    /// ValidFor and FrozenFor are bools, each paired with nullable From and To dates that may be
    /// set or left null independently.
    /// </summary>
    public bool ValidFor { get; set; }

    public DateTime? ValidFrom { get; set; }

    public DateTime? ValidTo { get; set; }

    public bool FrozenFor { get; set; }

    public DateTime? FrozenFrom { get; set; }

    public DateTime? FrozenTo { get; set; }

    public bool IsLocked { get; set; }

    public string? InventoryUom { get; set; }

    public string? PurchaseUom { get; set; }

    /// <summary>
    /// This is a separate property from PurchaseFactor above, even though both are nullable
    /// decimals.
    /// </summary>
    public decimal? PurchaseUnitFactor { get; set; }

    public string? SalesUom { get; set; }

    public decimal? SalesUnitFactor { get; set; }

    public decimal? OrderMultiple { get; set; }

    public decimal? MinimumOrderQuantity { get; set; }

    // From the wizard results grid
    public decimal Inflow { get; set; }

    /// <summary>
    /// Inflow, Outflow and AvailableStock are non-nullable and default to 0. The matching table
    /// quantities, by contrast, can be null.
    /// </summary>
    public decimal Outflow { get; set; }

    public decimal AvailableStock { get; set; }

    public decimal? ReplenishmentStock { get; set; }

    /// <summary>
    /// This is a bool here, while the table stores a one-character string.
    /// </summary>
    public bool Shortfall { get; set; }

    public int? WarehouseShortage { get; set; }

    public string? CardName { get; set; }

    public string? DefaultVendor { get; set; }

    public int? BlanketAgreementId { get; set; }

    /// <summary>
    /// BlanketAgreementId and BlanketAgreementNumber are two separate ints. Only BlanketAgreementId
    /// has a column in MrpResultDB.
    /// </summary>
    public int? BlanketAgreementNumber { get; set; }

    public bool IsGrossPrice { get; set; }

    /// <summary>
    /// This has no column in MrpResultDB.
    /// </summary>
    public bool HasPastPlanning { get; set; }
}
