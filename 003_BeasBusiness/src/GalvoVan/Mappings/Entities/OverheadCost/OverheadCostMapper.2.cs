/*
 * Converts overhead-cost records from a database row to a transfer object, and from a transfer
 * object to a domain object. The first conversion is an expression tree rather than a delegate, so
 * a LINQ provider can translate it inside a query, or it can be compiled and run in memory. The
 * second is an ordinary method that copies only part of the transfer object into the domain
 * object.
 */
using System.Linq.Expressions;
using BeasBusiness.Models.OverheadCost;

namespace BeasBusiness.Mappings.Entities.OverheadCost;

internal static class OverheadCostMapper
{
    /// <summary>
    /// Because this is an expression tree, the null check on SchemaId is a ternary, since
    /// expression trees cannot contain the ?. operator. Trimming strips surrounding whitespace, so
    /// "AB  " becomes "AB". PrecalculationDefault and VisibleTime are true only for the exact
    /// string "J"; "j", any other text, or null gives false. The two Calculate flags are true only
    /// when the value equals 1, so 0, 2 or -1 all give false.
    /// </summary>
    public static readonly Expression<Func<OverheadCostDB, OverheadCostDto>> FromDbToDto = db => new OverheadCostDto
    {
        BuchNrId = db.BuchNrId,
        SchemaId = db.SchemaId != null ? db.SchemaId.Trim() : null,
        SortOrder                     = db.SortOrder,
        Designation                   = db.Designation,
        Type                          = db.Type,
        Question                      = db.Question,
        Value                         = db.Value,
        MarginalCostPercent           = db.MarginalCostPercent,
        FullCostPercent               = db.FullCostPercent,
        MarketCostPercent             = db.MarketCostPercent,
        MarginalCostValue             = db.MarginalCostValue,
        FullCostValue                 = db.FullCostValue,
        MarginalCostPerPiece          = db.MarginalCostPerPiece,
        FullCostPerPiece              = db.FullCostPerPiece,
        MarketCostValue               = db.MarketCostValue,
        PercentReference              = db.PercentReference,
        PercentReferenceToFixed       = db.PercentReferenceToFixed,
        PercentDiscountSurcharge      = db.PercentDiscountSurcharge,
        AccountDebit                  = db.AccountDebit,
        AccountMarginalCost           = db.AccountMarginalCost,
        AccountFullCost               = db.AccountFullCost,
        AccountManufacturing          = db.AccountManufacturing,
        AccountWip                    = db.AccountWip,
        UDF1 = db.UDF1,
        UDF2 = db.UDF2,
        UDF3 = db.UDF3,
        UDF4 = db.UDF4,
        SumRange                      = db.SumRange,
        Reference                     = db.Reference,
        TimeTypeIdOrGroup             = db.TimeTypeIdOrGroup,
        PrecalculationDefault         = db.PrecalculationDefault == "J",
        Bitmap                        = db.Bitmap,
        Color                         = db.Color,
        SaveAs                        = db.SaveAs,
        ScriptId                      = db.ScriptId,
        Price1                        = db.Price1,
        Price2                        = db.Price2,
        Price3                        = db.Price3,
        Price4                        = db.Price4,
        CalculateInPrecalculation     = db.CalculateInPrecalculation == 1,
        CalculateInPostcalculation    = db.CalculateInPostcalculation == 1,
        TimeTarget                    = db.TimeTarget,
        TimeActual                    = db.TimeActual,

        SumPriceType                  = db.SumPriceType,
        VisibleTime                   = db.VisibleTime == "J",

        CreatedTimestamp              = db.CreatedTimestamp,
        CreatedUser                   = db.CreatedUser,
        ModifiedTimestamp             = db.ModifiedTimestamp,
        ModifiedUser                  = db.ModifiedUser
    };

    /// <summary>
    /// Only thirteen properties are copied. BuchNrId, SortOrder, the cost percentages and values,
    /// the prices, the times and the audit fields are not set here. A null dto throws
    /// NullReferenceException when its first property is read.
    /// </summary>
    public static OverheadCostDomain FromDtoToDomain(OverheadCostDto dto)
    {
        return new OverheadCostDomain
        {
            SchemaId                = dto.SchemaId,
            Type                   = dto.Type,
            Designation            = dto.Designation,
            Question               = dto.Question,
            AccountMarginalCost    = dto.AccountMarginalCost,
            AccountFullCost        = dto.AccountFullCost,
            AccountManufacturing   = dto.AccountManufacturing,
            AccountWip             = dto.AccountWip,
            UDF1                   = dto.UDF1,
            UDF2                   = dto.UDF2,
            UDF3                   = dto.UDF3,
            UDF4                   = dto.UDF4,
            TimeTypeIdOrGroup      = dto.TimeTypeIdOrGroup
        };
    }
}
