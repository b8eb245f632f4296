/*
 * Carries an APS scenario to and from callers with the same fields as ApsScenarioDB. The
 * one-character hide flags and the nullable int default marker appear here as plain bools, while
 * PlannedFilter and CalculationMode stay strings.
 */
namespace BeasBusiness.Models.ApsScenario;

public class ApsScenarioDto
{
    /// <summary>
    /// Required, so an instance can't be built without the scenario key.
    /// </summary>
    public required string Id { get; set; }

    public string? Description { get; set; }

    /// <summary>
    /// A non-null bool, so a null or missing marker on the entity side has to become either true or
    /// false.
    /// </summary>
    public bool IsDefault { get; set; }

    public string? ResourceGroup { get; set; }

    public string? Planner { get; set; }

    public string? Project { get; set; }

    /// <summary>
    /// Each of the three hide flags is a bool here but a single-character string on the entity.
    /// </summary>
    public bool HidePrinted { get; set; }

    public bool HideStarted { get; set; }

    public bool HideLocked { get; set; }

    public string? PlannedFilter { get; set; }

    public int? StartWindowDays { get; set; }

    public int? DeliveryWindowDays { get; set; }

    public string? FilterItemGroups { get; set; }

    public string? FilterMaterialGroups { get; set; }

    public string? FilterItemPlanners { get; set; }

    public string? FilterItemProperties { get; set; }

    public string? FilterString { get; set; }

    public string? FilterPriorities { get; set; }

    public string? FilterWorkOrderTypes { get; set; }

    public string? FilterBranches { get; set; }

    public string? CalculationMode { get; set; }

    public string? CalculationStatus { get; set; }

    public DateTime? CalculationStart { get; set; }

    public DateTime? CalculationEnd { get; set; }

    public DateTime? LastStatusUpdate { get; set; }

    public int? CalculationDuration { get; set; }

    public int? CalculatedOrders { get; set; }

    public DateTime? CreatedTimestamp { get; set; }

    public string? CreatedUser { get; set; }

    public DateTime? ModifiedTimestamp { get; set; }

    public string? ModifiedUser { get; set; }
}
