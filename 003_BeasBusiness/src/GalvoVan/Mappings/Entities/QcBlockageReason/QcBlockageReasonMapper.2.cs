using System.Linq.Expressions;

using BeasBusiness.Mappings.Common;
using BeasBusiness.Models.QcBlockageReason;

namespace BeasBusiness.Mappings.Entities.QcBlockageReason;

/// <summary>
/// Flags are stored as nullable ints and only the exact value 1 reads as true, so null, 0 or any
/// other number all become false (2 → false). Writing back always stores 1 or 0, so a row holding
/// null or 2 is normalised on its next save. Code is trimmed on read but not on write. Validity
/// dates pass through unchanged in both directions.
/// </summary>
internal static class QcBlockageReasonMapper {
    /// <summary>
    /// Expression for projecting a <see cref="QcBlockageReasonDB"/>
    /// onto the corresponding <see cref="QcBlockageReasonDto"/> row.
    /// Usable inside <c>.Select()</c> against an EF <c>IQueryable</c>.
    ///
    /// Bool flags are recomputed from the nullable ints — so the wire
    /// shape stays clean booleans.
    /// </summary>
    public static readonly Expression<Func<QcBlockageReasonDB, QcBlockageReasonDto>>
        FromDbToDto = db => new QcBlockageReasonDto {
            Code = db.Code.Trim(),
            Description = db.Description,
            GroupId = db.GroupId,
            Bitmap = db.Bitmap,
            ColorId = db.ColorId,
            QcOrder = db.QcOrder == 1,
            Sample = db.Sample == 1,
            Measurement = db.Measurement == 1,
            ReleaseBlock = db.ReleaseBlock == 1,
            ValidFrom = db.ValidFrom,
            ValidTo = db.ValidTo,
            CreatedTimestamp = db.CreatedTimestamp,
            CreatedUser = db.CreatedUser,
            ModifiedTimestamp = db.ModifiedTimestamp,
            ModifiedUser = db.ModifiedUser,
        };

    /// <summary>Map a PUT/POST request body to a domain value.</summary>
    public static QcBlockageReasonDomain FromDtoToDomain(QcBlockageReasonDto dto) => new() {
        Code = dto.Code,
        Description = dto.Description,
        GroupId = dto.GroupId,
        Bitmap = dto.Bitmap,
        ColorId = dto.ColorId,
        QcOrder = dto.QcOrder,
        Sample = dto.Sample,
        Measurement = dto.Measurement,
        ReleaseBlock = dto.ReleaseBlock,
        ValidFrom = dto.ValidFrom,
        ValidTo = dto.ValidTo,
    };

    /// <summary>
    /// Map a domain value back to the DB-shaped row for
    /// persistence. Bool flags collapse to ints: true → 1, false → 0.
    /// </summary>
    public static QcBlockageReasonDB FromDomainToDb(QcBlockageReasonDomain domain) => new() {
        Code = domain.Code,
        Description = domain.Description,
        GroupId = domain.GroupId,
        Bitmap = domain.Bitmap,
        ColorId = domain.ColorId,
        QcOrder = domain.QcOrder ? 1 : 0,
        Sample = domain.Sample ? 1 : 0,
        Measurement = domain.Measurement ? 1 : 0,
        ReleaseBlock = domain.ReleaseBlock ? 1 : 0,
        ValidFrom = domain.ValidFrom,
        ValidTo = domain.ValidTo,
    };
}
