using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.WorkOrder.WorkOrderCalculationSchema;

/// <summary>
/// This DTO has PlannedFix, but the mapped table type has no matching column, so the value must
/// come from somewhere else or stay 0.
/// </summary>
public class WorkOrderCalculationSchemaDto
{
    [Range(1, int.MaxValue)]
    public required int DocEntry { get; set; }
    [Range(0, int.MaxValue)]
    public required int LineNumber { get; set; }

    /// <summary>Calculation run identifier.</summary>
    [Range(0, int.MaxValue)]
    public required int CalcNrId { get; set; }
    /// <summary>Schema-line identifier within the calculation run.</summary>
    [Range(0, int.MaxValue)]
    public required int CalcHeaderId { get; set; }

    /// <summary>Sort id.</summary>
    public int? SortOrder { get; set; }
    /// <summary>Description (text).</summary>
    public string? Description { get; set; }

    /// <summary>Actual marginal costs ("GK ist").</summary>
    public decimal ActualMargCosts { get; set; }
    /// <summary>Actual fixed costs (journal sum fix).</summary>
    public decimal ActualFix { get; set; }
    /// <summary>Actual full costs ("VK ist").</summary>
    public decimal ActualFullCosts { get; set; }
    /// <summary>Planned marginal costs ("GK Soll").</summary>
    public decimal PlannedMargCosts { get; set; }
    /// <summary>Planned fixed costs.</summary>
    public decimal PlannedFix { get; set; }
    /// <summary>Planned full costs ("VK Soll").</summary>
    public decimal PlannedFullCosts { get; set; }

    /// <summary>Color/formatting value.</summary>
    public int? ColorValue { get; set; }
}
