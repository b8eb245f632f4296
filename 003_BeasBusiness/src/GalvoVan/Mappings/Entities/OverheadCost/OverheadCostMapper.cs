/*
 * Converts overhead cost records between three shapes: the stored entity OverheadCostDB, the
 * transfer object OverheadCostDto and the domain object OverheadCostDomain. Stored flags are kept
 * as "J"/other strings and 1/other integers; the read mappings turn them into nullable booleans,
 * and ApplyDomain writes them back as "J"/"N" and 1/0. New records start from NewDomain or
 * FromDtoToDomain, take client values through MergeDto, and reach the entity through ApplyDomain.
 * ApplyDomain leaves the key, schema, Question and audit columns alone, so QuestionAfterUpdate
 * supplies Question separately. Copy duplicates an entity under a new key with fresh audit values.
 */
using System.Linq.Expressions;
using BeasBusiness.Models.OverheadCost;

namespace BeasBusiness.Mappings.Entities.OverheadCost;

/// <summary>
/// Holds no state. In this class, the two constants are used only by NewDomain.
/// </summary>
internal static class OverheadCostMapper
{
    /// <summary>
    /// Written into Bitmap by NewDomain; the doubled backslash is a C# escape, so the string holds
    /// a single backslash.
    /// </summary>
    public const string DefaultBitmap = "bmp\\cent.png";
    /// <summary>
    /// Written into Color by NewDomain; FromDtoToDomain does not use it, so there Color comes only
    /// from the DTO.
    /// </summary>
    public const int DefaultColor = 10785280;

    /// <summary>
    /// Kept as an expression tree rather than a delegate so a LINQ provider can translate it into a
    /// query projection. Expression trees cannot contain ?. or pattern matching, which is why this
    /// uses ternaries where FromDbToDomain uses ?. and is patterns. A null SchemaId stays null
    /// here, while FromDbToDomain turns it into an empty string. Flags map null to null, "J" or 1
    /// to true and any other value to false; for example, "N" or 0 gives false. Unlike the domain
    /// mapping, this also carries BuchNrId, Question and the four audit fields.
    /// </summary>
    public static readonly Expression<Func<OverheadCostDB, OverheadCostDto>> FromDbToDto =
        db => new OverheadCostDto
        {
            BuchNrId = db.BuchNrId,
            SchemaId = db.SchemaId != null ? db.SchemaId.Trim() : null,
            SortOrder = db.SortOrder,
            Designation = db.Designation,
            Type = db.Type,
            Question = db.Question,
            Value = db.Value,
            MarginalCostPercent = db.MarginalCostPercent,
            FullCostPercent = db.FullCostPercent,
            MarketCostPercent = db.MarketCostPercent,
            MarginalCostValue = db.MarginalCostValue,
            FullCostValue = db.FullCostValue,
            MarginalCostPerPiece = db.MarginalCostPerPiece,
            FullCostPerPiece = db.FullCostPerPiece,
            MarketCostValue = db.MarketCostValue,
            PercentReference = db.PercentReference,
            PercentReferenceToFixed = db.PercentReferenceToFixed,
            PercentDiscountSurcharge = db.PercentDiscountSurcharge,
            AccountDebit = db.AccountDebit,
            AccountMarginalCost = db.AccountMarginalCost,
            AccountFullCost = db.AccountFullCost,
            AccountManufacturing = db.AccountManufacturing,
            AccountWip = db.AccountWip,
            UDF1 = db.UDF1,
            UDF2 = db.UDF2,
            UDF3 = db.UDF3,
            UDF4 = db.UDF4,
            SumRange = db.SumRange,
            Reference = db.Reference,
            TimeTypeIdOrGroup = db.TimeTypeIdOrGroup,
            PrecalculationDefault = db.PrecalculationDefault == null ? null : db.PrecalculationDefault == "J" ? true : false,
            Bitmap = db.Bitmap,
            Color = db.Color,
            SaveAs = db.SaveAs,
            ScriptId = db.ScriptId,
            Price1 = db.Price1,
            Price2 = db.Price2,
            Price3 = db.Price3,
            Price4 = db.Price4,
            CalculateInPrecalculation = db.CalculateInPrecalculation == null ? null : (db.CalculateInPrecalculation == 1 ? true : false),
            CalculateInPostcalculation = db.CalculateInPostcalculation == null ? null : (db.CalculateInPostcalculation == 1 ? true : false),
            TimeTarget = db.TimeTarget,
            TimeActual = db.TimeActual,
            SumPriceType = db.SumPriceType,
            VisibleTime = db.VisibleTime == null ? null : db.VisibleTime == "J" ? true : false,
            CreatedTimestamp = db.CreatedTimestamp,
            CreatedUser = db.CreatedUser,
            ModifiedTimestamp = db.ModifiedTimestamp,
            ModifiedUser = db.ModifiedUser,
        };

