using System.Linq.Expressions;
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.BeasProtokoll;
using BeasBusiness.Models.BeasProtokoll;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.BeasProtokolls;

/// <summary>
/// Concrete BEAS_PROTOKOLL repository — a thin read-model over the scenario-execution
/// trail, registered via
/// <c>services.AddScoped&lt;IBeasProtokollsRepository, BeasProtokollsService&gt;()</c>.
/// </summary>
public class BeasProtokollsService : IBeasProtokollsRepository
{
    /// <summary>Default number of recent entries returned when no <c>$top</c> is given.</summary>
    public const int DEFAULT_TOP = 50;

    /// <summary>Hard cap on a single fetch — the trail is a best-effort log, not an export.</summary>
    public const int MAX_TOP = 200;

    private readonly BeasDbContext beasContext;

    public BeasProtokollsService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }

    /// <summary>
    /// The result is always capped: top of zero or below means 50, and anything above 200 is cut to
    /// 200 (for example top 500 returns at most 200 rows).
    /// </summary>
    public async Task<List<BeasProtokollDto>> GetRecentAsync(int top, int? minPriority = null,
        CancellationToken cancellationToken = default)
    {
        // Zero and negative values count as no limit given and fall back to the default, never to
        // an empty result.
        int take = top <= 0 ? DEFAULT_TOP : Math.Min(top, MAX_TOP);

        // Rows with Deleted null or 0 count as live; any other value hides the row.
        IQueryable<BeasProtokollDB> query = beasContext.BeasProtokolls.AsNoTracking()
            .Where(p => p.Deleted == null || p.Deleted == 0);

        // Optional event-weight floor (1 = info, 2 = alarm, 3 = error) — a null priority
        // counts as 0.
        if (minPriority.HasValue)
        {
            int floor = minPriority.Value;
            // The floor is copied into a local before the query is built, so the query uses a
            // fixed value.
            query = query.Where(p => (p.Priority ?? 0) >= floor);
        }

        // Nr descending means newest first, assuming Nr grows with each insert; Take comes after
        // the ordering, so the newest rows are kept.
        return await query
            .OrderByDescending(p => p.Nr)
            .Take(take)
            .Select(BeasProtokollMapper.FromDbToDto)
            .ToListAsync(cancellationToken);
    }
}
