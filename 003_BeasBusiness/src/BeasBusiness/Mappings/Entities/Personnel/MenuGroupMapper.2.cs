/*
 * Maps menu group rows to lookup DTOs, either inside a query or in memory, and maps DTOs back
 * through a domain object to new rows.
 */
using System.Linq.Expressions;
using BeasBusiness.Models.Personnel;

namespace BeasBusiness.Mappings.Entities.Personnel
{
    // FromDbToDto is an expression tree so it can be used in query projections;
    // CompiledFromDbToDto is its cached delegate for in-memory use.
    internal static class MenuGroupMapper
    {
        public static readonly Expression<Func<BeasMenuGroupDB, MenuGroupLookupDto>> FromDbToDto = db => new()
        {
            ProgramId = db.ProgramId.Trim(),
            MenuId = db.MenuId.Trim(),
            DescriptionId = db.DescriptionId,
        };

        /// <summary>
        /// Compiled once when the type is initialised. It must stay declared after FromDbToDto,
        /// because static fields initialise in order and FromDbToDto would otherwise still be null
        /// here.
        /// </summary>
        public static readonly Func<BeasMenuGroupDB, MenuGroupLookupDto> CompiledFromDbToDto = FromDbToDto.Compile();

        /// <summary>
        /// ProgramId comes from the argument rather than the DTO, and a blank DescriptionId becomes
        /// null.
        /// </summary>
        public static MenuGroupDomain FromDtoToDomain(string programId, MenuGroupLookupDto dto) => new()
        {
            ProgramId = programId.Trim(),
            MenuId = dto.MenuId.Trim(),
            DescriptionId = string.IsNullOrWhiteSpace(dto.DescriptionId) ? null : dto.DescriptionId.Trim(),
        };

        /// <summary>
        /// Copies the values as they are, so any trimming has to happen beforehand in
        /// FromDtoToDomain.
        /// </summary>
        public static BeasMenuGroupDB FromDomainToDb(MenuGroupDomain domain) => new()
        {
            ProgramId = domain.ProgramId,
            MenuId = domain.MenuId,
            DescriptionId = domain.DescriptionId,
        };
    }
}