    /// <summary>
    /// Builds a domain object from a stored entity, converting the stored flags to booleans.
    /// </summary>
    public static OverheadCostDomain FromDbToDomain(OverheadCostDB db)
    {
        // Leaves out BuchNrId, Question and the audit fields, so a domain built here cannot
        // restore them. ApplyDomain does not write them either. A null SchemaId becomes the empty
        // string, and a padded one is trimmed. CalculateIn* values of 1 become true, any other
        // integer becomes false, and null stays null.
        return new OverheadCostDomain
        {
            SchemaId = db.SchemaId?.Trim() ?? string.Empty,
            Designation = db.Designation,
            Type = db.Type,
            SortOrder = db.SortOrder,
            Value = db.Value,
            MarginalCostPercent = db.MarginalCostPercent,
            FullCostPercent = db.FullCostPercent,
            MarketCostPercent = db.MarketCostPercent,
            MarginalCostValue = db.MarginalCostValue,
            FullCostValue = db.FullCostValue,
            MarginalCostPerPiece = db.MarginalCostPerPiece,
            FullCostPerPiece = db.FullCostPerPiece,
            MarketCostValue = db.MarketCostValue,
            PercentReference = db.PercentReference,
            PercentReferenceToFixed = db.PercentReferenceToFixed,
            PercentDiscountSurcharge = db.PercentDiscountSurcharge,
            AccountDebit = db.AccountDebit,
            AccountMarginalCost = db.AccountMarginalCost,
            AccountFullCost = db.AccountFullCost,
            AccountManufacturing = db.AccountManufacturing,
            AccountWip = db.AccountWip,
            UDF1 = db.UDF1,
            UDF2 = db.UDF2,
            UDF3 = db.UDF3,
            UDF4 = db.UDF4,
            SumRange = db.SumRange,
            Reference = db.Reference,
            TimeTypeIdOrGroup = db.TimeTypeIdOrGroup,
            PrecalculationDefault = db.PrecalculationDefault == null ? null : db.PrecalculationDefault == "J",
            Bitmap = db.Bitmap,
            Color = db.Color,
            SaveAs = db.SaveAs,
            ScriptId = db.ScriptId,
            Price1 = db.Price1,
            Price2 = db.Price2,
            Price3 = db.Price3,
            Price4 = db.Price4,
            CalculateInPrecalculation = db.CalculateInPrecalculation is { } preVal ? preVal == 1 : null,
            CalculateInPostcalculation = db.CalculateInPostcalculation is { } postVal ? postVal == 1 : null,
            TimeTarget = db.TimeTarget,
            TimeActual = db.TimeActual,
            SumPriceType = db.SumPriceType,
            VisibleTime = db.VisibleTime == null ? null : db.VisibleTime == "J",
        };
    }

    /// <summary>
    /// Default-seeded domain object for the create flow. Client overrides apply via <see cref="MergeDto"/>.
    /// </summary>
    public static OverheadCostDomain NewDomain(string schemaId)
    {
        // Unlisted fields such as Designation, Value and the prices keep whatever initial value
        // OverheadCostDomain gives them. MergeDto skips null DTO values, so these seeds survive
        // wherever the client leaves a field out. For example, a DTO carrying only Designation
        // yields Type 2, every cost percent and value 0, and all three flags true. ApplyDomain
        // then stores those flags as "J", 1 and 1.
        return new OverheadCostDomain
        {
            SchemaId = schemaId,
            Type = 2,
            MarginalCostPercent = 0m,
            FullCostPercent = 0m,
            MarketCostPercent = 0m,
            MarginalCostValue = 0m,
            FullCostValue = 0m,
            MarketCostValue = 0m,
            MarginalCostPerPiece = 0m,
            FullCostPerPiece = 0m,
            AccountDebit = 0,
            Reference = 0,
            SumRange = 0,
            PrecalculationDefault = true,
            CalculateInPrecalculation = true,
            CalculateInPostcalculation = true,
            Bitmap = DefaultBitmap,
            Color = DefaultColor,
        };
    }

