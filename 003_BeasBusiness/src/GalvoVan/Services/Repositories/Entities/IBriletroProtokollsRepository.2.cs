using GalvoVan.Models.BriletroProtokoll;

namespace GalvoVan.Services.Repositories.Entities;

/// <summary>
/// top caps the row count. A null minPriority applies no priority filter.
/// </summary>
public interface IBriletroProtokollsRepository
{
    /// <summary>The newest rows, optionally only <c>priority &gt;= minPriority</c>.</summary>
    Task<List<BriletroProtokollDto>> GetRecentAsync(int top, int? minPriority = null, CancellationToken cancellationToken = default);
}
