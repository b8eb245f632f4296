
/*
 * Provides the arithmetic, comparison and rounding helpers in Pb, plus three plain state holders
 * built on them. Pb's nullable helpers pass null through: Max, Min, Round, Ceiling, Int and ToLong
 * return null for a null input, and Eq and Ne return false. PkLevel sends every decimal it is
 * given through Pb.D6, so its stored values never carry more than six decimal places. PkSurcharge
 * and PkTimeType are mutable field bags; PkSurcharge can be duplicated with Copy.
 */
namespace BeasBusiness.Others.Precalculation.Engine;

/// <summary>
/// Helpers used by the generated precalculation code.
/// </summary>
internal static class Pb
{
    /// <summary>
    /// Only a null value is replaced, so a zero passes through unchanged: Nz(0, 5) is 0.
    /// </summary>
    public static decimal Nz(decimal? value, decimal fallback)
    {
        return value ?? fallback;
    }

    public static string Nz(string? value, string fallback)
    {
        return value ?? fallback;
    }

    /// <summary>
    /// Null-aware equality: a comparison against null (even itself) is false.
    /// </summary>
    public static bool Eq(decimal? a, decimal? b)
    {
        return a is not null && b is not null && a.Value == b.Value;
    }

    /// <summary>
    /// Like Eq, this returns false when either side is null, so Ne(null, 1) and Eq(null, 1) are
    /// both false; !Eq does not give the same result as Ne.
    /// </summary>
    public static bool Ne(decimal? a, decimal? b)
    {
        return a is not null && b is not null && a.Value != b.Value;
    }

    /// <summary>
    /// The comparison is ordinal, so case and culture count: "a" and "A" are not equal.
    /// </summary>
    public static bool Eq(string? a, string? b)
    {
        return a is not null && b is not null && string.Equals(a, b, StringComparison.Ordinal);
    }

    public static bool Ne(string? a, string? b)
    {
        return a is not null && b is not null && !string.Equals(a, b, StringComparison.Ordinal);
    }

    /// <summary>
    /// A null on either side makes the result null rather than picking the other value.
    /// </summary>
    public static decimal? Max(decimal? a, decimal? b)
    {
        return a is null || b is null ? null : Math.Max(a.Value, b.Value);
    }

    public static decimal? Min(decimal? a, decimal? b)
    {
        return a is null || b is null ? null : Math.Min(a.Value, b.Value);
    }

    public static decimal? Round(decimal? value, int decimals)
    {
        // Midpoints round away from zero, so 2.5 gives 3 and -2.5 gives -3, unlike Math.Round's
        // default of rounding to even.
        return value is null ? null : Math.Round(value.Value, decimals, MidpointRounding.AwayFromZero);
    }

    public static decimal? Ceiling(decimal? value)
    {
        return value is null ? null : Math.Ceiling(value.Value);
    }

    /// <summary>
    /// This floors rather than truncating, so -1.5 gives -2.
    /// </summary>
    public static decimal? Int(decimal? value)
    {
        return value is null ? null : Math.Floor(value.Value);
    }

    /// <summary>
    /// Real mathematical rounding to at most six decimal places (matches BEAS' rounding of quantities).
    /// </summary>
    public static decimal D6(decimal value)
    {
        return Math.Round(value, 6, MidpointRounding.AwayFromZero);
    }

    public static long? ToLong(decimal? value)
    {
        // The value is rounded half away from zero before the cast, so 2.5 gives 3; a value
        // outside the long range throws OverflowException.
        return value is null ? null : (long)Math.Round(value.Value, MidpointRounding.AwayFromZero);
    }

    public static string? Trim(string? value)
    {
        return value?.Trim();
    }

