/*
 * Handles creating, reading, updating and deleting personnel groups through the EF context. Every
 * method trims the key before using it, so padded input still matches a stored group. A read uses
 * a no-tracking query, while update and delete load tracked entities so that SaveChangesAsync
 * persists the change. A duplicate key or a group still in use raises InvalidOperationException,
 * and a missing group raises KeyNotFoundException.
 */
namespace BeasBusiness.Services.Implementations.Entities.PersonnelGroups;

using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.PersonnelGroup;
using BeasBusiness.Models.Personnel;
using BeasBusiness.Models.PersonnelGroup;
using BeasBusiness.Services.Repositories.Entities;

using Microsoft.EntityFrameworkCore;

/// <summary>
/// EF reference data service for the personnel group table
/// (C_Personalgruppe), using the shared <see cref="BeasDbContext"/>.
/// </summary>
public class PersonnelGroupsService : IPersonnelGroupsRepository
{
    private readonly BeasDbContext beasContext;

    public PersonnelGroupsService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }

    public async Task<PersonnelGroupDto?> GetByKeyAsync(string personnelGroup)
    {
        var trimmed = personnelGroup.Trim();

        // No tracking is needed, because the entity is only mapped and never saved.
        PersonnelGroupDB? personnelGroupDB = await beasContext.PersonnelGroups.AsNoTracking()
            .FirstOrDefaultAsync(x => x.PersonnelGroup == trimmed);

        return personnelGroupDB == null
            ? null
            : PersonnelGroupMapper.CompiledFromDbToDto(personnelGroupDB);
    }

    public async Task<PersonnelGroupDto> CreateAsync(PersonnelGroupDto dto, string currentUser)
    {
        var trimmed = dto.PersonnelGroup.Trim();

        // The duplicate check runs before domain validation, so an existing key is reported even
        // when the rest of the DTO is invalid.
        if (await beasContext.PersonnelGroups.AnyAsync(x => x.PersonnelGroup == trimmed))
            throw new InvalidOperationException($"Personnel group '{trimmed}' already exists.");

        // Writing the trimmed key back into the DTO means the stored key matches what lookups
        // search for.
        dto.PersonnelGroup = trimmed;

        PersonnelGroupDomain domain = PersonnelGroupMapper.FromDtoToDomain(dto);
        domain.Validate();

        // A single timestamp is used for both created and modified, so the two are equal on a new
        // row. The value is local server time.
        var now = DateTime.Now;
        var personnelGroupDB = new PersonnelGroupDB
        {
            PersonnelGroup = domain.PersonnelGroup,
            Description = domain.Description,

            // Database-only columns; new groups start with fixed defaults.
            MachinePersonCount = 1M,
            PlannedCapacityPerDay = 8M,

            CreatedTimestamp = now,
            CreatedUser = currentUser,
            ModifiedTimestamp = now,
            ModifiedUser = currentUser,
        };

        beasContext.PersonnelGroups.Add(personnelGroupDB);
        await beasContext.SaveChangesAsync();

        return PersonnelGroupMapper.CompiledFromDbToDto(personnelGroupDB);
    }

    public async Task<PersonnelGroupDto> UpdateAsync(string personnelGroup, PersonnelGroupDto dto, string currentUser)
    {
        var trimmed = personnelGroup.Trim();

        // This entity is tracked, so the property assignments below are detected and written by
        // SaveChangesAsync.
        PersonnelGroupDB? personnelGroupDB = await beasContext.PersonnelGroups
            .FirstOrDefaultAsync(x => x.PersonnelGroup == trimmed);

        if (personnelGroupDB == null)
            throw new KeyNotFoundException($"Personnel group '{trimmed}' not found.");

        // The key is the EF identity — it never changes through an update.
        dto.PersonnelGroup = trimmed;

        PersonnelGroupDomain domain = PersonnelGroupMapper.FromDtoToDomain(dto);
        domain.Validate();

        // Only Description and the modified audit fields change. MachinePersonCount,
        // PlannedCapacityPerDay and the created fields keep their stored values.
        personnelGroupDB.Description = domain.Description;
        personnelGroupDB.ModifiedTimestamp = DateTime.Now;
        personnelGroupDB.ModifiedUser = currentUser;

        await beasContext.SaveChangesAsync();

        return PersonnelGroupMapper.CompiledFromDbToDto(personnelGroupDB);
    }

    public async Task DeleteAsync(string personnelGroup)
    {
        string trimmed = personnelGroup.Trim();

        PersonnelGroupDB? personnelGroupDB = await beasContext.PersonnelGroups
            .FirstOrDefaultAsync(x => x.PersonnelGroup == trimmed);

        if (personnelGroupDB == null)
            throw new KeyNotFoundException($"Personnel group '{trimmed}' not found.");

        // The reference check runs only after the group is found, so a missing key reports
        // KeyNotFoundException first.
        await EnsureNotReferencedAsync(trimmed);

        beasContext.PersonnelGroups.Remove(personnelGroupDB);
        await beasContext.SaveChangesAsync();
    }

    /// <summary>
    /// A group still referenced by a personnel record cannot be deleted.
    /// </summary>
    private async Task EnsureNotReferencedAsync(string personnelGroup)
    {
        // Matches the trimmed key exactly against PersgrpId. Any personnel record referring to the
        // group blocks the delete.
        if (await beasContext.Personnel.AnyAsync(x => x.PersgrpId == personnelGroup))
        {
            throw new InvalidOperationException(
                $"Personnel group '{personnelGroup}' is referenced by a personnel record and cannot be deleted.");
        }
    }
}
