namespace BeasBusiness.Others.WorkOrders;

/// <summary>
/// Why a scheduling request was declined, or <see cref="None"/> when it was not.
/// </summary>
public enum SchedulingRefusal
{
  /// <summary>Not declined.</summary>
  None,

  /// <summary>
  /// None stays first so that a default value means not declined.
  /// </summary>
  MultiDaySpill,

  CapacityCheckRequired,
}
