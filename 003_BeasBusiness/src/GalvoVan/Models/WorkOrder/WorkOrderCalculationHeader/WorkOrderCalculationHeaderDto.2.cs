/*
 * Outward shape of a calculation header row. Only the four identifying ids carry Range checks:
 * DocEntry must be at least 1, while the others allow 0. Quantities, hours and flags are
 * non-nullable, so they read 0 or false when not set, even where the source column is null.
 */
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.WorkOrder.WorkOrderCalculationHeader;

public class WorkOrderCalculationHeaderDto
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
    public string? Description { get; set; }

    public string? SchemaId { get; set; }
    public string? CalcTypeId { get; set; }
    public DateTime? CalcDate { get; set; }
    public string? Info { get; set; }
    public string? Valuation { get; set; }
    public string? ValuationType { get; set; }
    public DateTime? ValuationFrom { get; set; }
    public DateTime? ValuationTo { get; set; }

    public decimal PlannedQuantity { get; set; }
    public decimal ActualQuantity { get; set; }
    /// <summary>
    /// Hours, whereas the database class stores minutes.
    /// </summary>
    public decimal PlannedTimeHours { get; set; }
    public decimal ActualTimeHours { get; set; }
    public bool Overhead { get; set; }

    public decimal ReceiptQuantity { get; set; }
    public decimal NewReceiptQuantity { get; set; }
    public decimal PastReceiptQuantity { get; set; }
    public bool IsClosed { get; set; }

    /// <summary>
    /// LotSizeCalc, like Description, has no counterpart column in WorkOrderCalculationHeaderDB.
    /// </summary>
    public decimal LotSizeCalc { get; set; }
}
