/*
 * Public, flat counterpart of MrpScenarioDB with the same fields, except that CalculateSwitch and
 * ResourceScheduling become bool and TotalLines becomes a non-nullable int.
 */
namespace BeasBusiness.Models.MrpScenario;

public class MrpScenarioDto
{
    public int Id { get; set; }
    public string? Description { get; set; }
    public int? BranchId { get; set; }
    public string? BranchName { get; set; }
    public string? BitmapName { get; set; }
    public int? ColorId { get; set; }
    public int? SortId { get; set; }
    public string? CalculationStatus { get; set; }
    /// <summary>
    /// A bool defaults to false, so a DTO built without setting this cannot be told apart from one
    /// whose stored flag meant off.
    /// </summary>
    public bool CalculateSwitch { get; set; }
    public DateTime? LastCalculation { get; set; }
    public string? ItemFrom { get; set; }
    public string? ItemTo { get; set; }
    public string? Order { get; set; }
    public DateTime? StartDate { get; set; }
    public DateTime? EndDate { get; set; }
    public string? RightsEdit { get; set; }
    public string? RightsView { get; set; }
    public string? RightsCalculate { get; set; }
    public bool ResourceScheduling { get; set; }
    public string? AutomaticCalculation { get; set; }
    public int? QuantityMultiLevel { get; set; }
    public int? TimeMultiLevel { get; set; }
    public int TotalLines { get; set; }
}
