using GalvoVan.CacheKeys.Entities.PersonnelGroups;
using GalvoVan.Data;
using GalvoVan.Filters.Entities.PersonnelGroup;
using GalvoVan.Helpers.Caching;
using GalvoVan.Mappings.Entities.PersonnelGroup;
using GalvoVan.Middleware.Language;
using GalvoVan.Models.PersonnelGroup;
using GalvoVan.Models.Personnel;
using GalvoVan.Others.Exceptions;
using GalvoVan.Others.Types;
using GalvoVan.Services.Repositories.Entities;
using LinqKit;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;

namespace GalvoVan.Services.Implementations.Entities.PersonnelGroups;

/// <summary>
/// Looks up, creates, updates and deletes personnel groups by their key, which is always trimmed
/// before use, so stored keys are expected to be unpadded.
/// </summary>
public class PersonnelGroupsService : IPersonnelGroupsRepository
{
    private readonly BriletroDbContext briletroContext;

    public PersonnelGroupsService(BriletroDbContext briletroContext)
    {
        this.briletroContext = briletroContext;
    }

    public async Task<PersonnelGroupDto?> GetByKeyAsync(string personnelGroup)
    {
        string trimmed = personnelGroup.Trim();

        // Read-only lookup, so nothing is tracked; a missing key yields null rather than an
        // exception.
        PersonnelGroupDB? entity = await briletroContext.PersonnelGroups
            .AsNoTracking()
            .FirstOrDefaultAsync(x => x.PersonnelGroup == trimmed);

        return entity == null
            ? null
            : PersonnelGroupMapper.CompiledFromDbToDto(entity);
    }

    public async Task<PersonnelGroupDto> CreateAsync(PersonnelGroupDto dto, string currentUser)
    {
        string trimmed = dto.PersonnelGroup.Trim();

        // The duplicate check compares the trimmed key as-is, so case differences count as
        // distinct groups here, unlike period rules.
        if (await briletroContext.PersonnelGroups.AnyAsync(x => x.PersonnelGroup == trimmed))
            throw new AlreadyExistsException("PERSONNEL_GROUP", trimmed);

        // The trimmed key is written back before mapping so the stored key and the returned DTO
        // never carry surrounding spaces.
        dto.PersonnelGroup = trimmed;

        PersonnelGroupDomain domain = PersonnelGroupMapper.FromDtoToDomain(dto);
        domain.Validate();

        DateTime now = DateTime.Now;

        PersonnelGroupDB entity = new PersonnelGroupDB
        {
            PersonnelGroup = domain.PersonnelGroup,
            Description = domain.Description,
            MachinePersonCount = 1.0m,
            PlannedCapacityPerDay = 8.0m,
            CreatedTimestamp = now,
            CreatedUser = currentUser,
            ModifiedTimestamp = now,
            ModifiedUser = currentUser
        };

        briletroContext.PersonnelGroups.Add(entity);
        await briletroContext.SaveChangesAsync();

        return PersonnelGroupMapper.CompiledFromDbToDto(entity);
    }

    public async Task<PersonnelGroupDto> UpdateAsync(string personnelGroup, PersonnelGroupDto dto, string currentUser)
    {
        string trimmed = personnelGroup.Trim();

        // Tracked query, so the field changes below are picked up by SaveChangesAsync without an
        // explicit Update call.
        PersonnelGroupDB? entity = await briletroContext.PersonnelGroups
            .FirstOrDefaultAsync(x => x.PersonnelGroup == trimmed)
            ?? throw new EntityNotFoundException("PERSONNEL_GROUP", trimmed);

        // The key comes from the route argument, not the body, so a differing key in the DTO
        // cannot rename the group.
        dto.PersonnelGroup = trimmed;

        PersonnelGroupDomain domain = PersonnelGroupMapper.FromDtoToDomain(dto);
        domain.Validate();

        // Only the description and the audit stamp change; created stamps and the capacity values
        // stay as stored.
        entity.Description = domain.Description;
        entity.ModifiedTimestamp = DateTime.Now;
        entity.ModifiedUser = currentUser;

        await briletroContext.SaveChangesAsync();

        return PersonnelGroupMapper.CompiledFromDbToDto(entity);
    }

    public async Task DeleteAsync(string personnelGroup)
    {
        string trimmed = personnelGroup.Trim();

        PersonnelGroupDB? entity = await briletroContext.PersonnelGroups
            .FirstOrDefaultAsync(x => x.PersonnelGroup == trimmed)
            ?? throw new EntityNotFoundException("PERSONNEL_GROUP", trimmed);

        // Runs after the existence check so an unknown key reports not-found rather than in-use.
        await EnsureNotReferencedAsync(trimmed);

        briletroContext.PersonnelGroups.Remove(entity);
        await briletroContext.SaveChangesAsync();
    }

    private async Task EnsureNotReferencedAsync(string personnelGroup)
    {
        // Personnel keys are compared untrimmed, so a reference stored with padding would not
        // block deletion.
        if (await briletroContext.Personnel.AnyAsync(x => x.PersgrpId == personnelGroup))
            throw new EntityInUseException("PERSONNEL_GROUP", new object[] { personnelGroup }, new[] { "PERSONNEL" });
    }
}
