using System;
using System.Linq.Expressions;
using BeasBusiness.Models.ShiftDefinition;

namespace BeasBusiness.Mappings.Entities.ShiftDefinition;

/// <summary>
/// Mapper entre DayTemplateDB (Entity Framework), DayTemplateDto (API) y DayTemplateDomain (Business logic).
/// Soporta tanto proyecciones LINQ optimizadas como conversiones en memoria.
/// </summary>
internal static class DayTemplateMapper
{
    /// <summary>
    /// Proyección de base de datos a DTO optimizada para consultas LINQ.
    /// </summary>
    public static readonly Expression<Func<DayTemplateDB, DayTemplateDto>> FromDbToDto = db => new DayTemplateDto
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
    /// Versión compilada de FromDbToDto para conversiones en memoria.
    /// </summary>
    public static readonly Func<DayTemplateDB, DayTemplateDto> CompiledFromDbToDto = FromDbToDto.Compile();

    /// <summary>
    /// Convierte DayTemplateDto (Api) a DayTemplateDomain (Business logic).
    /// </summary>
    public static DayTemplateDomain FromDtoToDomain(DayTemplateDto dto) => new DayTemplateDomain
    {
        TagmusterId = dto.TagmusterId,
        Bez = dto.Bez,
        BitmapId = dto.BitmapId,
        ColorId = dto.ColorId,
        Locked = dto.Locked
    };

    /// <summary>
    /// Convierte DayTemplateDomain (Business logic) a DayTemplateDB (EntityFramework).
    /// </summary>
    public static DayTemplateDB FromDomainToDb(DayTemplateDomain domain) => new DayTemplateDB
    {
        TagmusterId = domain.TagmusterId,
        Bez = domain.Bez,
        BitmapId = domain.BitmapId,
        ColorId = domain.ColorId,
        Locked = domain.Locked ? 1 : 0
    };
}
