/*
 * Converts wage type records between their database row, transfer object and domain forms. Reading
 * starts from an expression tree that can serve as a query projection, with a compiled copy for
 * objects already in memory. Writing goes from transfer object to domain to a new database row.
 * Only the reading direction carries the created and modified audit fields, so code that saves the
 * row built here must set them itself.
 */
using BeasBusiness.Models.WageType;
using System.Linq.Expressions;

namespace BeasBusiness.Mappings.Entities.WageType;

internal static class WageTypeMapper
{
    /// <summary>
    /// WageType is the only field trimmed, so a stored value of "W1  " reaches the transfer object
    /// as "W1". Every other field passes through exactly as stored.
    /// </summary>
    public static readonly Expression<Func<WageTypeDB, WageTypeDto>> FromDbToDto = db => new WageTypeDto
    {
        WageType = db.WageType.Trim(),
        Description = db.Description,
        KststId = db.KststId,
        CostCarrier = db.CostCarrier,
        Color = db.Color,
        BitmapId = db.BitmapId,
        UDF1 = db.UDF1,
        UDF2 = db.UDF2,
        UDF3 = db.UDF3,
        UDF4 = db.UDF4,
        CreatedTimestamp = db.CreatedTimestamp,
        CreatedUser = db.CreatedUser,
        ModifiedTimestamp = db.ModifiedTimestamp,
        ModifiedUser = db.ModifiedUser
    };

    /// <summary>
    /// Compiled once, when the class is first used, and shared by all callers afterwards. It
    /// applies the same mapping, trim included, to rows that are already loaded in memory.
    /// </summary>
    public static readonly Func<WageTypeDB, WageTypeDto> CompiledFromDbToDto = FromDbToDto.Compile();

    public static WageTypeDomain FromDtoToDomain(WageTypeDto dto)
    {
        return new WageTypeDomain
        {
            WageType = dto.WageType,
            Description = dto.Description,
            KststId = dto.KststId,
            CostCarrier = dto.CostCarrier,
            Color = dto.Color,
            BitmapId = dto.BitmapId,
            UDF1 = dto.UDF1,
            UDF2 = dto.UDF2,
            UDF3 = dto.UDF3,
            UDF4 = dto.UDF4
        };
    }

    public static WageTypeDB FromDomainToDb(WageTypeDomain domain)
    {
        return new WageTypeDB
        {
            WageType = domain.WageType,
            Description = domain.Description,
            KststId = domain.KststId,
            CostCarrier = domain.CostCarrier,
            Color = domain.Color,
            BitmapId = domain.BitmapId,
            UDF1 = domain.UDF1,
            UDF2 = domain.UDF2,
            UDF3 = domain.UDF3,
            UDF4 = domain.UDF4
        };
    }
}