    /// <summary>
    /// Overlay non-null DTO fields onto the domain object.
    /// </summary>
    public static void MergeDto(OverheadCostDomain domain, OverheadCostDto dto)
    {
        // Every line takes the DTO value when it is non-null and otherwise keeps the domain value.
        // For example, with domain.Type 2, a DTO Type of null keeps 2 and a DTO Type of 5 gives 5.
        // As a result, a null in the DTO can never clear a field. SchemaId, BuchNrId and Question
        // are not merged here, so they must come from the caller.
        domain.Designation = dto.Designation ?? domain.Designation;
        domain.Type = dto.Type ?? domain.Type;
        domain.SortOrder = dto.SortOrder ?? domain.SortOrder;
        domain.Value = dto.Value ?? domain.Value;
        domain.MarginalCostPercent = dto.MarginalCostPercent ?? domain.MarginalCostPercent;
        domain.FullCostPercent = dto.FullCostPercent ?? domain.FullCostPercent;
        domain.MarketCostPercent = dto.MarketCostPercent ?? domain.MarketCostPercent;
        domain.MarginalCostValue = dto.MarginalCostValue ?? domain.MarginalCostValue;
        domain.FullCostValue = dto.FullCostValue ?? domain.FullCostValue;
        domain.MarginalCostPerPiece = dto.MarginalCostPerPiece ?? domain.MarginalCostPerPiece;
        domain.FullCostPerPiece = dto.FullCostPerPiece ?? domain.FullCostPerPiece;
        domain.MarketCostValue = dto.MarketCostValue ?? domain.MarketCostValue;
        domain.PercentReference = dto.PercentReference ?? domain.PercentReference;
        domain.PercentReferenceToFixed = dto.PercentReferenceToFixed ?? domain.PercentReferenceToFixed;
        domain.PercentDiscountSurcharge = dto.PercentDiscountSurcharge ?? domain.PercentDiscountSurcharge;
        domain.AccountDebit = dto.AccountDebit ?? domain.AccountDebit;
        domain.AccountMarginalCost = dto.AccountMarginalCost ?? domain.AccountMarginalCost;
        domain.AccountFullCost = dto.AccountFullCost ?? domain.AccountFullCost;
        domain.AccountManufacturing = dto.AccountManufacturing ?? domain.AccountManufacturing;
        domain.AccountWip = dto.AccountWip ?? domain.AccountWip;
        domain.UDF1 = dto.UDF1 ?? domain.UDF1;
        domain.UDF2 = dto.UDF2 ?? domain.UDF2;
        domain.UDF3 = dto.UDF3 ?? domain.UDF3;
        domain.UDF4 = dto.UDF4 ?? domain.UDF4;
        domain.SumRange = dto.SumRange ?? domain.SumRange;
        domain.Reference = dto.Reference ?? domain.Reference;
        domain.TimeTypeIdOrGroup = dto.TimeTypeIdOrGroup ?? domain.TimeTypeIdOrGroup;
        // Flags are merged as nullable booleans. Turning them into "J"/"N" or 1/0 happens only in
        // ApplyDomain.
        domain.PrecalculationDefault = dto.PrecalculationDefault ?? domain.PrecalculationDefault;
        domain.Bitmap = dto.Bitmap ?? domain.Bitmap;
        domain.Color = dto.Color ?? domain.Color;
        domain.SaveAs = dto.SaveAs ?? domain.SaveAs;
        domain.ScriptId = dto.ScriptId ?? domain.ScriptId;
        domain.Price1 = dto.Price1 ?? domain.Price1;
        domain.Price2 = dto.Price2 ?? domain.Price2;
        domain.Price3 = dto.Price3 ?? domain.Price3;
        domain.Price4 = dto.Price4 ?? domain.Price4;
        // A DTO value of false overrides the domain's true, because only null falls back to the
        // existing value.
        domain.CalculateInPrecalculation = dto.CalculateInPrecalculation ?? domain.CalculateInPrecalculation;
        domain.CalculateInPostcalculation = dto.CalculateInPostcalculation ?? domain.CalculateInPostcalculation;
        domain.TimeTarget = dto.TimeTarget ?? domain.TimeTarget;
        domain.TimeActual = dto.TimeActual ?? domain.TimeActual;
        domain.SumPriceType = dto.SumPriceType ?? domain.SumPriceType;
        domain.VisibleTime = dto.VisibleTime ?? domain.VisibleTime;
    }