    public static bool String2Boolean(string? value)
    {
        // The exact checks for "on" and "off" are case-sensitive, so "On" falls through to the
        // first-character test, and 'o' yields false.
        if(value == "on") return true;
        if(value == "off") return false;
        // Only the lowercased first character decides the result: "Yes", "true", "1", "si" and
        // "ja" give true, while null, the empty string and "no" give false.
        string first = (value ?? string.Empty).Length > 0 ? (value ?? string.Empty)[..1].ToLowerInvariant() : string.Empty;
        if(first is "y" or "t" or "1" or "s" or "j")
            return true;
        return false;
    }

    /// <summary>
    /// Rounding of a calculated quantity to the article's decimal settings (type: 0 mathematical,
    /// 1 up, 2 down, 3 in packs of the given decimals step).
    /// </summary>
    public static decimal OfRound(decimal? type, decimal? decimals, decimal quantity)
    {
        // A null type becomes -1 and falls to the default case, and a fractional type is truncated
        // by the cast, so 1.9 acts as 1.
        long type2 = type is null ? -1 : (long)type.Value;
        long decimals2 = decimals is null ? 0 : (long)decimals.Value;
        quantity = Math.Round(quantity, 6, MidpointRounding.AwayFromZero); // quantities carry at most six decimal places
        switch(type2)
        {
            case 0:
                // The digit count is clamped to 0..28 because Math.Round throws outside that
                // range.
                return Math.Round(quantity, (int)Math.Clamp(decimals2, 0, 28), MidpointRounding.AwayFromZero);
            case 1:
                // A negative setting means six places. For example, 1.2301 with 2 decimals gives a
                // factor of 100, and Ceiling(123.01) = 124, which yields 1.24.
                decimals2 = decimals2 < 0 ? 6 : Math.Min(decimals2, 6);
                decimal factor = (decimal)Math.Pow(10, decimals2);
                return Math.Ceiling(quantity * factor) / factor;
            case 2:
                // Truncation moves toward zero, so 1.239 with 2 decimals gives 1.23 and -1.239
                // gives -1.23.
                decimal factorDown = (decimal)Math.Pow(10, Math.Clamp(decimals2, 0, 28));
                return Math.Truncate(quantity * factorDown) / factorDown;
            case 3:
                // With a positive step, the quantity is raised to a whole number and then to the
                // next multiple of the step. For example, 7.2 with step 5 becomes 8, and 8 + 5 - 3
                // = 10. A step of zero or less leaves the six-place value unchanged.
                if(decimals2 > 0)
                {
                    quantity = Math.Ceiling(quantity);
                    if(quantity % decimals2 != 0M)
                        quantity += decimals2 - quantity % decimals2;
                }
                return quantity;
            default:
                return quantity;
        }
    }
}

/// <summary>
/// State of one article position within an S-Bom / lot calculation (bmStockLvl).
/// Decimal values are rounded to six decimal places on assignment.
/// </summary>
internal sealed class PkLevel
{
    /// <summary>
    /// For example, assigning 1.0000005 stores 1.000001, because D6 rounds half away from zero; the
    /// long and string properties are stored exactly as given.
    /// </summary>
    public decimal Ekpreis { get; set => field = Pb.D6(value); }
    public decimal EkpreisVollkosten { get; set => field = Pb.D6(value); }
    public decimal EkpreisGrenzkosten { get; set => field = Pb.D6(value); }
    public decimal EkpreisEu { get; set => field = Pb.D6(value); }
    public long AgPos { get; set; }
    public decimal FagKosten { get; set => field = Pb.D6(value); }
    public decimal Gewicht { get; set => field = Pb.D6(value); }
    public decimal GewichtBrutto { get; set => field = Pb.D6(value); }
    public decimal Te { get; set => field = Pb.D6(value); }
    public decimal Vkpreis { get; set => field = Pb.D6(value); }
    public decimal Grenzkosten { get; set => field = Pb.D6(value); }
    public decimal Vollkosten { get; set => field = Pb.D6(value); }
    public decimal StlPos { get; set => field = Pb.D6(value); }
    public decimal Wik { get; set => field = Pb.D6(value); }
    public decimal WikGk { get; set => field = Pb.D6(value); }
    public decimal WikVk { get; set => field = Pb.D6(value); }
    public decimal FertkstVk { get; set => field = Pb.D6(value); }
    public decimal FertkstGk { get; set => field = Pb.D6(value); }
    public decimal Matkst { get; set => field = Pb.D6(value); }
    public string? Option { get; set; }
    public decimal Vkvk { get; set => field = Pb.D6(value); }
    public long WoSplits { get; set; }
    public decimal LotsizeWo { get; set => field = Pb.D6(value); }
    public decimal Calcqty { get; set => field = Pb.D6(value); }
    public string? Dispo { get; set; }
}

