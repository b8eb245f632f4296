using System.Linq.Expressions;

using BeasBusiness.Mappings.Common;
using BeasBusiness.Models.QcGroup;

namespace BeasBusiness.Mappings.Entities.QcGroup;

/// <summary>
/// Reads trim the padded Code, but the write path copies Code as received, so any padding or
/// whitespace in a request reaches the stored row unchanged. Audit fields appear only on the read
/// side; the domain and DB mappings never set them, so they are left to whatever persists the row.
/// </summary>
internal static class QcGroupMapper {
    /// <summary>
    /// Expression for projecting a <see cref="QcGroupDB"/>
    /// onto the corresponding <see cref="QcGroupDto"/> row.
    /// Usable inside <c>.Select()</c> against an EF <c>IQueryable</c>.
    /// </summary>
    public static readonly Expression<Func<QcGroupDB, QcGroupDto>>
        FromDbToDto = db => new QcGroupDto {
            Code = db.Code.Trim(),
            Description = db.Description,
            Bitmap = db.Bitmap,
            ColorId = db.ColorId,
            CreatedTimestamp = db.CreatedTimestamp,
            CreatedUser = db.CreatedUser,
            ModifiedTimestamp = db.ModifiedTimestamp,
            ModifiedUser = db.ModifiedUser,
        };

    /// <summary>Map a PUT/POST request body to a domain value.</summary>
    public static QcGroupDomain FromDtoToDomain(QcGroupDto dto) => new() {
        Code = dto.Code,
        Description = dto.Description,
        Bitmap = dto.Bitmap,
        ColorId = dto.ColorId,
    };

    /// <summary>Map a domain value back to the DB-shaped row for persistence.</summary>
    public static QcGroupDB FromDomainToDb(QcGroupDomain domain) => new() {
        Code = domain.Code,
        Description = domain.Description,
        Bitmap = domain.Bitmap,
        ColorId = domain.ColorId,
    };
}