    /// <summary>
    /// Builds a copy of the source entity with a new key, designation and audit fields.
    /// </summary>
    public static OverheadCostDB Copy(
        this OverheadCostDB source, int buchNrId, string schemaId, string designation, string currentUser, DateTime now)
    {
        // Copies the stored column values as they are, with no flag conversion, so odd flag values
        // are kept rather than normalised. Designation is replaced, but Question is taken from the
        // source unchanged. The created and modified audit pairs both get the same now and
        // currentUser. SchemaId is stored as passed, without the trimming the read mappings apply.
        return new OverheadCostDB
        {
            BuchNrId = buchNrId,
            SchemaId = schemaId,
            Designation = designation,
            Question = source.Question,
            SortOrder = source.SortOrder,
            Type = source.Type,
            Value = source.Value,
            MarginalCostPercent = source.MarginalCostPercent,
            FullCostPercent = source.FullCostPercent,
            MarketCostPercent = source.MarketCostPercent,
            MarginalCostValue = source.MarginalCostValue,
            FullCostValue = source.FullCostValue,
            MarginalCostPerPiece = source.MarginalCostPerPiece,
            FullCostPerPiece = source.FullCostPerPiece,
            MarketCostValue = source.MarketCostValue,
            PercentReference = source.PercentReference,
            PercentReferenceToFixed = source.PercentReferenceToFixed,
            PercentDiscountSurcharge = source.PercentDiscountSurcharge,
            AccountDebit = source.AccountDebit,
            AccountMarginalCost = source.AccountMarginalCost,
            AccountFullCost = source.AccountFullCost,
            AccountManufacturing = source.AccountManufacturing,
            AccountWip = source.AccountWip,
            UDF1 = source.UDF1,
            UDF2 = source.UDF2,
            UDF3 = source.UDF3,
            UDF4 = source.UDF4,
            SumRange = source.SumRange,
            Reference = source.Reference,
            TimeTypeIdOrGroup = source.TimeTypeIdOrGroup,
            PrecalculationDefault = source.PrecalculationDefault,
            Bitmap = source.Bitmap,
            Color = source.Color,
            SaveAs = source.SaveAs,
            ScriptId = source.ScriptId,
            Price1 = source.Price1,
            Price2 = source.Price2,
            Price3 = source.Price3,
            Price4 = source.Price4,
            CalculateInPrecalculation = source.CalculateInPrecalculation,
            CalculateInPostcalculation = source.CalculateInPostcalculation,
            TimeTarget = source.TimeTarget,
            TimeActual = source.TimeActual,
            SumPriceType = source.SumPriceType,
            VisibleTime = source.VisibleTime,
            CreatedTimestamp = now,
            CreatedUser = currentUser,
            ModifiedTimestamp = now,
            ModifiedUser = currentUser,
        };
    }

    /// <summary>
    /// Builds a domain object with the schema and the default type, then applies the user's
    /// <see cref="OverheadCostDto"/>.
    /// </summary>
    public static OverheadCostDomain FromDtoToDomain(OverheadCostDto dto, string schemaId)
    {
        // Unlike NewDomain, this seeds only SchemaId and Type. Cost fields, flags, Bitmap and
        // Color keep OverheadCostDomain's initial values unless the DTO supplies them, and
        // ApplyDomain writes those values through unchanged.
        var domain = new OverheadCostDomain { SchemaId = schemaId, Type = 2 };
        MergeDto(domain, dto);
        return domain;
    }
    /// <summary>
    /// Refresh the <c>Question</c> text for an update.
    /// When the designation actually changed, the question is regenerated from the new
    /// designation; otherwise the existing question round-trips unchanged.
    /// </summary>
    public static string QuestionAfterUpdate(string? storedDesignation, string? storedQuestion, string designation)
    {
        // The comparison is ordinal, so it is case- and whitespace-sensitive. For example, a
        // stored "Paint" against "paint" or "Paint " counts as changed and returns the new
        // designation. A stored null designation always differs from the non-null argument. The !
        // only silences the nullable warning: if the designation is unchanged and storedQuestion
        // is null, null is returned.
        return string.Equals(storedDesignation, designation, StringComparison.Ordinal)
            ? storedQuestion! : designation;
    }

