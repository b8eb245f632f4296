/*
 * Reads and saves the cost rate lines of one resource. Both public methods first confirm through
 * EnsureResourceExistsAsync that the resource exists, and that call also yields the trimmed code.
 * Saving reconciles the posted rows against the stored lines in memory and stages removals,
 * inserts and updates on the context. It then commits once and returns the list read again.
 */
using System.Linq;
using LinqKit;
using BeasBusiness.Data;
using BeasBusiness.Models.Resource;
using BeasBusiness.Models.Resource.ResourceCostRate;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Resources.ResourceCostRates
{
    public partial class ResourceCostRatesService : IResourceCostRatesRepository
    {
        private readonly BeasDbContext beasContext;

        public ResourceCostRatesService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }

        public async Task<List<ResourceCostRateDto>> GetForResourceAsync(string resourceCode)
        {
            await EnsureResourceExistsAsync(resourceCode);

            return await BuildCostRatesQuery(resourceCode.Trim()).ToListAsync();
        }

        public async Task<List<ResourceCostRateDto>> SaveForResourceAsync(
            string resourceCode,
            IReadOnlyCollection<ResourceCostRateDto> rows,
            string currentUser)
        {
            var trimmedResourceCode = await EnsureResourceExistsAsync(resourceCode);

            // All header codes, trimmed into a set, so each posted code is checked without a query
            // per row.
            var headCodes = (await beasContext.ResourceCostRateHeads.AsNoTracking()
                .Select(x => x.CostRateCode).ToListAsync())
                .Select(x => x.Trim()).ToHashSet();

            // Tracked, so the removals and in-place edits below are saved.
            var existing = (await beasContext.ResourceCostRates
                .Where(x => x.ResourceCode == trimmedResourceCode)
                .ToListAsync());

            var now = DateTime.Now;
            foreach (var row in rows)
            {
                var rateCode = row.CostRate.Trim();
                // An unknown code throws before SaveChangesAsync, so none of the rows staged so
                // far is written.
                if (!headCodes.Contains(rateCode))
                    throw new ArgumentException($"Cost rate '{rateCode}' does not exist.");

                // Stored codes are trimmed before comparing, so padding in the stored value does
                // not prevent a match.
                var stored = existing.FirstOrDefault(x => x.CostRateCode.Trim() == rateCode);

                // Stored lines missing from the posted rows stay as they are; only an explicit
                // unassigned row deletes a line.
                if (!row.IsAssigned)
                {
                    if (stored != null) beasContext.ResourceCostRates.Remove(stored);
                    continue;
                }

                if (stored == null)
                {
                    beasContext.ResourceCostRates.Add(new ResourceCostRateDB
                    {
                        ResourceCode = trimmedResourceCode,
                        CostRateCode = rateCode,
                        Overhead = row.Overhead,
                        FullCost = row.FullCost,
                        CreatedTimestamp = now,
                        CreatedUser = currentUser,
                        ModifiedTimestamp = now,
                        ModifiedUser = currentUser,
                    });
                    continue;
                }

                // Unchanged values are skipped so the modified stamp keeps marking the last real
                // change: stored 5/10 against posted 5/12 is updated, while 5/10 against 5/10 is
                // not.
                if (stored.Overhead == row.Overhead && stored.FullCost == row.FullCost) continue;

                stored.Overhead = row.Overhead;
                stored.FullCost = row.FullCost;
                stored.ModifiedTimestamp = now;
                stored.ModifiedUser = currentUser;
            }

            await beasContext.SaveChangesAsync();

            // Reads again through the public getter, which checks the resource a second time
            // before building the list.
            return await GetForResourceAsync(trimmedResourceCode);
        }

        private async Task<string> EnsureResourceExistsAsync(string resourceCode)
        {
            var trimmedResourceCode = resourceCode.Trim();
            var exists = await beasContext.Resources.AsNoTracking().AnyAsync(x => x.Code == trimmedResourceCode);
            if (!exists) throw new ArgumentException($"Resource '{trimmedResourceCode}' does not exist.");
            return trimmedResourceCode;
        }
    }
}
