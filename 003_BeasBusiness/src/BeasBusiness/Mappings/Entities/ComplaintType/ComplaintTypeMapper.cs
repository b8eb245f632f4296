/*
 * Converts complaint types between database row, DTO and domain forms. The read path trims the
 * code and maps integer flags to booleans, and the write path maps the booleans back to 1 or 0.
 */
using System.Linq.Expressions;
using BeasBusiness.Models.ComplaintType;

namespace BeasBusiness.Mappings.Entities.ComplaintType;

internal static class ComplaintTypeMapper
{
    /// <summary>
    /// Expression tree for use in query projections. A flag value of 1 gives true, and any other
    /// integer gives false.
    /// </summary>
    public static readonly Expression<Func<ComplaintTypeDB, ComplaintTypeDto>> FromDbToDto =
        db => new()
        {
            Code = db.Code.Trim(),
            Description = db.Description,
            ForSales = db.ForSales == 1 ? true : false,
            ForPurchase = db.ForPurchase == 1 ? true : false,
            ForInternal = db.ForInternal == 1 ? true : false,
            CreatedTimestamp = db.CreatedTimestamp,
            CreatedUser = db.CreatedUser,
            ModifiedTimestamp = db.ModifiedTimestamp,
            ModifiedUser = db.ModifiedUser
        };

    public static ComplaintTypeDomain FromDtoToDomain(ComplaintTypeDto dto) =>
        new()
        {
            Code = dto.Code,
            Description = dto.Description,
            ForSales = dto.ForSales,
            ForPurchase = dto.ForPurchase,
            ForInternal = dto.ForInternal
        };

    /// <summary>
    /// Code is written as given, without trimming. The created and modified audit fields are not
    /// set and keep their defaults.
    /// </summary>
    public static ComplaintTypeDB FromDomainToDb(ComplaintTypeDomain domain) =>
        new()
        {
            Code = domain.Code,
            Description = domain.Description,
            ForSales = domain.ForSales ? 1 : 0,
            ForPurchase = domain.ForPurchase ? 1 : 0,
            ForInternal = domain.ForInternal ? 1 : 0
        };
}
