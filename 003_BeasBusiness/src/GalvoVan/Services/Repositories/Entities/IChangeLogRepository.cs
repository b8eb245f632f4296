using BeasBusiness.Models.ChangeLog;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// Every write returns the ids of the rows it created. Only WriteInfoRangeAsync promises input
/// order; WriteChangesAsync does not.
/// </summary>
public interface IChangeLogRepository
{
  /// <summary>Persists one informative change-log row and returns its id.</summary>
  Task<int> WriteInfoAsync(ChangeLogInfoEntry entry, CancellationToken ct = default);

  /// <summary>Writes several informative rows and returns their ids in the order given.</summary>
  Task<IReadOnlyList<int>> WriteInfoRangeAsync(
    IReadOnlyCollection<ChangeLogInfoEntry> entries, CancellationToken ct = default);

  /// <summary>
  /// Writes change-log rows for changed fields and returns their ids.
  /// </summary>
  Task<IReadOnlyList<int>> WriteChangesAsync(
    IReadOnlyCollection<ChangeLogChangeEntry> entries, CancellationToken ct = default);

  /// <summary>True when a change-log row exists for the type and the first identifier.</summary>
  Task<bool> ExistsForMaintenanceNumberAsync(string type, string key, CancellationToken ct = default);

  /// <summary>The rows of the type and the first identifier, newest first.</summary>
  Task<List<ChangeLogEntryDto>> GetByTypeAndKeyAsync(string type, string key, CancellationToken ct = default);

  /// <summary>The rows of the type and the first identifier, newest first.</summary>
  Task<List<ChangeLogEntryDto>> GetByEntityKeyAsync(string type, string key, CancellationToken ct = default);
}
