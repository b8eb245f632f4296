using BeasBusiness.Models.ChangeLog;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// Repository for the legacy change-log table (<c>AA_ProtoInfo</c>). Write-only
/// from this connector — the Protokoll web-app stays the interactive consumer and
/// table owner.
/// </summary>
public interface IChangeLogRepository
{
    /// <summary>
    /// Single-row form that returns the assigned protocol number. For several rows use
    /// WriteInfoRangeAsync, so they commit together in one SaveChanges.
    /// </summary>
    Task<int> WriteInfoAsync(ChangeLogInfoEntry entry, CancellationToken ct = default);

    /// <summary>
    /// Batch form: all rows go in ONE <c>SaveChanges</c> call (EF wraps it in an
    /// implicit transaction), so the requests are all-or-nothing and costs one round-trip
    /// instead of N.
    /// Returns the assigned protocol numbers in input order.
    /// </summary>
    Task<IReadOnlyList<int>> WriteInfoRangeAsync(
        IReadOnlyCollection<ChangeLogInfoEntry> entries, CancellationToken ct = default);
}
