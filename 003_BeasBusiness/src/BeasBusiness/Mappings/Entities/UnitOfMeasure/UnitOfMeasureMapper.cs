/*
 * Moves units of measure between layers. An expression turns SAP unit rows into DTOs, and the
 * query provider can translate it. DTOs then become domain objects. Each domain object is split
 * two ways on save: FromDomainToDb builds the Beas-side row, which holds texts, decimals and
 * rounding. BuildSapSLRequest builds a key/value body that carries the name and the measures.
 */
using BeasBusiness.Models.UnitOfMeasure;
using System.Linq.Expressions;

namespace BeasBusiness.Mappings.Entities.UnitOfMeasure;

internal static class UnitOfMeasureMapper
{
    /// <summary>
    /// Read from the SAP table; the code is trimmed in the query. The Beas-side fields (texts,
    /// decimals, rounding) live in UnitOfMeasureBeasDB, so they keep the DTO's defaults here.
    /// </summary>
    public static readonly Expression<Func<UnitOfMeasureSapDB, UnitOfMeasureDto>> FromDbToDto =
        db => new UnitOfMeasureDto
        {
            UomCode = db.UomCode.Trim(),
            UomEntry = db.UomEntry,
            UomName = db.UomName,
            Locked = db.Locked,
            Length1 = db.Length1,
            Width1 = db.Width1,
            Height1 = db.Height1,
            Volume = db.Volume,
            Weight1 = db.Weight1
        };

    /// <summary>
    /// UomEntry and Locked stay on the DTO. All other DTO fields, including the Beas texts and
    /// rounding, are copied to the domain object.
    /// </summary>
    public static UnitOfMeasureDomain FromDtoToDomain(UnitOfMeasureDto dto) => new()
    {
        UomCode = dto.UomCode,
        UomName = dto.UomName,
        TextSingular = dto.TextSingular,
        TextPlural = dto.TextPlural,
        Decimals = dto.Decimals,
        MrpRoundingType = dto.MrpRoundingType,
        MrpRoundingDecimals = dto.MrpRoundingDecimals,
        BomRoundingType = dto.BomRoundingType,
        BomRoundingDecimals = dto.BomRoundingDecimals,
        Length1 = dto.Length1,
        Width1 = dto.Width1,
        Height1 = dto.Height1,
        Volume = dto.Volume,
        Weight1 = dto.Weight1,
    };

    /// <summary>
    /// A null Decimals is stored as 0. The name and the dimensions are left out here, because they
    /// travel through BuildSapSLRequest instead.
    /// </summary>
    public static UnitOfMeasureBeasDB FromDomainToDb(UnitOfMeasureDomain domain) => new()
    {
        UomCode = domain.UomCode,
        TextSingular = domain.TextSingular,
        TextPlural = domain.TextPlural,
        Decimals = domain.Decimals ?? 0,
        MrpRoundingType = domain.MrpRoundingType,
        MrpRoundingDecimals = domain.MrpRoundingDecimals,
        BomRoundingType = domain.BomRoundingType,
        BomRoundingDecimals = domain.BomRoundingDecimals,
    };

    public static Dictionary<string, object> BuildSapSLRequest(UnitOfMeasureDomain domain)
    {
        var Dic = new Dictionary<string, object>
        {
            ["Code"] = domain.UomCode,
            ["Name"] = domain.UomName,
            ["Length1"] = domain.Length1,
            ["Width1"] = domain.Width1,
            ["Height1"] = domain.Height1,
            ["Volume"] = domain.Volume,
            ["Weight1"] = domain.Weight1
        };

        // Entries whose value is null are dropped, so only supplied fields are sent. For example,
        // if the name and all five measures are null, only "Code" remains, provided the code
        // itself is set.
        return Dic.Where(field => field.Value != null).ToDictionary(field => field.Key, field => field.Value);
    }
}
