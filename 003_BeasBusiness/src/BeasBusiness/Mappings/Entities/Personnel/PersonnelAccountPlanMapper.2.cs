using System.Linq.Expressions;
using BeasBusiness.Models.Personnel;

namespace BeasBusiness.Mappings.Entities.Personnel
{
    // FromDbToDto is an expression tree so it can be used in query projections;
    // CompiledFromDbToDto is its cached delegate for in-memory use.
    internal static class PersonnelAccountPlanMapper
    {
        // Number used when the DTO supplies none.
        private const short DefaultNummer = 2;

        /// <summary>
        /// Kept as an expression tree for query translation; Info is not trimmed here, unlike on
        /// the write path.
        /// </summary>
        public static readonly Expression<Func<PersonnelAccountPlanDB, PersonnelAccountPlanDto>> FromDbToDto = db => new()
        {
            PersId = db.PersId.Trim(),
            VonDat = db.VonDat,
            BisDat = db.BisDat,
            Nummer = db.Nummer,
            Info = db.Info,
            CreatedTimestamp = db.CreatedTimestamp,
            CreatedUser = db.CreatedUser,
            ModifiedTimestamp = db.ModifiedTimestamp,
            ModifiedUser = db.ModifiedUser,
        };

        /// <summary>
        /// Cached compiled form of FromDbToDto so in-memory results match projected ones.
        /// </summary>
        public static readonly Func<PersonnelAccountPlanDB, PersonnelAccountPlanDto> CompiledFromDbToDto = FromDbToDto.Compile();

        /// <summary>
        /// A missing Nummer becomes DefaultNummer, 2; blank Info becomes null.
        /// </summary>
        public static PersonnelAccountPlanDomain FromDtoToDomain(PersonnelAccountPlanDto dto) => new()
        {
            PersId = dto.PersId,
            VonDat = dto.VonDat,
            BisDat = dto.BisDat,
            Nummer = dto.Nummer ?? DefaultNummer,
            Info = string.IsNullOrWhiteSpace(dto.Info) ? null : dto.Info.Trim(),
        };

        /// <summary>
        /// PersId and VonDat end up on a new row; ApplyFields does not copy them onto an existing
        /// one.
        /// </summary>
        public static PersonnelAccountPlanDB FromDomainToDb(PersonnelAccountPlanDomain domain) => new()
        {
            PersId = domain.PersId,
            VonDat = domain.VonDat,
            BisDat = domain.BisDat,
            Nummer = domain.Nummer,
            Info = domain.Info,
        };

        // Copies the editable columns from a freshly built row onto the tracked row.
        public static void ApplyFields(PersonnelAccountPlanDB target, PersonnelAccountPlanDB source)
        {
            // PersId and VonDat are not copied, so an update cannot move the plan to another
            // person or start date.
            target.BisDat = source.BisDat;
            target.Nummer = source.Nummer;
            target.Info = source.Info;
        }
    }
}
