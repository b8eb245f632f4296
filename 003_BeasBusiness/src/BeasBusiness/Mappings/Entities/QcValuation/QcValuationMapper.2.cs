/*
 * Converts QC valuation records between database, DTO and domain shapes. FromDbToDto reads a
 * valuation row together with an optional QC group, trims the id and turns integer flags into
 * booleans. FromDtoToDomain and FromDomainToDb carry data back toward storage, turning the
 * booleans into 1 or 0 and leaving out the group bitmap, group colour and audit fields.
 */
using BeasBusiness.Models.QcGroup;
using System;
using System.Linq.Expressions;
using BeasBusiness.Models.QcValuation;

namespace BeasBusiness.Mappings.Entities.QcValuation;

internal static class QcValuationMapper
{
    /// <summary>
    /// Kept as an expression tree so a query can use it as a projection; grp may be null when no
    /// group matches, which yields null group bitmap and colour. Only a flag value of 1 becomes
    /// true, so 2 reads as false.
    /// </summary>
    public static readonly Expression<Func<QcValuationDB, QcGroupDB?, QcValuationDto>> FromDbToDto =
        (db, grp) => new QcValuationDto
        {
            ValuationId = db.ValuationId.Trim(),
            Description = db.Description,
            GroupId = db.GroupId,
            GroupBitmap = grp != null ? grp.Bitmap : null,      // ✅ from joined QcGroup
            GroupColorId = grp != null ? grp.ColorId : null,
            Bitmap = db.Bitmap,
            ColorId = db.ColorId,
            InOrder = db.InOrder == 1 ? true : false,
            InMeasuring = db.InMeasuring == 1 ? true : false,
            InMeasuringPos = db.InMeasuringPos == 1 ? true : false,
            FromDate = db.FromDate,
            ToDate = db.ToDate,

            // Audited fields
            CreatedTimestamp = db.CreatedTimestamp,
            CreatedUser = db.CreatedUser,
            ModifiedTimestamp = db.ModifiedTimestamp,
            ModifiedUser = db.ModifiedUser
        };


    public static QcValuationDomain FromDtoToDomain(QcValuationDto dto)
    {
        return new QcValuationDomain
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
            ToDate = dto.ToDate
        };
    }
    public static QcValuationDB FromDomainToDb(QcValuationDomain domain)
    {
        // Each flag comes out as exactly 1 or 0, so a stored 2 read as false is written back as 0.
        return new QcValuationDB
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
