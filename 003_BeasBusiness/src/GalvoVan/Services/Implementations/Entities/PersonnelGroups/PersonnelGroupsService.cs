/*
 * Provides create, read, update and delete access to personnel group records through the injected
 * database context, keyed by the PersonnelGroup text. The incoming key is trimmed, but the stored
 * key is compared as is, so a match needs exactly the trimmed text. Create and update validate a
 * domain object built by the mapper before writing. Delete refuses while any personnel row still
 * names the group.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.PersonnelGroup;
using BeasBusiness.Models.PersonnelGroup;
using BeasBusiness.Models.Personnel;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Entities;
using LinqKit;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;

namespace BeasBusiness.Services.Implementations.Entities.PersonnelGroups;

public class PersonnelGroupsService : IPersonnelGroupsRepository
{
    public IQueryable<global::BeasBusiness.Models.PersonnelGroup.PersonnelGroupDto> Get() => beasContext.PersonnelGroups.AsNoTracking().Select(global::BeasBusiness.Mappings.Entities.PersonnelGroup.PersonnelGroupMapper.FromDbToDto);
    private readonly BeasDbContext beasContext;

    public PersonnelGroupsService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }

    /// <summary>
    /// Returns null when no group matches. The read is untracked because the entity is only mapped
    /// and returned.
    /// </summary>
    public async Task<PersonnelGroupDto?> GetByKeyAsync(string personnelGroup)
    {
        string trimmed = personnelGroup.Trim();

        PersonnelGroupDB? entity = await beasContext.PersonnelGroups
            .AsNoTracking()
            .FirstOrDefaultAsync(x => x.PersonnelGroup == trimmed);

        return entity == null
            ? null
            : PersonnelGroupMapper.CompiledFromDbToDto(entity);
    }

    /// <summary>
    /// The duplicate check is exact after trimming the new key. Only the key and description come
    /// from the validated domain object. MachinePersonCount and PlannedCapacityPerDay are always
    /// set to 1.0 and 8.0 on creation.
    /// </summary>
    public async Task<PersonnelGroupDto> CreateAsync(PersonnelGroupDto dto, string currentUser)
    {
        string trimmed = dto.PersonnelGroup.Trim();

        if (await beasContext.PersonnelGroups.AnyAsync(x => x.PersonnelGroup == trimmed))
            throw new AlreadyExistsException("PERSONNEL_GROUP", trimmed);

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

        beasContext.PersonnelGroups.Add(entity);
        await beasContext.SaveChangesAsync();

        return PersonnelGroupMapper.CompiledFromDbToDto(entity);
    }

    /// <summary>
    /// Only Description and the modified audit fields are written to the tracked entity. The key in
    /// dto is replaced by the argument, so an update cannot rename the group, and the other stored
    /// columns keep their values.
    /// </summary>
    public async Task<PersonnelGroupDto> UpdateAsync(string personnelGroup, PersonnelGroupDto dto, string currentUser)
    {
        string trimmed = personnelGroup.Trim();

        PersonnelGroupDB? entity = await beasContext.PersonnelGroups
            .FirstOrDefaultAsync(x => x.PersonnelGroup == trimmed)
            ?? throw new EntityNotFoundException("PERSONNEL_GROUP", trimmed);

        dto.PersonnelGroup = trimmed;

        PersonnelGroupDomain domain = PersonnelGroupMapper.FromDtoToDomain(dto);
        domain.Validate();

        entity.Description = domain.Description;
        entity.ModifiedTimestamp = DateTime.Now;
        entity.ModifiedUser = currentUser;

        await beasContext.SaveChangesAsync();

        return PersonnelGroupMapper.CompiledFromDbToDto(entity);
    }

    /// <summary>
    /// A missing group throws EntityNotFoundException before the reference check runs, and the row
    /// is removed only after that check passes.
    /// </summary>
    public async Task DeleteAsync(string personnelGroup)
    {
        string trimmed = personnelGroup.Trim();

        PersonnelGroupDB? entity = await beasContext.PersonnelGroups
            .FirstOrDefaultAsync(x => x.PersonnelGroup == trimmed)
            ?? throw new EntityNotFoundException("PERSONNEL_GROUP", trimmed);

        await EnsureNotReferencedAsync(trimmed);

        beasContext.PersonnelGroups.Remove(entity);
        await beasContext.SaveChangesAsync();
    }

    /// <summary>
    /// Compares PersgrpId exactly to the trimmed key, without trimming the stored column, and
    /// reports PERSONNEL on the first match.
    /// </summary>
    private async Task EnsureNotReferencedAsync(string personnelGroup)
    {
        if (await beasContext.Personnel.AnyAsync(x => x.PersgrpId == personnelGroup))
            throw new EntityInUseException("PERSONNEL_GROUP", new object[] { personnelGroup }, new[] { "PERSONNEL" });
    }
}
