/*
 * Carries one calculation header for a work-order line. Range attributes constrain only the four
 * integer identifiers. The other fields hold descriptive text, valuation settings, planned and
 * actual quantities and hours, and receipt quantities.
 */
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.WorkOrder.WorkOrderCalculationHeader;

public class WorkOrderCalculationHeaderDto
{
    /// <summary>
    /// DocEntry must be at least 1, while LineNumber, CalcNrId and CalcHeaderId may be 0, and any
    /// negative value fails validation.
    /// </summary>
    [Range(1, int.MaxValue)]
    public required int DocEntry { get; set; }

    [Range(0, int.MaxValue)]
    public required int LineNumber { get; set; }

    [Range(0, int.MaxValue)]
    public required int CalcNrId { get; set; }

    [Range(0, int.MaxValue)]
    public required int CalcHeaderId { get; set; }
    public string? Description { get; set; }
    public string? SchemaId { get; set; }
    public string? CalcTypeId { get; set; }
    public DateTime? CalcDate { get; set; }
    public string? Info { get; set; }
    public string? Valuation { get; set; }
    public string? ValuationType { get; set; }
    public DateTime? ValuationFrom { get; set; }
    public DateTime? ValuationTo { get; set; }
    /// <summary>
    /// Quantities and hours are non-nullable decimals with no range checks, so an unset value reads
    /// as 0 and negatives are accepted.
    /// </summary>
    public decimal PlannedQuantity { get; set; }
    public decimal ActualQuantity { get; set; }
    public decimal PlannedTimeHours { get; set; }
    public decimal ActualTimeHours { get; set; }
    public bool Overhead { get; set; }
    public decimal ReceiptQuantity { get; set; }
    public decimal NewReceiptQuantity { get; set; }
    public decimal PastReceiptQuantity { get; set; }
    public bool IsClosed { get; set; }
    public decimal LotSizeCalc { get; set; }
    public string? Uom { get; set; }
}
