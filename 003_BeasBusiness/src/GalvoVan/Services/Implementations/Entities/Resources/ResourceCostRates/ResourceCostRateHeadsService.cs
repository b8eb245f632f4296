/*
 * Creates, updates, copies and deletes cost rate headers and their per-resource rate lines through
 * the shared BeasDbContext. Each public method trims the incoming code and matches it against
 * CostRateCode on the stored rows. Results are read back through the Get query, matched by the
 * DTO's CostRate. Each call stages its writes on the context and commits them with one
 * SaveChangesAsync, so a header and its lines are added or removed together. NewHead builds the
 * header entity for both creation and duplication.
 */
using System.Linq;
using LinqKit;
using BeasBusiness.Data;
using BeasBusiness.Models.Resource.ResourceCostRate;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Resources.ResourceCostRates
{
    public partial class ResourceCostRateHeadsService : IResourceCostRateHeadsRepository
    {
        private readonly BeasDbContext beasContext;

        public ResourceCostRateHeadsService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }

        /// <summary>
        /// Returns null when no header matches the trimmed code; costRate must not be null because
        /// Trim is called on it.
        /// </summary>
        public Task<ResourceCostRateHeadDto> GetByKeyAsync(string costRate)
        {
            var trimmedCostRate = costRate.Trim();
            return Get().FirstOrDefaultAsync(x => x.CostRate == trimmedCostRate);
        }

        public async Task<ResourceCostRateHeadDto> CreateAsync(ResourceCostRateHeadDto dto, string currentUser)
        {
            var trimmedCostRate = dto.CostRate.Trim();
            if (trimmedCostRate.Length == 0) throw new ArgumentException("A cost rate id is required.");

            // Read without tracking because only a yes/no answer is needed; a taken code throws
            // AlreadyExistsException before anything is staged.
            var exists = await beasContext.ResourceCostRateHeads.AsNoTracking()
                .AnyAsync(x => x.CostRateCode == trimmedCostRate);
            if (exists) throw new AlreadyExistsException("COST_RATE", trimmedCostRate);

            var now = DateTime.Now;
            beasContext.ResourceCostRateHeads.Add(NewHead(trimmedCostRate, dto, currentUser, now));
            await beasContext.SaveChangesAsync();

            // Reads the saved header back with First, which throws rather than returning null if
            // the Get query finds no match.
            return Get().First(x => x.CostRate == trimmedCostRate);
        }

        public async Task<ResourceCostRateHeadDto> UpdateAsync(string costRate, ResourceCostRateHeadDto dto, string currentUser)
        {
            var trimmedCostRate = costRate.Trim();
            // Tracked on purpose: the context detects the property changes below and
            // SaveChangesAsync writes them.
            var existing = await beasContext.ResourceCostRateHeads.FirstOrDefaultAsync(x => x.CostRateCode == trimmedCostRate);
            if (existing == null) throw new EntityNotFoundException("COST_RATE", trimmedCostRate);

            // Only description and validity change; the code and the created stamp stay as stored.
            existing.Description = dto.Description;
            existing.ValidFrom = dto.ValidFrom?.Date;
            existing.ValidTo = dto.ValidTo?.Date;
            existing.ModifiedTimestamp = DateTime.Now;
            existing.ModifiedUser = currentUser;

            await beasContext.SaveChangesAsync();

            return Get().First(x => x.CostRate == trimmedCostRate);
        }

        /// <summary>
        /// The new header takes its description and validity from dto, not from the source; the
        /// source header is only checked for existence, and its rate lines are copied under the
        /// target code. Copying a code onto itself fails the target existence check, and a source
        /// with no rate lines yields a bare header.
        /// </summary>
        public async Task<ResourceCostRateHeadDto> DuplicateAsync(string sourceCostRate, ResourceCostRateHeadDto dto, string currentUser)
        {
            var trimmedSource = sourceCostRate.Trim();
            var trimmedTarget = dto.CostRate.Trim();
            if (trimmedTarget.Length == 0) throw new ArgumentException("A cost rate id is required.");

            var source = await beasContext.ResourceCostRateHeads.AsNoTracking()
                .FirstOrDefaultAsync(x => x.CostRateCode == trimmedSource);
            if (source == null) throw new EntityNotFoundException("COST_RATE", trimmedSource);

            var exists = await beasContext.ResourceCostRateHeads.AsNoTracking()
                .AnyAsync(x => x.CostRateCode == trimmedTarget);
            if (exists) throw new AlreadyExistsException("COST_RATE", trimmedTarget);

            var now = DateTime.Now;
            beasContext.ResourceCostRateHeads.Add(NewHead(trimmedTarget, dto, currentUser, now));

            // Source lines are read untracked, so new entities are added instead of the loaded
            // ones being re-keyed.
            var sourceValues = await beasContext.ResourceCostRates.AsNoTracking()
                .Where(x => x.CostRateCode == trimmedSource).ToListAsync();
            foreach (var sourceValue in sourceValues)
            {
                beasContext.ResourceCostRates.Add(new Models.Resource.ResourceCostRate.ResourceCostRateDB
                {
                    ResourceCode = sourceValue.ResourceCode,
                    CostRateCode = trimmedTarget,
                    Overhead = sourceValue.Overhead,
                    FullCost = sourceValue.FullCost,
                    CreatedTimestamp = now,
                    CreatedUser = currentUser,
                    ModifiedTimestamp = now,
                    ModifiedUser = currentUser,
                });
            }

            await beasContext.SaveChangesAsync();

            return Get().First(x => x.CostRate == trimmedTarget);
        }

        public async Task DeleteAsync(string costRate)
        {
            var trimmedCostRate = costRate.Trim();
            var existing = await beasContext.ResourceCostRateHeads.FirstOrDefaultAsync(x => x.CostRateCode == trimmedCostRate);
            // A missing header is not an error; the call does nothing.
            if (existing == null) return;

            // The rate lines go in the same save as their header, so none are left pointing at a
            // deleted code.
            var values = await beasContext.ResourceCostRates.Where(x => x.CostRateCode == trimmedCostRate).ToListAsync();
            beasContext.ResourceCostRates.RemoveRange(values);
            beasContext.ResourceCostRateHeads.Remove(existing);

            await beasContext.SaveChangesAsync();
        }

        /// <summary>
        /// Created and modified stamps share one now value, and validity dates are cut to the day,
        /// so 14:30 on a given day is stored as midnight of that day.
        /// </summary>
        private static ResourceCostRateHeadDB NewHead(string costRateCode, ResourceCostRateHeadDto dto, string currentUser, DateTime now)
        {
            return new ResourceCostRateHeadDB
            {
                CostRateCode = costRateCode,
                Description = dto.Description,
                ValidFrom = dto.ValidFrom?.Date,
                ValidTo = dto.ValidTo?.Date,
                CreatedTimestamp = now,
                CreatedUser = currentUser,
                ModifiedTimestamp = now,
                ModifiedUser = currentUser,
            };
        }
    }
}
