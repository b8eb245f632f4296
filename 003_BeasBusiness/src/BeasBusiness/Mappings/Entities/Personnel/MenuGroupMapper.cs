using BeasBusiness.Models.Personnel;
using System.Linq.Expressions;

namespace BeasBusiness.Mappings.Entities.Personnel;

/// <summary>
/// Read mapper for the synthesized Menu Group lookup. It preserves the
/// stored program id and translates a blank description back to null.
/// The write mappers — <see cref="FromDtoToDomain"/> and
/// <see cref="FromDomainToDb"/> — are called only by the registered
/// <c>StandardCreate/Update/DeleteMapping</c> entries in
/// <see cref="PersonnelAutoMapping.Register"/>; the controller never references them directly.
/// </summary>
internal static class MenuGroupMapper
{
    /// <summary>
    /// Trims both key parts for the lookup but passes DescriptionId through unchanged.
    /// </summary>
    public static readonly Expression<Func<BeasMenuGroupDB, MenuGroupLookupDto>> FromDbToDto =
        db => new MenuGroupLookupDto
        {
            ProgramId = db.ProgramId.Trim(),
            MenuId = db.MenuId.Trim(),
            DescriptionId = db.DescriptionId
        };

    /// <summary>
    /// Compiled once at type load for in-memory use; the expression form stays available for query
    /// translation.
    /// </summary>
    public static readonly Func<BeasMenuGroupDB, MenuGroupLookupDto> CompiledFromDbToDto = FromDbToDto.Compile();

    /// <summary>
    /// Promotes a keyless <see cref="MenuGroupLookupDto"/> to the composite-key write model.
    /// The dto has no program id of its own, so the caller supplies it (from the menu-structure
    /// item's <c>menu</c> id) — the contract itself stays unchanged.
    /// </summary>
    public static MenuGroupDomain FromDtoToDomain(string programId, MenuGroupLookupDto dto) =>
        new()
        {
            ProgramId = programId.Trim(),
            MenuId = dto.MenuId.Trim(),
            DescriptionId = string.IsNullOrWhiteSpace(dto.DescriptionId) ? null : dto.DescriptionId.Trim()
        };

    /// <summary>
    /// Copies values as given; trimming and blank-to-null are applied earlier in FromDtoToDomain.
    /// </summary>
    public static BeasMenuGroupDB FromDomainToDb(MenuGroupDomain domain) =>
        new()
        {
            ProgramId = domain.ProgramId,
            MenuId = domain.MenuId,
            DescriptionId = domain.DescriptionId
        };
}
