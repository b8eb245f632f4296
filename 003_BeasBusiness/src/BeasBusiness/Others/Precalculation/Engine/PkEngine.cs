/*
 * Helpers for reading rows, filtering them by date and variant, and formatting numbers, plus the
 * object that carries all the engine's inputs. PkEngine reads level, art and st_ke from the dw
 * rows and tests whether a PkRow applies on the delivery date and for a short variant.
 * PkEnvironment bundles setup values, schema header, scales, prices, weights, unit factors,
 * freight tables and script settings. Its lookups turn missing or null entries into fallbacks.
 */
using System.Globalization;
using BeasBusiness.Data;
using BeasBusiness.Others.Scripting;

namespace BeasBusiness.Others.Precalculation.Engine;

internal sealed partial class PkEngine
{
    /// <summary>
    /// Rows are numbered 1 to RowCount; a row outside that range, or a null s_level, gives level 0.
    /// Art has no such range check.
    /// </summary>
    private long Lvl(long row) => row < 1 || row > dw.RowCount ? 0 : Pb.ToLong(dw[row].Dec("s_level")) ?? 0;
    private long Art(long row) => Pb.ToLong(dw[row].Dec("art")) ?? 0;
    private string Ke(long row) => dw[row].Str("st_ke");

    /// <summary>
    /// A null text stays null, but text that does not parse gives 0 rather than null. For example,
    /// " 12 " gives 12 and "x" gives 0.
    /// </summary>
    private static long? LongOf(string text) =>
        text == null ? null : (long.TryParse(text.Trim(), out long v) ? v : 0L);

    /// <summary>A row without gueltig_von/gueltig_bis is valid on any delivery date.</summary>
    private bool DateActive(PkRow r)
    {
        // Only the date parts are compared, so both bounds are inclusive. A row valid from and
        // until the delivery date itself is active.
        DateTime today = idt_lfgdat.Date;
        DateTime from = (r.Date("gueltig_von") ?? today).Date;
        DateTime until = (r.Date("gueltig_bis") ?? today).Date;
        return !(from > today) && !(until < today);
    }

    /// <summary>
    /// A 26-letter variant definition limits the row to the variants flagged 'J'; a definition of any
    /// other length, or one that is all 'N', applies to every variant.
    /// </summary>
    private static bool VariantActive(PkRow r, string variant)
    {
        string def = Pb.Nz(r.Str("shortvariantdef"), "");
        // The length test uses the trimmed definition, but the all-'N' comparison uses the
        // untrimmed one.
        return def.Trim().Length != 26 || def == "NNNNNNNNNNNNNNNNNNNNNNNNNN" || VariantFlag(def, variant) == "J";
    }

    private static string VariantFlag(string def, string variant)
    {
        // Takes the first letter's offset from '@', so 'A' is 1 and 'C' is 3, which reads def[2].
        // An empty variant counts as 'A'. A lowercase 'a' gives 33, which is past the end, so it
        // yields an empty flag.
        int pos = (variant.Length > 0 ? variant[0] : 'A') - 64;
        return pos < 1 || pos > def.Length ? string.Empty : def.Substring(pos - 1, 1);
    }

    /// <summary>
    /// A null value prints as 0.000000. Rounding is away from zero, so 1.2345675 becomes
    /// "1.234568". The invariant culture always gives a dot separator.
    /// </summary>
    internal static string FormatSixDecimals(decimal? value) =>
        Math.Round(value ?? 0, 6, MidpointRounding.AwayFromZero).ToString("0.000000", CultureInfo.InvariantCulture);

    private string HeaderText(string column)
    {
        // A missing or null entry gives an empty string. Other values are converted with the
        // invariant culture and trimmed.
        return env.Header.TryGetValue(column, out object? v) && v != null
            ? (Convert.ToString(v, CultureInfo.InvariantCulture) ?? "").Trim()
            : "";
    }
}

internal sealed class PkEnvironment
{
    public required IReadOnlyDictionary<string, string> Setup { get; init; }

    public bool Temporary { get; init; }

    public required IReadOnlyDictionary<string, object> SchemaHeader { get; init; }

    public required decimal?[] ScaleQuantities { get; init; }

    public required decimal?[] SalesPrices { get; init; }

    public bool CalculateAutomatic { get; init; } = true;

    public long BlanketAgreementPrice { get; init; } = 1;

    public long ActualPrice { get; init; }

    public long SpecialPrice { get; init; }

    public string? WeightManual { get; init; }

    public decimal? WeightNet { get; init; }

    public decimal? WeightGross { get; init; }

    public decimal DefaultWeightInMg { get; init; } = 1;

    public decimal? WeightConversion { get; init; }

    public DateTime DeliveryDate { get; init; }

    public string? DisplayUnit { get; init; }

    public string? DefaultWeightUnit { get; init; }

    public string? ShortVariant { get; init; }

    public required IReadOnlyDictionary<string, string> TimeTypeGroups { get; init; }

    public required IReadOnlyDictionary<long, decimal> UnitFactors { get; init; }

    public required IReadOnlyDictionary<long, decimal> Densities { get; init; }

    /// <summary>(house, max weight, amount)</summary>
    public IReadOnlyList<(string House, decimal Weight, decimal Amount)> FreightHouseRates { get; init; } =
        Array.Empty<(string, decimal, decimal)>();

    /// <summary>(distance, max weight, amount)</summary>
    public IReadOnlyList<(decimal Distance, decimal Weight, decimal Amount)> FreightDistances { get; init; } =
        Array.Empty<(decimal, decimal, decimal)>();

    public string? SchemaDetail { get; init; }

    public bool OneLevel { get; init; }

    /// <summary>
    /// Header keys are matched case-insensitively by default.
    /// </summary>
    public IReadOnlyDictionary<string, object> Header { get; init; } =
        new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

    public IReadOnlyDictionary<long, string> Scripts { get; init; } = new Dictionary<long, string>();

    /// <summary>
    /// This is get-only, so each environment owns one PkActualPrices instance that callers fill in
    /// place.
    /// </summary>
    public PkActualPrices ActualPrices { get; } = new();

    public IReadOnlyDictionary<string, string> ScriptSetup { get; init; } =
        new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

    public BeasScriptHost ScriptHost { get; set; } = new BeasScriptHost(null, null, null);

    public IBeasScriptSql? ScriptSql { get; init; }

    /// <summary>The $SETUP value; a missing or null entry yields the fallback.</summary>
    public string? Mget(string name, string? fallback) =>
        Setup.TryGetValue(name, out string? v) && v != null ? v : fallback;

    /// <summary>
    /// A missing or null column gives null. Other values go through Convert.ToDecimal.
    /// </summary>
    public decimal? SchemaNumber(string column) =>
        SchemaHeader.TryGetValue(column, out object? v) && v != null ? Convert.ToDecimal(v) : null;
}

/// <summary>
/// Derives from NotSupportedException, so handlers for that type also catch it.
/// </summary>
internal sealed class PkUnsupportedException : NotSupportedException
{
    public PkUnsupportedException(string reason) : base(reason)
    {
    }
}
