/*
 * Extends an MRP result row with the fields needed to turn it into a procurement proposal, and
 * copies a result row into that shape. ToProposal builds a fresh MrpProposalDto through an object
 * initializer that sets only inherited MrpResultDto properties. Every proposal-specific property
 * therefore keeps its default until the caller fills it: Quantity and PurchaseQuantity are 0,
 * ProposedDeliveryDate is DateTime.MinValue, Action is an empty string, and the nullable ones are
 * null.
 */
using BeasBusiness.Models.MrpResult;

namespace BeasBusiness.Models.MrpProposal;

/// <summary>
/// Because it derives from MrpResultDto, a proposal can be passed wherever a result row is
/// expected, and calling ToProposal on a proposal returns a new one with all proposal fields reset
/// to their defaults.
/// </summary>
public class MrpProposalDto : MrpResultDto
{
    // Order quantity to request: the BOM requirement expanded to whole order multiples,
    // truncated to the std. purchase unit pack size and at least the minimum order quantity
    public decimal Quantity { get; set; }

    /// <summary>
    /// ToProposal does not set this, and it is separate from Quantity; it stays 0 until the code
    /// building the proposal assigns it.
    /// </summary>
    public decimal PurchaseQuantity { get; set; }

    // Requirement date of the proposal; becomes the due date on procurement requests
    public DateTime ProposedDeliveryDate { get; set; }

    // Lead-time offset ahead of the requirement date
    public DateTime? OrderDate { get; set; }

    /// <summary>
    /// The Proposed values and Supplier start null or false after ToProposal, even when the copied
    /// Price, Currency, IsGrossPrice and CardCode are set; a proposal only carries them once they
    /// are filled in separately.
    /// </summary>
    public decimal? ProposedPrice { get; set; }
    public string? ProposedCurrency { get; set; }
    public bool ProposedIsGrossPrice { get; set; }
    public string? Supplier { get; set; }

    // Blanket agreement the supplier price was taken from
    public int? AgreementNumber { get; set; }

    // Action for the procurement request: "C" = create new, "U" = update an existing
    // request, "R" = refresh the existing request
    public string Action { get; set; } = "";
}

/// <summary>
/// Internal and static, so ToProposal is used as an extension call, row.ToProposal(), and only
/// inside this assembly.
/// </summary>
internal static class MrpProposalMapper
{
    // Shared shaping of the proposal-relevant parts of an MRP result row
    public static MrpProposalDto ToProposal(this MrpResultDto row) => new()
    {
        ScenarioId = row.ScenarioId,
        ItemCode = row.ItemCode,
        ItemVersion = row.ItemVersion,
        ItemName = row.ItemName,
        ProductionInflow = row.ProductionInflow,
        ProductionOutflow = row.ProductionOutflow,
        PurchaseInflow = row.PurchaseInflow,
        SalesDemand = row.SalesDemand,
        OnHand = row.OnHand,
        Balance = row.Balance,
        MinLevel = row.MinLevel,
        MaxLevel = row.MaxLevel,
        OrderQuantity = row.OrderQuantity,
        ReorderQuantity = row.ReorderQuantity,
        Reservation = row.Reservation,
        Price = row.Price,
        Currency = row.Currency,
        CardCode = row.CardCode,
        LeadTime = row.LeadTime,
        DeliveryDate = row.DeliveryDate,
        RequirementDate = row.RequirementDate,
        Project = row.Project,
        PurchaseFactor = row.PurchaseFactor,
        Priority = row.Priority,
        FirstDemand = row.FirstDemand,
        UDF1 = row.UDF1,
        UDF2 = row.UDF2,
        UDF3 = row.UDF3,
        BranchId = row.BranchId,
        Week1 = row.Week1, Week2 = row.Week2, Week3 = row.Week3, Week4 = row.Week4,
        Week5 = row.Week5, Week6 = row.Week6, Week7 = row.Week7, Week8 = row.Week8,
        Week9 = row.Week9, Week10 = row.Week10, Week11 = row.Week11, Week12 = row.Week12,
        Week13 = row.Week13, Week14 = row.Week14, Week15 = row.Week15, Week16 = row.Week16,
        Week17 = row.Week17, Week18 = row.Week18,
        DirectItem = row.DirectItem,
        Mrp = row.Mrp,
        ProcurementMethod = row.ProcurementMethod,
        IsMake = row.IsMake,
        IsBuy = row.IsBuy,
        IsOrderRelated = row.IsOrderRelated,
        IsSalesItem = row.IsSalesItem,
        IsPurchaseItem = row.IsPurchaseItem,
        MaterialGroup = row.MaterialGroup,
        DrawingNumber = row.DrawingNumber,
        Din = row.Din,
        MatchCode = row.MatchCode,
        RawMaterial = row.RawMaterial,
        ByWarehouse = row.ByWarehouse,
        DefaultWarehouse = row.DefaultWarehouse,
        ReleaseProduction = row.ReleaseProduction,
        IsProductionBlocked = row.IsProductionBlocked,
        ManagedByBatch = row.ManagedByBatch,
        ManagedBySerial = row.ManagedBySerial,
        ValidFor = row.ValidFor,
        ValidFrom = row.ValidFrom,
        ValidTo = row.ValidTo,
        FrozenFor = row.FrozenFor,
        FrozenFrom = row.FrozenFrom,
        FrozenTo = row.FrozenTo,
        IsLocked = row.IsLocked,
        InventoryUom = row.InventoryUom,
        PurchaseUom = row.PurchaseUom,
        PurchaseUnitFactor = row.PurchaseUnitFactor,
        SalesUom = row.SalesUom,
        SalesUnitFactor = row.SalesUnitFactor,
        OrderMultiple = row.OrderMultiple,
        MinimumOrderQuantity = row.MinimumOrderQuantity,
        Inflow = row.Inflow,
        Outflow = row.Outflow,
        AvailableStock = row.AvailableStock,
        Shortfall = row.Shortfall,
        WarehouseShortage = row.WarehouseShortage,
        ReplenishmentStock = row.ReplenishmentStock,
        CardName = row.CardName,
        DefaultVendor = row.DefaultVendor,
        BlanketAgreementId = row.BlanketAgreementId,
        BlanketAgreementNumber = row.BlanketAgreementNumber,
        IsGrossPrice = row.IsGrossPrice,
        HasPastPlanning = row.HasPastPlanning
    };
}
