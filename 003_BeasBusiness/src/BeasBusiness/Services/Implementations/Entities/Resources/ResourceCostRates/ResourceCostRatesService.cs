/*
 * Reads and saves the cost-rate assignments of one resource. Both public methods first check
 * through EnsureResourceExistsAsync that the trimmed resource code exists, and otherwise throw
 * ArgumentException. SaveForResourceAsync applies the submitted rows to the stored ones in memory,
 * saves once, and then returns a fresh read through GetForResourceAsync.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.Resource;
using BeasBusiness.Models.Resource.ResourceCostRate;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Resources.ResourceCostRates;

public partial class ResourceCostRatesService : IResourceCostRatesRepository
{
    private readonly BeasDbContext beasContext;

    public ResourceCostRatesService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }

    public async Task<List<ResourceCostRateDto>> GetForResourceAsync(string resourceCode)
    {
        var trimmedResourceCode = await EnsureResourceExistsAsync(resourceCode);
        return await BuildCostRatesQuery(trimmedResourceCode).ToListAsync();
    }

    public async Task<List<ResourceCostRateDto>> SaveForResourceAsync(string resourceCode, IReadOnlyCollection<ResourceCostRateDto> rows, string currentUser)
    {
        var trimmedResourceCode = await EnsureResourceExistsAsync(resourceCode);
        // The head codes are trimmed in memory, so a stored code with padding still matches the
        // trimmed codes of the submitted rows.
        var headCodes = (await beasContext.ResourceCostRateHeads
            .AsNoTracking()
            .Select(x => x.CostRateCode)
            .ToListAsync())
            .Select(x => x.Trim())
            .ToHashSet();

        // These rows are tracked, so the removals and value changes below are written by the
        // single SaveChangesAsync call.
        var existingRows = await beasContext.ResourceCostRates
            .Where(x => x.ResourceCode == trimmedResourceCode)
            .ToListAsync();

        var now = DateTime.Now;

        foreach (var row in rows)
        {
            var rateCode = row.CostRate.Trim();
            // An unknown code throws before SaveChangesAsync is reached, so the rows handled
            // earlier in this call are not written.
            if (!headCodes.Contains(rateCode))
                throw new ArgumentException($"Cost rate '{rateCode}' does not exist.");

            // The stored code is trimmed as well before it is compared.
            var existing = existingRows.FirstOrDefault(x => x.CostRateCode.Trim() == rateCode);
            // A row marked unassigned deletes the existing assignment, or does nothing when there
            // is none.
            if (!row.IsAssigned)
            {
                if (existing is not null)
                    beasContext.ResourceCostRates.Remove(existing);
                continue;
            }

            if (existing is null)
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
                    ModifiedUser = currentUser
                });
                continue;
            }

            // Unchanged values are skipped, so the modified stamp and user stay as they were: a
            // stored Overhead of 5 and FullCost of 12, sent again as 5 and 12, leave the row
            // untouched.
            if (existing.Overhead == row.Overhead && existing.FullCost == row.FullCost)
                continue;

            existing.Overhead = row.Overhead;
            existing.FullCost = row.FullCost;
            existing.ModifiedTimestamp = now;
            existing.ModifiedUser = currentUser;
        }

        await beasContext.SaveChangesAsync();
        // The result is read again after saving, so it shows the stored state rather than the
        // submitted rows.
        return await GetForResourceAsync(trimmedResourceCode);
    }

    private async Task<string> EnsureResourceExistsAsync(string resourceCode)
    {
        var trimmedResourceCode = resourceCode.Trim();
        var exists = await beasContext.Resources
            .AsNoTracking()
            .AnyAsync(x => x.Code == trimmedResourceCode);
        if (!exists)
            throw new ArgumentException($"Resource '{trimmedResourceCode}' does not exist.");
        return trimmedResourceCode;
    }
}
