namespace BeasBusiness.Others.WorkOrders;

/// <summary>
/// Reservation type codes of work orders.
/// </summary>
internal static class WorkOrderReservationTypes
{
  /// <summary>
  /// The values must match the existing codes exactly, case included.
  /// </summary>
  public const string WorkOrderLink = "wo";
  public const string Inflow = "P";
  public const string ParkedByClose = "A";
}
