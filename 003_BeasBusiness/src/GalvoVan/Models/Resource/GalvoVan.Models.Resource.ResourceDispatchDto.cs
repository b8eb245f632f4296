/*
 * Holds one row of a resource dispatch list: the document entry and line, the operation sequence
 * as both text and an internal number, the resource, and sales order, customer, item, quantity and
 * project data. It has no logic. DocEntry and LineNumber are plain ints that default to 0, and
 * every other property is nullable.
 */
using System;

namespace BeasBusiness.Models.Resource;

public class ResourceDispatchDto
{
    public int DocEntry { get; set; }

    public int LineNumber { get; set; }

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

    public decimal? Quantity { get; set; }

    public string? PositionUom { get; set; }

    public decimal? ReportedQuantity { get; set; }

    public decimal? OpenQuantity { get; set; }

    public string? Project { get; set; }

    public string? Din { get; set; }

    public string? RawMaterial { get; set; }

    public string? MatchCode { get; set; }

    public string? DrawingNumber { get; set; }

    public string? ItemGroup { get; set; }

    public decimal? TimeHours { get; set; }

    /// <summary>
    /// Start and end dates come in pairs: total, transit, main and idle. Nothing here checks that a
    /// start comes before its end.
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
