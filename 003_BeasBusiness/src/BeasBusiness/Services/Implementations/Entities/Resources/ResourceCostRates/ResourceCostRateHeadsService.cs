/*
 * Reads and maintains cost-rate heads in the database context and keeps their resource assignments
 * in step with them. Every method trims the incoming key before using it. Reads go through Get,
 * which projects untracked rows to DTOs. Writes load or add entity rows, call SaveChangesAsync
 * once, and then read the saved head back through Get. Create and Duplicate refuse an empty or
 * already used key, Update and Duplicate throw KeyNotFoundException for a missing one, and Delete
 * removes the head together with its ResourceCostRates rows.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.Resource.ResourceCostRate;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Resources.ResourceCostRates;

public partial class ResourceCostRateHeadsService : IResourceCostRateHeadsRepository
{
    /// <summary>
    /// The query is untracked, so the returned DTOs are not tied to the context's change tracker,
    /// and callers can add filters before it runs.
    /// </summary>
    public IQueryable<global::BeasBusiness.Models.Resource.ResourceCostRate.ResourceCostRateHeadDto> Get() => beasContext.ResourceCostRateHeads.AsNoTracking().Select(global::BeasBusiness.Mappings.Entities.Resource.ResourceCostRate.ResourceCostRateHeadMapper.FromDbToDto);
    private readonly BeasDbContext beasContext;

    public ResourceCostRateHeadsService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }

    /// <summary>
    /// Returns null when no head matches the trimmed key.
    /// </summary>
    public Task<ResourceCostRateHeadDto?> GetByKeyAsync(string costRate)
    {
        var trimmedCostRate = costRate.Trim();
        return Get()
            .FirstOrDefaultAsync(x => x.CostRate == trimmedCostRate);
    }

    public async Task<ResourceCostRateHeadDto> CreateAsync(ResourceCostRateHeadDto dto, string currentUser)
    {
        var trimmedCostRate = dto.CostRate.Trim();
        if (trimmedCostRate.Length == 0)
            throw new ArgumentException("A cost rate id is required.");

        // An existing head with the trimmed code makes the call fail before anything is added to
        // the context.
        var exists = await beasContext.ResourceCostRateHeads
            .AsNoTracking()
            .AnyAsync(x => x.CostRateCode == trimmedCostRate);
        if (exists)
            throw new InvalidOperationException($"Cost rate '{trimmedCostRate}' already exists.");

        // The created and modified stamps share this single local-clock value, so a new head
        // starts with both equal.
        var now = DateTime.Now;
        beasContext.ResourceCostRateHeads.Add(NewHead(trimmedCostRate, dto, currentUser, now));
        await beasContext.SaveChangesAsync();

        return Get().First(x => x.CostRate == trimmedCostRate);
    }

    public async Task<ResourceCostRateHeadDto> UpdateAsync(string costRate, ResourceCostRateHeadDto dto, string currentUser)
    {
        var trimmedCostRate = costRate.Trim();
        // This load is tracked, unlike the other reads, so the property changes below are picked
        // up by SaveChangesAsync; the key itself is never changed.
        var existing = await beasContext.ResourceCostRateHeads
            .FirstOrDefaultAsync(x => x.CostRateCode == trimmedCostRate);
        if (existing is null)
            throw new KeyNotFoundException($"Cost rate '{trimmedCostRate}' not found.");

        existing.Description = dto.Description;
        // .Date drops the time part, so a value at 14:30 is stored as midnight of the same day,
        // and null stays null.
        existing.ValidFrom = dto.ValidFrom?.Date;
        existing.ValidTo = dto.ValidTo?.Date;
        existing.ModifiedTimestamp = DateTime.Now;
        existing.ModifiedUser = currentUser;

        await beasContext.SaveChangesAsync();

        return Get().First(x => x.CostRate == trimmedCostRate);
    }

    public async Task<ResourceCostRateHeadDto> DuplicateAsync(string sourceCostRate, ResourceCostRateHeadDto dto, string currentUser)
    {
        var trimmedSource = sourceCostRate.Trim();
        var trimmedTarget = dto.CostRate.Trim();
        if (trimmedTarget.Length == 0)
            throw new ArgumentException("A cost rate id is required.");

        // The source head is only checked for existence; the new head takes its description and
        // validity dates from dto, not from the source.
        var source = await beasContext.ResourceCostRateHeads
            .AsNoTracking()
            .FirstOrDefaultAsync(x => x.CostRateCode == trimmedSource);
        if (source is null)
            throw new KeyNotFoundException($"Cost rate '{trimmedSource}' not found.");

        var targetExists = await beasContext.ResourceCostRateHeads
            .AsNoTracking()
            .AnyAsync(x => x.CostRateCode == trimmedTarget);
        if (targetExists)
            throw new InvalidOperationException($"Cost rate '{trimmedTarget}' already exists.");

        var now = DateTime.Now;
        beasContext.ResourceCostRateHeads.Add(NewHead(trimmedTarget, dto, currentUser, now));

        // Each source assignment is copied to the target code with fresh stamps, and the head and
        // its copies are written by the single SaveChangesAsync call below.
        var sourceAssignments = await beasContext.ResourceCostRates
            .AsNoTracking()
            .Where(x => x.CostRateCode == trimmedSource)
            .ToListAsync();

        foreach (var assignment in sourceAssignments)
        {
            beasContext.ResourceCostRates.Add(new ResourceCostRateDB
            {
                ResourceCode = assignment.ResourceCode,
                CostRateCode = trimmedTarget,
                Overhead = assignment.Overhead,
                FullCost = assignment.FullCost,
                CreatedTimestamp = now,
                CreatedUser = currentUser,
                ModifiedTimestamp = now,
                ModifiedUser = currentUser
            });
        }

        await beasContext.SaveChangesAsync();

        return Get().First(x => x.CostRate == trimmedTarget);
    }

    public async Task DeleteAsync(string costRate)
    {
        var trimmedCostRate = costRate.Trim();
        var existing = await beasContext.ResourceCostRateHeads
            .FirstOrDefaultAsync(x => x.CostRateCode == trimmedCostRate);
        // A missing key is not an error here; the call returns without saving anything.
        if (existing is null)
            return;

        // The assignments are removed in the same save as the head, so no ResourceCostRates row is
        // left carrying the deleted code.
        var assignments = await beasContext.ResourceCostRates
            .Where(x => x.CostRateCode == trimmedCostRate)
            .ToListAsync();

        beasContext.ResourceCostRates.RemoveRange(assignments);
        beasContext.ResourceCostRateHeads.Remove(existing);
        await beasContext.SaveChangesAsync();
    }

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
            ModifiedUser = currentUser
        };
    }
}
