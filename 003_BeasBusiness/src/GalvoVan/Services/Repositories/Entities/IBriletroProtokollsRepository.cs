using GalvoVan.Models.BriletroProtokoll;

namespace GalvoVan.Services.Repositories.Entities;

public interface IBriletroProtokollsRepository
{
  /// <summary>
  /// top limits how many entries come back; minPriority is optional.
  /// </summary>
  Task<List<BriletroProtokollDto>> GetRecentAsync(
    int top,
    int? minPriority = null,
    CancellationToken cancellationToken = default);
}
