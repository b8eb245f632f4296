/*
 * Returns the newest protocol entries that are not marked deleted, optionally only those at or
 * above a priority, mapped to DTOs inside the database query.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.BeasProtokoll;
using BeasBusiness.Models.BeasProtokoll;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.BeasProtokolls
{
    public class BeasProtokollsService : IBeasProtokollsRepository
    {
        public const int DEFAULT_TOP = 50;
        public const int MAX_TOP = 200;

        private readonly BeasDbContext beasContext;
        public BeasProtokollsService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }

        public async Task<List<BeasProtokollDto>> GetRecentAsync(int top, int? minPriority = null, CancellationToken cancellationToken = default)
        {
            // A non-positive top falls back to 50 and larger values are capped at 200: top 0 gives
            // 50, top 500 gives 200, top 30 stays 30.
            int fetchCount = top <= 0 ? DEFAULT_TOP : Math.Min(top, MAX_TOP);

            IQueryable<BeasProtokollDB> query = beasContext.BeasProtokolls
                .AsNoTracking()
                .Where(p => p.Deleted == null || p.Deleted == 0);
            // A null priority counts as 0, so with minPriority 1 the entries that have no priority
            // are dropped.
            if (minPriority is int floor)
                query = query.Where(p => (p.Priority ?? 0) >= floor);

            return await query
                .OrderByDescending(p => p.Nr)
                .Take(fetchCount)
                .Select(BeasProtokollMapper.FromDbToDto)
                .ToListAsync(cancellationToken);
        }
    }
}
