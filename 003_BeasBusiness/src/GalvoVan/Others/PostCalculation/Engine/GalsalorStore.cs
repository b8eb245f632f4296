/*
 * Holds post-calculation data-access helpers: mapping stored work order calculation schema records
 * to schema lines, building row barcodes, and listing the setup keys the engine reads. The mapping
 * copies each field across. It turns the nullable enum-typed kind, reference and sum range into
 * nullable ints, and spreads the four prices and four user fields into indexed slots. Barcode is
 * static and uses neither the database context nor the settings repository.
 */
using System.Globalization;

namespace BeasBusiness.Others.PostCalculation.Engine;

/// <summary>
/// Payload store: post calculation's data access layer.
/// </summary>
internal sealed partial class GalsalorStore(BeasBusiness.Data.BeasDbContext dbContext,
    BeasBusiness.Services.Repositories.System.ISystemSettingsRepository setupStore)
{
    /// <summary>Maps a WorkOrderCalculationSchemaDB record to the spec-named schema line.</summary>
    private static BeasBusiness.Others.PostCalculation.Engine.GalsalorSchemaLine FromPositionSchema(
        BeasBusiness.Models.WorkOrder.WorkOrderCalculationSchema.WorkOrderCalculationSchemaDB s) => new BeasBusiness.Others.PostCalculation.Engine.GalsalorSchemaLine
        {
            Sort = s.SortOrder,
            Description = s.Description,
            Bitmap = s.Bitmap,
            Color = s.ColorValue,
            Kind = s.Type is null ? null : (int)s.Type,
            SumPriceType = s.SumPriceType,
            PercentBase = s.PercentReference,
            PercentBaseFixed = s.PercentReferenceToFixed,
            PercentOnDiscount = s.PercentDiscountSurcharge,
            Reference = s.Reference is null ? null : (int)s.Reference,
            SumRange = s.SumRange is null ? null : (int)s.SumRange,
            TimeTypeOrGroup = s.TimeTypeIdOrGroup,
            MarginalPercent = s.MarginalCostPercent,
            FullPercent = s.FullCostPercent,
            MarginalValue = s.MarginalCostValue,
            FullValue = s.FullCostValue,
            MarginalPerPiece = s.MarginalCostPerPiece,
            FullPerPiece = s.FullCostPerPiece,
            AccountPlanned = s.AccountPlanned,
            AccountMarginal = s.AccountMarginalCost,
            AccountFull = s.AccountFullCost,
            AccountFixed = s.AccountManufacturing,
            AccountWip = s.AccountWip,
            SaveAs = s.SaveAs,
            VisibleTime = s.VisibleTime,
            CalculatePlanned = s.CalculateInPrecalculation,
            CalculateActual = s.CalculateInPostcalculation,
            ScriptId = s.ScriptId,
            PlannedMinutes = s.PlannedTime,
            ActualMinutes = s.ActualTime,
            Prices = { [0] = s.Price1, [1] = s.Price2, [2] = s.Price3, [3] = s.Price4 },
            Udfs = { [0] = s.UDF1, [1] = s.UDF2, [2] = s.UDF3, [3] = s.UDF4 }
        };

    /// <summary>
    /// Builds the row barcode: the document number as six characters (zero-padded decimal digits below
    /// 1,000,000, otherwise six radix-36 digits of the offset number), followed by the line number as three
    /// decimal digits up to line 999, or as three radix-36 digits for higher line numbers, in which case the
    /// whole code is uppercased.
    /// </summary>
    internal static string Barcode(int docEntry, int lineNumber)
    {
        // Maps a digit to a character: digits above 9 go to 'A' onward (10 gives 'A'), others to
        // the numeric base plus the digit, so base 48 yields '0' to '9' and base 49 shifts that
        // range up by one.
        char Code(long digit, int numeric) => digit > 9 ? (char)(55 + digit) : (char)(numeric + digit);

        string str;
        // Document numbers from 1,000,000 up switch to radix 36; for example 1,000,000 plus the
        // offset gives 604,661,760, exactly ten times 36^5, so the code is "A00000".
        if(docEntry >= 1000000)
        {
            long remaining = 603661760L + docEntry;
            // 36^5 is the weight of the first of six radix-36 digits; dividing by 36 each pass
            // walks it down to 1.
            long divisor = 60466176L;
            str = "";
            for(int i = 0; i < 6; ++i)
            {
                // Integer division picks the current digit, and subtracting its weight leaves the
                // remainder for the next, smaller place.
                long digit = remaining / divisor;
                str += digit > 9 ? (char)(55 + digit) : (char)(48 + digit);
                remaining -= digit * divisor;
                divisor /= 36;
            }
        }
        else
            str = docEntry.ToString("000000", CultureInfo.InvariantCulture);

        if(lineNumber <= 999)
            return str + lineNumber.ToString("000", CultureInfo.InvariantCulture);

        long bc = lineNumber + 11960;
        // 1296 is 36^2, the weight of the first digit.
        long d = bc / 1296;
        long e = (bc - d * 1296) / 36;
        long f = bc - d * 1296 - e * 36;
        return (str + Code(d, 49) + Code(e, 48) + Code(f, 48)).ToUpperInvariant();
    }

    /// <summary>The setup keys the engine reads.</summary>
    private static readonly string[] SetupKeys =
    [
        "galsalor_viewtimeformat",
        "arbplatz_kstje",
        "kalk_negqty",
        "galsalor_bewertung",
        "bdeohnezwangbewertung",
        "galsalor_baugruppe_bewertung",
        "matsollbewertung",
        "nakamatplan",
        "kalk_schema",
        "kalk_bschema",
        "ftstl_profitcenter",
        "ftpos_profitcenter",
        "onelevelcalc",
        "bkstandardcost",
        "timetyp_sp",
        "ext_preisfindung",
        "fagspecialprice",
    ];
}
