/*
 * Converts complaint origins between database row, DTO and domain forms. Reading from the database
 * trims the code and turns the integer flags into booleans. Writing back turns the booleans into 1
 * or 0 and leaves the audit fields at their defaults.
 */
using System.Linq.Expressions;
using BeasBusiness.Models.ComplaintOrigin;

namespace BeasBusiness.Mappings.Entities.ComplaintOrigin;

internal static class ComplaintOriginMapper
{
    /// <summary>
    /// Only a stored 1 reads as true, while 0, 2 or -1 all read as false. A stored 2 therefore
    /// comes back as 0 after a read, convert and write round trip.
    /// </summary>
    public static readonly Expression<Func<ComplaintOriginDB, ComplaintOriginDto>> FromDbToDto =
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

    public static ComplaintOriginDomain FromDtoToDomain(ComplaintOriginDto dto) =>
        new()
        {
            Code = dto.Code,
            Description = dto.Description,
            ForSales = dto.ForSales,
            ForPurchase = dto.ForPurchase,
            ForInternal = dto.ForInternal
        };

    /// <summary>
    /// Code is copied as given, without trimming.
    /// </summary>
    public static ComplaintOriginDB FromDomainToDb(ComplaintOriginDomain domain) =>
        new()
        {
            Code = domain.Code,
            Description = domain.Description,
            ForSales = domain.ForSales ? 1 : 0,
            ForPurchase = domain.ForPurchase ? 1 : 0,
            ForInternal = domain.ForInternal ? 1 : 0
        };
}
