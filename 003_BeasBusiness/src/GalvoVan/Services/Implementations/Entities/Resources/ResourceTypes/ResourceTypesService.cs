using GalvoVan.Data;
using GalvoVan.Mappings.Entities.Resource.ResourceType;
using GalvoVan.Models.Resource;
using GalvoVan.Models.Resource.ResourceDowntime;
using GalvoVan.Models.Resource.ResourceType;
using GalvoVan.Others.Exceptions;
using GalvoVan.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace GalvoVan.Services.Implementations.Entities.Resources.ResourceTypes;

/// <summary>
/// Resource types are keyed by code; a type cannot be deleted while resources or downtimes refer to
/// it.
/// </summary>
public class ResourceTypesService : IResourceTypesRepository
{
    private readonly BriletroDbContext briletroContext;

    public ResourceTypesService(BriletroDbContext briletroContext)
    {
        this.briletroContext = briletroContext;
    }

    public async Task<ResourceTypeDto> GetByKeyAsync(string code)
    {
        // The code is compared as given, without trimming, unlike on create.
        ResourceTypeDB? entity = await briletroContext.ResourceTypes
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
        // A null code throws here before the required check is reached.
        string trimmedCode = dto.Code.Trim();
        if (string.IsNullOrWhiteSpace(trimmedCode))
        {
            throw new ArgumentException("Resource type code is required.");
        }

        // Duplicates are checked against the trimmed code, the same form that is stored.
        bool exists = await briletroContext.ResourceTypes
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

        briletroContext.ResourceTypes.Add(dbEntity);
        await briletroContext.SaveChangesAsync();

        return ResourceTypeMapper.FromDbToDto.CompileCached()(dbEntity);
    }

    public async Task<ResourceTypeDto> UpdateAsync(string code, ResourceTypeDto dto, string currentUser)
    {
        // The route code must equal the trimmed body code exactly, case included, so an update
        // never renames the type.
        if (!string.Equals(code, dto.Code?.Trim(), StringComparison.Ordinal))
        {
            throw new ArgumentException("Resource type code cannot be changed.");
        }

        ResourceTypeDB? dbEntity = await briletroContext.ResourceTypes
            .FirstOrDefaultAsync(x => x.Code == code);

        if (dbEntity == null)
        {
            throw new EntityNotFoundException("RESOURCE_TYPE", code);
        }

        // Only the description and the audit fields change.
        dbEntity.Description = dto.Description;
        dbEntity.ModifiedTimestamp = DateTime.Now;
        dbEntity.ModifiedUser = currentUser;

        await briletroContext.SaveChangesAsync();
        return ResourceTypeMapper.FromDbToDto.CompileCached()(dbEntity);
    }

    public async Task DeleteAsync(string code)
    {
        ResourceTypeDB? dbEntity = await briletroContext.ResourceTypes
            .FirstOrDefaultAsync(x => x.Code == code);

        if (dbEntity == null)
        {
            throw new EntityNotFoundException("RESOURCE_TYPE", code);
        }

        // Both references are counted so the message can report each; for example, 3 resources and
        // 1 downtime gives "3 resource(s) and 1 downtime(s)".
        int resourceRefs = await briletroContext.Resources
            .CountAsync(r => r.ResourceType == code);
        int downtimeRefs = await briletroContext.ResourceDowntimes
            .CountAsync(d => d.ResourceType == code);
        if (resourceRefs > 0 || downtimeRefs > 0)
        {
            var parts = new List<string>();
            if (resourceRefs > 0) parts.Add($"{resourceRefs} resource(s)");
            if (downtimeRefs > 0) parts.Add($"{downtimeRefs} downtime(s)");
            throw new InvalidOperationException(
                $"Resource type '{code}' cannot be deleted because it is used by {string.Join(" and ", parts)}.");
        }

        briletroContext.ResourceTypes.Remove(dbEntity);
        await briletroContext.SaveChangesAsync();
    }
}
