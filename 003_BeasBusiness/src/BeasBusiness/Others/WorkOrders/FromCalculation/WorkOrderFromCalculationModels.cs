/*
 * Holds the data for building work order records from a calculation. Caller input and its settings
 * go in, together with prefetched lookup tables. A result object collects positions, materials,
 * routings, tools and WIP account requests. The input and lookup types are immutable records,
 * while the result's lists are filled in place.
 */
using BeasBusiness.Models.WorkOrder.WorkOrderMaterial;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting.WorkOrderRoutingDALROREL;

namespace BeasBusiness.Others.WorkOrders.FromCalculation;

/// <summary>
/// Init-only properties keep the defaults shown when left unset, so `new
/// WorkOrderFromCalculationSettings()` gives steps of 10, CostPer 1, both scrap options 1 and all
/// flags false.
/// </summary>
internal sealed record WorkOrderFromCalculationSettings
{
    public int BomStep { get; init; } = 10;
    public int RoutingStep { get; init; } = 10;
    public int CostPer { get; init; } = 1;
    public bool TakeInactiveOperations { get; init; }
    public int RoutingMaterialScrapBehavior { get; init; } = 1;
    public int MaterialScrapCalculation { get; init; } = 1;
    public bool RenumberBom { get; init; }
    public bool RenumberRouting { get; init; }
}

/// <summary>
/// Required members must be set in the object initializer or the code will not compile; the
/// nullable members stay null when omitted.
/// </summary>
internal sealed record WorkOrderFromCalculationInput
{
    public required int DocEntry { get; init; }
    public required int LastLineNumber { get; init; }
    public required decimal Quantity { get; init; }
    public required DateTime DeliveryDate { get; init; }
    public string? ShortVariant { get; init; }
    public int? ConfigurationId { get; init; }
    public string? Project { get; init; }
    public int? SalesOrderDocNum { get; init; }
    public int? SalesOrderLine { get; init; }
    public int? BaseEntry { get; init; }
    public required string User { get; init; }
    public required DateTime Now { get; init; }
    public required WorkOrderFromCalculationSettings Settings { get; init; }
}

/// <summary>
/// Each dictionary starts as an empty instance, so lookups are non-null unless a caller assigns
/// null.
/// </summary>
internal sealed record WorkOrderFromCalculationLookups
{
    public string? CalculationWarehouse { get; init; }
    /// <summary>
    /// Keys here and in ActiveUnits match case-insensitively, so "abc" and "ABC" find the same
    /// entry.
    /// </summary>
    public IReadOnlyDictionary<string, string> ItemDefaultWarehouses { get; init; } =
        new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    public IReadOnlyDictionary<string, HashSet<string>> ActiveUnits { get; init; } =
        new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// The remaining three dictionaries use the default string comparer, so their keys are
    /// case-sensitive.
    /// </summary>
    public IReadOnlyDictionary<string, (decimal? PreWarm, decimal? SubsequentWarm)> TimeTypePercents { get; init; } =
        new Dictionary<string, (decimal? PreWarm, decimal? SubsequentWarm)>();
    public IReadOnlyDictionary<string, int?> ToolApsViews { get; init; } =
        new Dictionary<string, int?>();
    public IReadOnlyDictionary<string, (int? Machine, int? Resource)> Resources { get; init; } =
        new Dictionary<string, (int? Machine, int? Resource)>();
}

internal sealed record WipAccountRequest(
    WorkOrderPositionDB Position,
    string ItemCode,
    string? Warehouse);

/// <summary>
/// The lists are get-only and start empty, so entries are added in place and the list instances
/// cannot be replaced.
/// </summary>
internal sealed class WorkOrderFromCalculationResult
{
    public List<WorkOrderPositionDB> Positions { get; } = [];
    public List<WorkOrderMaterialDB> Materials { get; } = [];
    public List<WorkOrderRoutingDB> Routings { get; } = [];
    public List<WorkOrderRoutingTUPADB> Tools { get; } = [];
    public List<WipAccountRequest> WipAccountRequests { get; } = [];
}