    /// <summary>
    /// Assign a fully-populated domain onto an entity. <c>SchemaId</c>, <c>BuchNrId</c>, <c>Question</c>,
    /// and audit fields are not touched here.
    /// </summary>
    public static void ApplyDomain(OverheadCostDB db, OverheadCostDomain domain)
    {
        // Unlike MergeDto, every listed column is overwritten, including with null. Suppose the
        // domain came from FromDbToDomain and was then merged. Unchanged columns keep their
        // values, except for flags: a stored "X" reads as false and is written back as "N", and a
        // stored 2 becomes 0.
        db.Designation = domain.Designation;
        db.Type = domain.Type;
        db.SortOrder = domain.SortOrder;
        db.Value = domain.Value;
        db.MarginalCostPercent = domain.MarginalCostPercent;
        db.FullCostPercent = domain.FullCostPercent;
        db.MarketCostPercent = domain.MarketCostPercent;
        db.MarginalCostValue = domain.MarginalCostValue;
        db.FullCostValue = domain.FullCostValue;
        db.MarginalCostPerPiece = domain.MarginalCostPerPiece;
        db.FullCostPerPiece = domain.FullCostPerPiece;
        db.MarketCostValue = domain.MarketCostValue;
        db.PercentReference = domain.PercentReference;
        db.PercentReferenceToFixed = domain.PercentReferenceToFixed;
        db.PercentDiscountSurcharge = domain.PercentDiscountSurcharge;
        db.AccountDebit = domain.AccountDebit;
        db.AccountMarginalCost = domain.AccountMarginalCost;
        db.AccountFullCost = domain.AccountFullCost;
        db.AccountManufacturing = domain.AccountManufacturing;
        db.AccountWip = domain.AccountWip;
        db.UDF1 = domain.UDF1;
        db.UDF2 = domain.UDF2;
        db.UDF3 = domain.UDF3;
        db.UDF4 = domain.UDF4;
        db.SumRange = domain.SumRange;
        db.Reference = domain.Reference;
        db.TimeTypeIdOrGroup = domain.TimeTypeIdOrGroup;
        // true gives "J", false gives "N" and null stays null, so a value read as "J" or "N" is
        // written back as the same letter.
        db.PrecalculationDefault = domain.PrecalculationDefault is { } pdVal ? (pdVal ? "J" : "N") : null;
        db.Bitmap = domain.Bitmap;
        db.Color = domain.Color;
        db.SaveAs = domain.SaveAs;
        db.ScriptId = domain.ScriptId;
        db.Price1 = domain.Price1;
        db.Price2 = domain.Price2;
        db.Price3 = domain.Price3;
        db.Price4 = domain.Price4;
        // true gives 1, false gives 0 and null stays null. Reading treats only 1 as true, so these
        // two columns end up holding only 1, 0 or null after passing through here.
        db.CalculateInPrecalculation = domain.CalculateInPrecalculation is { } cpVal ? (cpVal ? 1 : 0) : null;
        db.CalculateInPostcalculation = domain.CalculateInPostcalculation is { } cpoVal ? (cpoVal ? 1 : 0) : null;
        db.TimeTarget = domain.TimeTarget;
        db.TimeActual = domain.TimeActual;
        db.SumPriceType = domain.SumPriceType;
        // This uses the same "J"/"N"/null encoding as PrecalculationDefault, matching how both
        // read mappings decode VisibleTime.
        db.VisibleTime = domain.VisibleTime is { } vtVal ? (vtVal ? "J" : "N") : null;
    }

}
