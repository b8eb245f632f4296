/*
 * Converts blockage reasons between three shapes: rows joined with a group row become DTOs through
 * an expression tree, DTOs become domain objects, and domain objects become new rows. The flag
 * columns are stored as integers and exposed as booleans, so a stored 2 reads as false and is
 * written back as 0 after a round trip.
 */
using System.Linq.Expressions;
using BeasBusiness.Models.QcBlockageReason;
using BeasBusiness.Models.QcGroup;

namespace BeasBusiness.Mappings.Entities.QcBlockageReason;

internal static class QcBlockageReasonMapper {
    /// <summary>
    /// The group argument may be null when no group row matched; then the group bitmap and color
    /// are null and GroupExists is false. Code is trimmed of surrounding whitespace, and each flag
    /// is true only for the value 1.
    /// </summary>
    public static readonly Expression<Func<QcBlockageReasonDB, QcGroupDB, QcBlockageReasonDto>> FromDbToDto =
        (db, grp) => new QcBlockageReasonDto {
            Code = db.Code!.Trim(),
            Description = db.Description,
            GroupId = db.GroupId,
            GroupBitmap = grp != null ? grp.Bitmap : null,
            GroupColorId = grp != null ? grp.ColorId : null,
            GroupExists = grp != null,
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

    /// <summary>
    /// Keeps only the reason's own columns; audit fields and the group's bitmap, color and
    /// existence flag are dropped.
    /// </summary>
    public static QcBlockageReasonDomain FromDtoToDomain(QcBlockageReasonDto dto) {
        return new QcBlockageReasonDomain {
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
    }

    /// <summary>
    /// Each boolean goes back as 1 or 0, and audit fields stay unset on the new row.
    /// </summary>
    public static QcBlockageReasonDB FromDomainToDb(QcBlockageReasonDomain domain) {
        return new QcBlockageReasonDB {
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
}
