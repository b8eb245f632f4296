/*
 * Reads the most recent log entries, up to top rows, with an optional minimum priority.
 */
using BeasBusiness.Models.BeasProtokoll;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IBeasProtokollsRepository
{
  Task<List<BeasProtokollDto>> GetRecentAsync(
    int top,
    int? minPriority = null,
    CancellationToken cancellationToken = default);
}
