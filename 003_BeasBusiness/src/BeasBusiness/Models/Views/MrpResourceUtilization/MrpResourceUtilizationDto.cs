namespace BeasBusiness.Models.Views.MrpResourceUtilization;

/// <summary>
/// Utilization of one manufacturing resource in one MRP scenario, aggregated over the scenario
/// period by device code, i.e. by the work center default resource of the operations.
/// The three quantities are rough estimates derived from the MRP phase model: a
/// component counts as sales demand if its direct reference is a sales demand, as production
/// if its reference is an MRP proposal and otherwise as forecast.
/// </summary>
public class MrpResourceUtilizationDto
{
    /// <summary>
    /// Scenario the utilization belongs to; together with ResourceCode it identifies the row.
    /// </summary>
    public int ScenarioId { get; set; }

    /// <summary>Device code of the resource, matches the capacity view resource code.</summary>
    public required string ResourceCode { get; set; }

    /// <summary>
    /// Null when the resource has no description.
    /// </summary>
    public string? Description { get; set; }

    /// <summary>Forecast estimate: bound future orders whose reference does not point to a sales demand, e.g. a stock placed production.</summary>
    public decimal Forecast { get; set; }

    /// <summary>Sales estimate: firm work order components backed by a sales demand.</summary>
    public decimal Sales { get; set; }

    /// <summary>Production estimate: bound future orders sustained by an MRP proposal.</summary>
    public decimal Production { get; set; }

    /// <summary>Processed hours of work.</summary>
    public decimal Workload { get; set; }

    /// <summary>Daily capacity in hours.</summary>
    public decimal Capacity { get; set; }

    /// <summary>True if the operation-only workload of the status quo model uses more than the daily capacity on at least one day. Workload without operations is planned on a uniform basis.</summary>
    public bool IsOverloaded { get; set; }

    /// <summary>Operation-only workload of the status quo model in percent of capacity, rounded. Null if the scenario ran without the status quo model.</summary>
    public decimal? LoadPercent { get; set; }
}
