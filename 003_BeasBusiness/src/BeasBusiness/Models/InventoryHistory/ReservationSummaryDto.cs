/*
 * Reservation line keyed by DocEntry and LineNum, with item, warehouse, bin, distribution number,
 * quantity, lock level, creator and reservation type.
 */
namespace BeasBusiness.Models.InventoryHistory;

public class ReservationSummaryDto
{
  public int DocEntry { get; set; }

  public int LineNum { get; set; }

  /// <summary>
  /// BaseType and the three base ids are all optional, so a reservation can exist without a base
  /// document reference.
  /// </summary>
  public string? BaseType { get; set; }

  public int? BaseDocEntry { get; set; }

  public int? BaseLineNum { get; set; }

  public int? BaseLineNum2 { get; set; }

  public string? ItemCode { get; set; }

  public string? Description { get; set; }

  public string? WarehouseCode { get; set; }

  public string? BinCode { get; set; }

  public string? DistNumber { get; set; }

  public decimal Quantity { get; set; }

  public string? InvLockLevel { get; set; }

  public string? CreatedBy { get; set; }

  public string? ReservationType { get; set; }
}
