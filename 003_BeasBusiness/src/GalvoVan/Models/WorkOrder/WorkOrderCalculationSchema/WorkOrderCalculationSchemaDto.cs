/*
 * Carries one calculation schema line's key and cost figures, with range checks on the key fields.
 */
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.WorkOrder.WorkOrderCalculationSchema;

public class WorkOrderCalculationSchemaDto
{
    /// <summary>
    /// DocEntry must be at least 1, while the other key parts accept 0. These ranges apply only
    /// when DataAnnotations validation runs, and "required" forces all four to be set at creation.
    /// </summary>
    [Range(1, int.MaxValue)] public required int DocEntry { get; set; }

    [Range(0, int.MaxValue)] public required int LineNumber { get; set; }

    [Range(0, int.MaxValue)] public required int CalcNrId { get; set; }

    [Range(0, int.MaxValue)] public required int CalcHeaderId { get; set; }

    public int? SortOrder { get; set; }

    public string? Description { get; set; }

    public short? Type { get; set; }

    public decimal ActualMargCosts { get; set; }

    public decimal ActualFix { get; set; }

    public decimal ActualFullCosts { get; set; }

    public decimal PlannedMargCosts { get; set; }

    public decimal PlannedFix { get; set; }

    public decimal PlannedFullCosts { get; set; }
    
    public int? ColorValue { get; set; }
}
