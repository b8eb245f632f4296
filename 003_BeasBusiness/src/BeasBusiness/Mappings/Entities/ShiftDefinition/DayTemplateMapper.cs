/*
 * Moves day templates from database rows to DTOs, from DTOs to domain objects, and from domain
 * objects back to rows.
 */
using System.Linq.Expressions;
using BeasBusiness.Models.ShiftDefinition;

namespace BeasBusiness.Mappings.Entities.ShiftDefinition;

internal static class DayTemplateMapper
{
    /// <summary>
    /// This is an expression tree, so a query provider can translate it. Locked is true only for a
    /// stored 1, and the key has its padding trimmed.
    /// </summary>
    public static readonly Expression<Func<DayTemplateDB, DayTemplateDto>> FromDbToDto =
        db => new DayTemplateDto
        {
            TagmusterId = db.TagmusterId.Trim(),
            Bez = db.Bez,
            BitmapId = db.BitmapId,
            ColorId = db.ColorId,
            Locked = db.Locked == 1,
            CreatedTimestamp = db.CreatedTimestamp,
            CreatedUser = db.CreatedUser,
            ModifiedTimestamp = db.ModifiedTimestamp,
            ModifiedUser = db.ModifiedUser
        };

    /// <summary>
    /// Compiled once, when the class is first used, for mapping rows that are already in memory.
    /// </summary>
    public static readonly Func<DayTemplateDB, DayTemplateDto> CompiledFromDbToDto = FromDbToDto.Compile();

    public static DayTemplateDomain FromDtoToDomain(DayTemplateDto dto)
    {
        return new DayTemplateDomain
        {
            TagmusterId = dto.TagmusterId,
            Bez = dto.Bez,
            BitmapId = dto.BitmapId,
            ColorId = dto.ColorId,
            Locked = dto.Locked
        };
    }

    public static DayTemplateDB FromDomainToDb(DayTemplateDomain domain)
    {
        // Locked is written as 1 or 0, so a stored 2, which was read as false, comes back as 0.
        // The audit fields, which FromDtoToDomain drops, stay at their defaults.
        return new DayTemplateDB
        {
            TagmusterId = domain.TagmusterId,
            Bez = domain.Bez,
            BitmapId = domain.BitmapId,
            ColorId = domain.ColorId,
            Locked = domain.Locked ? 1 : 0
        };
    }
}
