/*
 * Maintains resource type rows keyed by code, with audit stamps on each write. Create trims the
 * code and rejects blanks and duplicates before inserting. Update changes only the description and
 * refuses any change to the code. Delete is blocked while resources or resource downtimes still
 * reference the type. Lookups are no-tracking and return null for an unknown code, whereas update
 * and delete throw EntityNotFoundException.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.Resource.ResourceType;
using BeasBusiness.Models.Resource;
using BeasBusiness.Models.Resource.ResourceDowntime;
using BeasBusiness.Models.Resource.ResourceType;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Resources.ResourceTypes;

public class ResourceTypesService : IResourceTypesRepository
{
    private readonly BeasDbContext beasContext;

    public ResourceTypesService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }

    public async Task<ResourceTypeDto> GetByKeyAsync(string code)
    {
        ResourceTypeDB? entity = await beasContext.ResourceTypes
            .AsNoTracking()
            .FirstOrDefaultAsync(x => x.Code == code);

        if (entity == null)
        {
            return null;
        }

        return ResourceTypeMapper.FromDbToDto.CompileCached()(entity);
    }

    public async Task<ResourceTypeDto> CreateAsync(ResourceTypeDto dto, string currentUser)
    {
        // The trimmed code is what gets checked, stored and reported, so " A1 " is saved as "A1"
        // and collides with an existing "A1".
        string trimmedCode = dto.Code.Trim();
        if (string.IsNullOrWhiteSpace(trimmedCode))
        {
            throw new ArgumentException("Resource type code is required.");
        }

        bool exists = await beasContext.ResourceTypes
            .AnyAsync(x => x.Code == trimmedCode);
        if (exists)
        {
            throw new AlreadyExistsException("RESOURCE_TYPE", trimmedCode);
        }

        var now = DateTime.Now;
        var dbEntity = new ResourceTypeDB
        {
            Code = trimmedCode,
            Description = dto.Description,
            CreatedTimestamp = now,
            CreatedUser = currentUser,
            ModifiedTimestamp = now,
            ModifiedUser = currentUser
        };

        beasContext.ResourceTypes.Add(dbEntity);
        await beasContext.SaveChangesAsync();

        return ResourceTypeMapper.FromDbToDto.CompileCached()(dbEntity);
    }

    public async Task<ResourceTypeDto> UpdateAsync(string code, ResourceTypeDto dto, string currentUser)
    {
        // The key argument must equal the DTO code after trimming, using an ordinal comparison, so
        // a difference in case alone is rejected. A null DTO code never matches a non-null key.
        if (!string.Equals(code, dto.Code?.Trim(), StringComparison.Ordinal))
        {
            throw new ArgumentException("Resource type code cannot be changed.");
        }

        ResourceTypeDB? dbEntity = await beasContext.ResourceTypes
            .FirstOrDefaultAsync(x => x.Code == code);

        if (dbEntity == null)
        {
            throw new EntityNotFoundException("RESOURCE_TYPE", code);
        }

        dbEntity.Description = dto.Description;
        dbEntity.ModifiedTimestamp = DateTime.Now;
        dbEntity.ModifiedUser = currentUser;

        await beasContext.SaveChangesAsync();
        return ResourceTypeMapper.FromDbToDto.CompileCached()(dbEntity);
    }

    public async Task DeleteAsync(string code)
    {
        ResourceTypeDB? dbEntity = await beasContext.ResourceTypes
            .FirstOrDefaultAsync(x => x.Code == code);

        if (dbEntity == null)
        {
            throw new EntityNotFoundException("RESOURCE_TYPE", code);
        }

        // Both reference counts are collected before failing, so the message names every blocker.
        // For 2 resources and 1 downtime it reads "used by 2 resource(s) and 1 downtime(s)"; with
        // only one kind, the " and " join leaves a single part.
        int resourceRefs = await beasContext.Resources
            .CountAsync(r => r.ResourceType == code);
        int downtimeRefs = await beasContext.ResourceDowntimes
            .CountAsync(d => d.ResourceType == code);
        if (resourceRefs > 0 || downtimeRefs > 0)
        {
            var parts = new List<string>();
            if (resourceRefs > 0) parts.Add($"{resourceRefs} resource(s)");
            if (downtimeRefs > 0) parts.Add($"{downtimeRefs} downtime(s)");
            throw new InvalidOperationException(
                $"Resource type '{code}' cannot be deleted because it is used by {string.Join(" and ", parts)}.");
        }

        beasContext.ResourceTypes.Remove(dbEntity);
        await beasContext.SaveChangesAsync();
    }
}
