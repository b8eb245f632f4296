/*
 * Converts QC groups from rows to DTOs through an expression tree, from DTOs to domain objects,
 * and from domain objects back to rows; only code, description, bitmap and color survive the full
 * round trip.
 */
using System.Linq.Expressions;
using BeasBusiness.Models.QcGroup;

namespace BeasBusiness.Mappings.Entities.QcGroup;

internal static class QcGroupMapper {
    /// <summary>
    /// Code is trimmed of surrounding whitespace, and audit timestamps and users are carried only
    /// into the DTO.
    /// </summary>
    public static readonly Expression<Func<QcGroupDB, QcGroupDto>> FromDbToDto = db => new QcGroupDto {
        Code = db.Code!.Trim(),
        Description = db.Description,
        Bitmap = db.Bitmap,
        ColorId = db.ColorId,
        CreatedTimestamp = db.CreatedTimestamp,
        CreatedUser = db.CreatedUser,
        ModifiedTimestamp = db.ModifiedTimestamp,
        ModifiedUser = db.ModifiedUser,
    };

    public static QcGroupDomain FromDtoToDomain(QcGroupDto dto) {
        return new QcGroupDomain {
            Code = dto.Code,
            Description = dto.Description,
            Bitmap = dto.Bitmap,
            ColorId = dto.ColorId,
        };
    }

    /// <summary>
    /// Audit fields stay unset on the new row.
    /// </summary>
    public static QcGroupDB FromDomainToDb(QcGroupDomain domain) {
        return new QcGroupDB {
            Code = domain.Code,
            Description = domain.Description,
            Bitmap = domain.Bitmap,
            ColorId = domain.ColorId,
        };
    }
}
