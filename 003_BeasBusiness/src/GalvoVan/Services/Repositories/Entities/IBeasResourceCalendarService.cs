namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// Regeneration of the resource calendar.
/// </summary>
public interface IBeasResourceCalendarService
{
  /// <summary>
  /// Regenerates one resource over the given window.
  /// </summary>
  Task RegenerateAsync(
    string resourceCode, DateTime fromDate, DateTime toDate,
    string currentUser, bool aggregateGroup = true);

  /// <summary>
  /// Re-sums the group of <paramref name="groupCode"/> over the given window.
  /// </summary>
  Task AggregateGroupAsync(string groupCode, DateTime fromDate, DateTime toDate);

  /// <summary>
  /// Recomputes one resource's calendar.
  /// </summary>
  Task RecomputeAsync(string resourceCode, string currentUser);

  /// <summary>
  /// The end of the calendar horizon from <paramref name="fromDate"/> on.
  /// </summary>
  Task<DateTime> GetHorizonEndAsync(DateTime fromDate);
}
