namespace BeasBusiness.Others.WorkOrders;

/// <summary>
/// Why a dispatch request was declined, or <see cref="None"/> when it was accepted.
/// </summary>
public enum DispatchRefusal
{
  /// <summary>Accepted.</summary>
  None,

  /// <summary>
  /// Any value other than None means the request was declined.
  /// </summary>
  NotEligible,

  LeadTimeMethod,

  UnportedFeature,

  DoesNotFit,
}
