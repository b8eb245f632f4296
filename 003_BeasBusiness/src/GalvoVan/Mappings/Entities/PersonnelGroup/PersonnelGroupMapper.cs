using System.Linq.Expressions;
using BeasBusiness.Models.PersonnelGroup;

namespace BeasBusiness.Mappings.Entities.PersonnelGroup;

/// <summary>
/// Maps PERS planning groups (PRSGRU) between the domain shape and the wiki
/// contract PersonnelGroupDto. The wiki contract has no Bitmap member.
/// </summary>
internal static class PersonnelGroupMapper
{
    /// <summary>Projects a PERSGRU definition row onto the wiki contract DTO.</summary>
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

    /// <summary>Compiled delegate of FromDbToDto for in-memory mapping.</summary>
    public static readonly Func<PersonnelGroupDB, PersonnelGroupDto> CompiledFromDbToDto = FromDbToDto.Compile();

    /// <summary>Builds the core domain model used by the core service.</summary>
    public static PersonnelGroupDomain FromDtoToDomain(PersonnelGroupDto dto) =>
        new()
        {
            PersonnelGroup = dto.PersonnelGroup,
            Description = dto.Description
        };
}
