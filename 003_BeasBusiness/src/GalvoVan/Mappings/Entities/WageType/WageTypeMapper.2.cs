/*
 * Converts wage type records between database, DTO and domain shapes. Rows become DTOs through an
 * expression tree, or through its compiled delegate for in-memory objects. DTOs then become domain
 * objects, and domain objects become new rows again. Only the row-to-DTO step trims the WageType
 * code and carries the created and modified audit fields.
 */
using BeasBusiness.Models.WageType;
using System;

namespace BeasBusiness.Mappings.Entities.WageType
{
    internal static class WageTypeMapper
    {
        public static readonly System.Linq.Expressions.Expression<Func<WageTypeDB, WageTypeDto>> FromDbToDto =
        db => new WageTypeDto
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
        /// Compiled once during static initialization. It must stay declared after FromDbToDto,
        /// because static fields initialize in text order and FromDbToDto would otherwise still be
        /// null here.
        /// </summary>
        public static readonly Func<WageTypeDB, WageTypeDto> CompiledFromDbToDto = FromDbToDto.Compile();

        /// <summary>
        /// Copies the ten descriptive fields only; the DTO's audit timestamps and users are not
        /// carried over.
        /// </summary>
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

        /// <summary>
        /// Builds a new row from the same ten fields and leaves its audit properties unset.
        /// </summary>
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
}
