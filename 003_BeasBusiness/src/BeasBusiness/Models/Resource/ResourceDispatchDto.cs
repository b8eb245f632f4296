/*
 * Carries one dispatch row of a resource's operation: identifying numbers, sales order, customer
 * and item context, quantities, planned hours, and a sequence of scheduling dates. It is a plain
 * public data holder with no logic.
 */
using System;

namespace BeasBusiness.Models.Resource;

/// <summary>
/// Dispatch row for a resource.
/// </summary>
public class ResourceDispatchDto
{
    /// <summary>
    /// DocEntry and LineNumber are non-nullable ints, so they default to 0 when a source leaves
    /// them unset.
    /// </summary>
    public int DocEntry { get; set; }
    public int LineNumber { get; set; }
    /// <summary>
    /// The operation sequence appears twice: as text and as a nullable internal number.
    /// </summary>
    public string? OperationSequence { get; set; }
    public int? OperationSequenceInternal { get; set; }
    public string? Resource { get; set; }
    public string? Description { get; set; }
    public string? SalesOrder { get; set; }
    public string? CustomerCode { get; set; }
    public string? CustomerName { get; set; }
    public string? ItemCode { get; set; }
    public string? ItemName { get; set; }
    public string? Type { get; set; }
    /// <summary>
    /// Quantities are nullable; OpenQuantity is stored as given and is not derived here from
    /// Quantity and ReportedQuantity.
    /// </summary>
    public decimal? Quantity { get; set; }
    public decimal? ReportedQuantity { get; set; }
    public decimal? OpenQuantity { get; set; }
    public string? Project { get; set; }
    public string? Din { get; set; }
    public string? RawMaterial { get; set; }
    public string? MatchCode { get; set; }
    public string? DrawingNumber { get; set; }
    public string? ItemGroup { get; set; }

    /// <summary>Planned hours for this operation.</summary>
    public decimal? TimeHours { get; set; }
    /// <summary>
    /// These dates run from TotalStartDate through transit, processing and idle spans to
    /// TotalEndDate; this class does not check that they are in order.
    /// </summary>
    public DateTime? TotalStartDate { get; set; }
    public DateTime? TransitStartDate { get; set; }
    public DateTime? TransitEndDate { get; set; }
    public DateTime? StartDate { get; set; }
    public DateTime? EndDate { get; set; }
    public DateTime? IdleStartDate { get; set; }
    public DateTime? IdleEndDate { get; set; }
    public DateTime? TotalEndDate { get; set; }
}
