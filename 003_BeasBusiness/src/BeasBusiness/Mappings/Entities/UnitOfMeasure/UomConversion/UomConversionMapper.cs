/*
 * Maps unit conversion rows. The expression projects DB rows into DTOs with trimmed codes. The
 * same expression is compiled once for in-memory use. DTOs become trimmed domain objects. Domain
 * objects, plus a conversion type chosen by the caller, become DB rows.
 */
using BeasBusiness.Models.UnitOfMeasure.UomConversion;
using System.Linq.Expressions;

namespace BeasBusiness.Mappings.Entities.UnitOfMeasure.UomConversion;

internal static class UomConversionMapper
{
    public static readonly Expression<Func<UomConversionDB, UomConversionDto>> FromDBToDTO =
        db => new UomConversionDto
        {
            FromUomCode = db.FromUomCode.Trim(),
            ToUomCode = db.ToUomCode.Trim(),
            ConversionType = db.ConversionType,
            Formula = db.Formula,
            CreatedTimestamp = db.CreatedTimestamp,
            CreatedUser = db.CreatedUser,
            ModifiedTimestamp = db.ModifiedTimestamp,
            ModifiedUser = db.ModifiedUser
        };


    /// <summary>
    /// Compiled once when the type is initialised, so every in-memory mapping reuses one delegate
    /// instead of compiling per call.
    /// </summary>
    public static readonly Func<UomConversionDB, UomConversionDto> CompiledFromDbToDto = FromDBToDTO.Compile();

    /// <summary>
    /// A null formula becomes an empty string. The codes are trimmed again so that DTOs built
    /// outside the projection come out alike.
    /// </summary>
    public static UomConversionDomain FromDtoToDomain(UomConversionDto dto) => new()
    {
        FromUomCode = dto.FromUomCode.Trim(),
        ToUomCode = dto.ToUomCode.Trim(),
        Formula = (dto.Formula ?? string.Empty).Trim()
    };

    /// <summary>
    /// The audit fields keep their defaults here.
    /// </summary>
    public static UomConversionDB FromDomainToDb(UomConversionDomain domain, string conversionType) => new()
    {
        FromUomCode = domain.FromUomCode,
        ToUomCode = domain.ToUomCode,
        ConversionType = conversionType,
        Formula = domain.Formula
    };
}
