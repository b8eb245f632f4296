/*
 * Carries the values a time receipt form starts from for one operation, identified by DocEntry and
 * two line numbers. It also holds that operation's resource, cost and quantity defaults, its
 * closed and locked flags, and the tools and parallel positions a user can pick from.
 */
using System;
using System.Collections.Generic;

namespace BeasBusiness.Models.TimeReceipt;

public class TimeReceiptDefaultsDto
{
    public int DocEntry {get; set;}
    public int LineNumber {get; set;}
    public int LineNumber2 {get; set;}
    public int? Barcode {get; set;}
    public string? OrderName {get; set;}
    public string? CustomerName {get; set;}
    public string? ItemCode {get; set;}
    public string? ItemName {get; set;}
    public string? Activity {get; set;}
    public string? ResourceId {get; set;}
    public string? ResourceName {get; set;}
    public bool ExternalWork {get; set;}
    public bool CostExtended {get; set;}
    public string? DefaultCostCenter {get; set;}
    public string? DefaultCostElementId {get; set;}
    public decimal? PlannedQuantity {get; set;}
    public decimal? OpenQuantity {get; set;}
    public string? RUoM {get; set;}
    public decimal? RUoMFactor {get; set;}
    public bool OverheadOrder {get; set;}
    public bool OperationClosed {get; set;}
    public bool PositionClosed {get; set;}
    public bool OrderLocked {get; set;}
    public bool TimeBookingLocked {get; set;}
    public string? DefaultToolCode {get; set;}
    /// <summary>
    /// Both lists default to empty arrays, so a consumer can enumerate them without a null check
    /// unless null is assigned.
    /// </summary>
    public IReadOnlyList<TimeReceiptToolDto> Tools {get; set;} = Array.Empty<TimeReceiptToolDto>();
    public IReadOnlyList<TimeReceiptParallelPositionDto> ParallelPositions {get; set;} = Array.Empty<TimeReceiptParallelPositionDto>();
}
