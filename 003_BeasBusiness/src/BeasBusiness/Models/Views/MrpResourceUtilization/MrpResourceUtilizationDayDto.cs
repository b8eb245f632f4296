namespace BeasBusiness.Models.Views.MrpResourceUtilization;

/// <summary>
/// Daily contribution of one manufacturing resource to the role-based MRP resource utilization view.
/// Each quantity characterizes the role the work order component has at that date: forecast and
/// production are bound future orders, sales are firm sales demand.
/// </summary>
public class MrpResourceUtilizationDayDto
{
    /// <summary>
    /// One instance per day of the scenario period; the day list is ordered by this date.
    /// </summary>
    public DateTime Date { get; set; }

    /// <summary>Bound future orders whose reference does not point to a sales demand, e.g. a stock placed production.</summary>
    public decimal Forecast { get; set; }

    /// <summary>Firm work order components backed by a sales demand.</summary>
    public decimal Sales { get; set; }

    /// <summary>Bound future orders sustained by an MRP proposal, measured by the quantity that became a proposal in this scenario.</summary>
    public decimal Production { get; set; }

    /// <summary>
    /// Capacity of the resource on this day, to compare against the sum of the three quantities.
    /// </summary>
    public decimal Capacity { get; set; }
}