/// <summary>
/// A surcharge entry as tracked by the original surcharge evaluation (GetFullEKVK).
/// </summary>
internal sealed class PkSurcharge
{
    /// <summary>
    /// Every field starts at zero or an empty string, so a fresh instance never reads null unless
    /// null is assigned.
    /// </summary>
    public long? BuchnrId = 0;
    public decimal? VkWert = 0;
    public decimal? GkWert = 0;
    public decimal? VkProzent = 0;
    public decimal? GkProzent = 0;
    public decimal? VkStueck = 0;
    public decimal? GkStueck = 0;
    public long? Aufschlag = 0;
    public long? Bezug = 0;
    public string? Bez = "";
    public string? Bmp = "";
    public long? Farbe = 0;
    public long? Row = 0;
    public long? Saveas = 0;
    public decimal? Preis1 = 0;
    public decimal? Preis2 = 0;
    public decimal? Preis3 = 0;
    public decimal? Preis4 = 0;
    public long? Prozentbezug = 0;
    public long? Prozentbezugzufix = 0;
    public long? Prozentzuskonto = 0;
    public string? Summenpreisfeld = "";
    public long? Zeit = 0;
    public long? Bewertung = 0;
    public string? TimetypeId = "";
    public long? Art = 0;
    public decimal? ZuschlagGk = 0;
    public decimal? ZuschlagVk = 0;
    public decimal? Mgk = 0;
    public decimal? Mvk = 0;
    public decimal? Fgk = 0;
    public decimal? Fvk = 0;
    public decimal? Hgk = 0;
    public decimal? Hvk = 0;
    public long? Fixwert = 0;
    public long? Scriptid = 0;

    public PkSurcharge Copy()
    {
        // MemberwiseClone copies the fields shallowly, but every field is a value type or an
        // immutable string, so changing the copy does not affect the original.
        return (PkSurcharge)MemberwiseClone();
    }
}

/// <summary>
/// Time sums per time type (surchargeevaluation bmSumOfCostForTypesOfTime).
/// </summary>
internal sealed class PkTimeType
{
    /// <summary>
    /// The time type starts as an empty string, and every sum starts at zero.
    /// </summary>
    public string TimetypeId = string.Empty;
    public decimal Gksum;
    public decimal Vksum;
    public decimal Gkadditional;
    public decimal Vkadditional;
    public decimal Zeit;
    public decimal ZeitTr;
    public decimal ZeitTe;
    public decimal ZeitTh;
    public decimal ZeitTn;
    public decimal Gksumtr;
    public decimal Gksumte;
    public decimal Gksumtn;
    public decimal Gksumth;
    public decimal Vksumtr;
    public decimal Vksumte;
    public decimal Vksumtn;
    public decimal Vksumth;
    public decimal GkadditionalTr;
    public decimal VkadditionalTr;
    public decimal GkadditionalTe;
    public decimal VkadditionalTe;
    public decimal GkadditionalTn;
    public decimal VkadditionalTn;
    public decimal GkadditionalTh;
    public decimal VkadditionalTh;
    public decimal Gkfag;
    public decimal Vkfag;
}
