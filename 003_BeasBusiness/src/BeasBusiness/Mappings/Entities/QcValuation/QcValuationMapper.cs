/*
 * Converts QC valuation records between database rows, DTOs and domain objects. FromDbToDto is an
 * expression tree rather than a method, so it can be used inside a query together with an optional
 * group row. It trims the identifier and turns a null one into an empty string. When no group is
 * present, it sets GroupExists to false and leaves the group's bitmap and colour null. It reads
 * each integer flag as true only when it equals 1. The other two methods copy the editable fields
 * along the path from DTO to domain to database.
 */
using System.Linq.Expressions;
using BeasBusiness.Models.QcGroup;
using BeasBusiness.Models.QcValuation;

namespace BeasBusiness.Mappings.Entities.QcValuation
{
    /// <summary>
    /// Mapper klasy <see cref="QcValuationDB"/> na <see cref="QcValuationDto"/>.<br/>
    /// Wymagane jest opakowanie w statycznÄ… klasÄ™ w celu wykorzystania wyraĹĽenia(odwzorowania) LINQ.
    /// </summary>
    internal static class QcValuationMapper
    {
        /// <summary>
        /// WyraĹĽenie(odwzorowanie) mapujÄ…ce z formatu <see cref="QcValuationDB"/> do <see cref="QcValuationDto"/>.<br/>
        /// Ze wzglÄ™du na niedoskonaĹ‚oĹ›Ä‡ EF Core i lambd nie moĹĽna wywoĹ‚ywaÄ‡ innych fragmentĂłw kodu z wnÄ™trza mapowania, np.
        /// <code>FromModelToDto<DTO>.
        /// </summary>
        public static readonly Expression<Func<QcValuationDB, QcGroupDB?, QcValuationDto>> FromDbToDto =
            (db, grp) => new()
            {
                ValuationId = db.ValuationId != null ? db.ValuationId.Trim() : string.Empty,
                Description = db.Description,
                GroupId = db.GroupId,
                GroupBitmap = grp != null ? grp.Bitmap : null,
                GroupColorId = grp != null ? grp.ColorId : null,
                GroupExists = grp != null,
                Bitmap = db.Bitmap,
                ColorId = db.ColorId,
                InOrder = (db.InOrder == 1),
                InMeasuring = (db.InMeasuring == 1),
                InMeasuringPos = (db.InMeasuringPos == 1),
                FromDate = db.FromDate,
                ToDate = db.ToDate,
                CreatedTimestamp = db.CreatedTimestamp,
                CreatedUser = db.CreatedUser,
                ModifiedTimestamp = db.ModifiedTimestamp,
                ModifiedUser = db.ModifiedUser
            };

        /// <summary>
        /// Copies only the editable fields. The group display fields, GroupExists and the
        /// created/modified audit values are dropped, so they are not present on the domain object.
        /// </summary>
        public static QcValuationDomain FromDtoToDomain(QcValuationDto dto) => new()
        {
            ValuationId = dto.ValuationId,
            Description = dto.Description,
            GroupId = dto.GroupId,
            Bitmap = dto.Bitmap,
            ColorId = dto.ColorId,
            InOrder = dto.InOrder,
            InMeasuring = dto.InMeasuring,
            InMeasuringPos = dto.InMeasuringPos,
            FromDate = dto.FromDate,
            ToDate = dto.ToDate,
        };

        /// <summary>
        /// Writes each flag back as 1 or 0, the inverse of the "== 1" test in FromDbToDto. A stored
        /// 2 therefore reads as false and is saved back as 0. The audit fields are not assigned
        /// here, and ValuationId is passed through without trimming.
        /// </summary>
        public static QcValuationDB FromDomainToDb(QcValuationDomain domain) => new()
        {
            ValuationId = domain.ValuationId,
            Description = domain.Description,
            GroupId = domain.GroupId,
            Bitmap = domain.Bitmap,
            ColorId = domain.ColorId,
            InOrder = domain.InOrder ? 1 : 0,
            InMeasuring = domain.InMeasuring ? 1 : 0,
            InMeasuringPos = domain.InMeasuringPos ? 1 : 0,
            FromDate = domain.FromDate,
            ToDate = domain.ToDate
        };
    }
}
