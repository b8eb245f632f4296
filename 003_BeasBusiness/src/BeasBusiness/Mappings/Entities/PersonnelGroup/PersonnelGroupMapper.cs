/*
 * Projects personnel group rows into DTOs in two forms: an expression tree that a LINQ query
 * provider can translate, and a compiled delegate for objects already in memory. Only the group
 * key is trimmed; Description is passed through as stored.
 */
using System.Linq.Expressions;
using BeasBusiness.Models.PersonnelGroup;

namespace BeasBusiness.Mappings.Entities.PersonnelGroup;

internal static class PersonnelGroupMapper
{
    public static readonly Expression<Func<PersonnelGroupDB, PersonnelGroupDto>> FromDbToDto =
        db => new PersonnelGroupDto
        {
            PersonnelGroup = db.PersonnelGroup.Trim(),
            Description = db.Description,
            MachinePersonCount = db.MachinePersonCount,
            PlannedCapacityPerDay = db.PlannedCapacityPerDay,
            CreatedTimestamp = db.CreatedTimestamp,
            CreatedUser = db.CreatedUser,
            ModifiedTimestamp = db.ModifiedTimestamp,
            ModifiedUser = db.ModifiedUser
        };

    /// <summary>
    /// Compiled once when the class is first used, so every call reuses the same delegate.
    /// </summary>
    public static readonly Func<PersonnelGroupDB, PersonnelGroupDto> CompiledFromDbToDto = FromDbToDto.Compile();

    /// <summary>
    /// Keeps only the group key and description.
    /// </summary>
    public static PersonnelGroupDomain FromDtoToDomain(PersonnelGroupDto dto) => new()
    {
        PersonnelGroup = dto.PersonnelGroup,
        Description = dto.Description
    };
}
