/*
 * Holds the rows of the calculation tables in memory and reports which column values a calculation
 * changed. PkRow keeps two case-insensitive copies of a row, a working one and a snapshot taken at
 * construction. Its setters round decimals to the scale listed in PkColumnTypes.Decimals, and
 * Changes compares the working copy against the snapshot. PkBuffer orders rows in a list addressed
 * by 1-based row numbers and can insert empty rows. The PkColumn and PkLoaded records pair a
 * buffer with a PkEnvironment and per-column metadata.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace BeasBusiness.Others.Precalculation.Engine;

/// <summary>
/// A row of the calculation tables as the calculation sees it. Database rows arrive with their
/// original column values; calculation results are written back through the same interface, so
/// only the columns a calculation actually changed end up in the UPDATE.
/// </summary>
internal sealed class PkRow
{
    /// <summary>
    /// Working values that the readers and setters act on; keys compare ignoring case.
    /// </summary>
    private readonly Dictionary<string, object?> values;
    /// <summary>
    /// Snapshot of the values passed to the constructor, never written afterwards; Changes measures
    /// against it.
    /// </summary>
    private readonly Dictionary<string, object?> original;

    public PkRow(Dictionary<string, object?> values)
    {
        // Two separate copies, so writes to values never alter original. Input keys that differ
        // only in case make this constructor throw ArgumentException.
        this.values = new Dictionary<string, object?>(values, StringComparer.OrdinalIgnoreCase);
        original = new Dictionary<string, object?>(values, StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// A missing column, or a value of a type ToDecimal does not handle (string, DateTime), gives
    /// null.
    /// </summary>
    public decimal? Dec(string column) => values.TryGetValue(column, out var value) ? ToDecimal(value) : null;
    /// <summary>
    /// Strings come back as stored; other values go through their ToString, so a decimal uses the
    /// current culture's format.
    /// </summary>
    public string? Str(string column) => values.TryGetValue(column, out var value) ? value as string ?? value?.ToString() : null;
    /// <summary>
    /// Returns a date only when the stored value is already a DateTime; no parsing is attempted.
    /// </summary>
    public DateTime? Date(string column) => values.TryGetValue(column, out var value) && value is DateTime date ? date : null;

    /// <summary>Writes a calculated value; the store column's declared scale applies.</summary>
    public void Set(string column, decimal? value)
    {
        // Example: Set("l", 1.2345675m) finds scale 6 and stores 1.234568, since midpoints round
        // away from zero. Null values and columns missing from the table are stored unchanged.
        values[column] = value is { } v && PkColumnTypes.Decimals.TryGetValue(column, out var scale) && scale >= 0
            ? Math.Round(v, scale, MidpointRounding.AwayFromZero)
            : value;
    }

    /// <summary>The value the row had when it came out of the database (tests and diagnostics).</summary>
    public object? Original(string column) => original.GetValueOrDefault(column);

    /// <summary>
    /// Strings are stored without trimming or conversion.
    /// </summary>
    public void Set(string column, string? value) => values[column] = value;

    /// <summary>Writes a value; decimals in columns whose declared scale is known are rounded to it.</summary>
    public void SetValue(string column, object? value)
    {
        // Only decimal values are rounded; doubles, ints and other types are stored as they
        // arrive.
        values[column] = value is decimal d ? RoundFor(column, d) : value;
    }

    /// <summary>All columns currently on the row (inserted rows as well).</summary>
    public IEnumerable<KeyValuePair<string, object?>> Values => values;

    /// <summary>
    /// A new row has an empty snapshot, so Changes reports every non-null column written to it.
    /// </summary>
    public static PkRow New() => new(new Dictionary<string, object?>());

    /// <summary>
    /// Same rounding rule as Set(string, decimal?).
    /// </summary>
    private static decimal RoundFor(string column, decimal value) =>
        PkColumnTypes.Decimals.TryGetValue(column, out var scale) && scale >= 0
            ? Math.Round(value, scale, MidpointRounding.AwayFromZero)
            : value;

    /// <summary>Columns the calculation changed relative to the values the row was read with.</summary>
    public IEnumerable<KeyValuePair<string, object?>> Changes(
        Func<string, decimal?, decimal?, bool> sameNumber)
    {
        // Walks the working values; columns added after loading have no snapshot entry and count
        // as null before.
        foreach (var (column, value) in values)
        {
            original.TryGetValue(column, out var before);
            if (value is null && before is null) continue;
            // Numbers (or a number against NULL) are compared through sameNumber.
            var previous = ToDecimal(before);
            var current = ToDecimal(value);
            // Takes the numeric path when each side is either a number or null. Example: before 5
            // (int) and value 5.000000m both become decimals, and sameNumber decides. If before is
            // the string "5", previous is null while before is not, so the comparison falls
            // through to plain equality and reports a change.
            if ((previous is not null || before is null) && (current is not null || value is null))
            {
                if (previous is not null || current is not null)
                {
                    // Whether two numbers count as equal, including a number against null, is left
                    // entirely to the caller's sameNumber, which also receives the column name.
                    if (sameNumber(column, previous, current)) continue;
                    yield return new KeyValuePair<string, object?>(column, value);
                    continue;
                }
            }
            // Strings that differ only in trailing padding do not count as changed.
            var same = before is string b && value is string c
                ? b.TrimEnd() == c.TrimEnd()
                : Equals(before, value);
            // Example: "AB  " against "AB" is unchanged. Leading spaces and case still count, and
            // DateTime and other values use Equals.
            if (!same) yield return new KeyValuePair<string, object?>(column, value);
        }
    }

    /// <summary>
    /// Maps the numeric CLR types to decimal; anything else gives null. Casting a double or float
    /// that is NaN, infinite or outside the decimal range throws OverflowException.
    /// </summary>
    private static decimal? ToDecimal(object? v) => v switch
    {
        null => null,
        decimal d => d,
        int i => i,
        long l => l,
        short s => s,
        byte b => b,
        double d => (decimal)d,
        float f => (decimal)f,
        _ => null
    };
}

/// <summary>
/// Mutable working copy of one calculation table; row numbers are 1-based.
/// </summary>
internal sealed class PkBuffer
{
    /// <summary>
    /// Row order defines the 1-based row numbers used by the indexer and by InsertRow.
    /// </summary>
    private readonly List<PkRow> rows;

    public PkBuffer(IEnumerable<PkRow> rows)
    {
        // ToList copies the sequence into a new list, but the PkRow objects themselves are shared
        // with the caller.
        this.rows = rows.ToList();
    }

    /// <summary>
    /// Row 1 maps to rows[0]; a row number of 0 or above RowCount throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    public PkRow this[long row] => rows[(int)row - 1];
    public int RowCount => rows.Count;
    public IEnumerable<PkRow> Rows => rows;

    /// <summary>Inserts a new row at position <paramref name="row"/> (appends it when the position
    /// is out of range); returns the stored row number.</summary>
    public long InsertRow(long row)
    {
        var added = PkRow.New();
        // Example with 3 rows: InsertRow(2) puts the new row at index 1 and returns 2, and the old
        // rows 2 and 3 become 3 and 4. InsertRow(0) or InsertRow(4) appends and returns 4.
        if (row <= 0 || row > rows.Count)
        {
            rows.Add(added);
            return rows.Count;
        }

        rows.Insert((int)row - 1, added);
        return row;
    }
}

/// <summary>
/// Declared scale of the columns of the calculation tables.
/// </summary>
internal static class PkColumnTypes
{
    /// <summary>
    /// Decimal places that PkRow rounds to when a decimal is written, looked up ignoring case;
    /// scale 0 rounds to whole numbers. Columns not listed are never rounded.
    /// </summary>
    public static readonly IReadOnlyDictionary<string, int> Decimals = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase)
    {
        ["l"] = 6, ["b"] = 6, ["h"] = 6, ["dichte"] = 6, ["ad"] = 6, ["id"] = 6,
        ["belnr_id"] = 0, ["buchnr_id"] = 0,
        ["selected"] = 0, ["siblings"] = 0, ["child"] = 0,
        ["s_level"] = 0, ["farbe"] = 0, ["art"] = 0, ["pos"] = 0, ["pos_o"] = 0, ["aktiv"] = 0,
        ["losgr"] = 6,
        ["st_umr"] = 12, ["st_menge_verbrauch"] = 6, ["st_menge_lager"] = 6,
        ["st_ges_menge_verbrauch"] = 12, ["st_ges_menge_lager"] = 12, ["st_menge_je"] = 6,
        ["st_abm1"] = 6, ["st_abm2"] = 6, ["st_abm3"] = 6, ["st_gewicht"] = 6, ["st_ausschproz"] = 6,
        ["st_ekpreis"] = 6, ["st_ekpreis_gk"] = 6, ["st_ekpreis_vk"] = 6,
        ["st_gesekpreis"] = 6, ["st_vkpreis"] = 6, ["st_dichte"] = 6,
        ["st_firmcode"] = 0, ["anzahl_gesamt"] = 6, ["anzahl_baugruppe"] = 6,
        ["ag_tr2"] = 6, ["ag_tr_ges"] = 6, ["ag_tr_je_stck"] = 6, ["ag_te"] = 6, ["ag_th"] = 6,
        ["ag_tn"] = 6, ["ag_nutzen"] = 6, ["ag_vollkosten"] = 6, ["ag_grenzkosten"] = 6,
        ["ag_menge_je"] = 6, ["ag_menge_zeitje"] = 0, ["ag_tl"] = 6, ["ag_ueblgrz"] = 6,
        ["ag_mehrmasch_bed"] = 6, ["ag_anzls"] = 6,
        ["wik"] = 6, ["fertkst_vk"] = 6, ["fertkst_gk"] = 6, ["matkst"] = 6,
        ["ges_wik"] = 6, ["ges_grenzkosten_pz"] = 6, ["ges_vollkosten_pz"] = 6,
        ["ges_grenzkosten_wert"] = 6, ["ges_vollkosten_wert"] = 6,
        ["ges_bereich"] = 0,
        ["menge1"] = 6, ["menge2"] = 6, ["menge3"] = 6, ["menge4"] = 6,
        ["mk1"] = 6, ["mk2"] = 6, ["mk3"] = 6, ["mk4"] = 6,
        ["tges1"] = 6, ["tges2"] = 6, ["tges3"] = 6, ["tges4"] = 6,
        ["fkgk1"] = 6, ["fkgk2"] = 6, ["fkgk3"] = 6, ["fkgk4"] = 6,
        ["fkvk1"] = 6, ["fkvk2"] = 6, ["fkvk3"] = 6, ["fkvk4"] = 6,
        ["hkgk1"] = 6, ["hkgk2"] = 6, ["hkgk3"] = 6, ["hkgk4"] = 6,
        ["hkvk1"] = 6, ["hkvk2"] = 6, ["hkvk3"] = 6, ["hkvk4"] = 6,
        ["vkgk1"] = 6, ["vkgk2"] = 6, ["vkgk3"] = 6, ["vkgk4"] = 6,
        ["vkvk1"] = 6, ["vkvk2"] = 6, ["vkvk3"] = 6, ["vkvk4"] = 6,
        ["st_fag_kosten"] = 6, ["ag_anzahl"] = 6, ["st_gewichtbr"] = 6,
        ["st_gewicht_umr"] = 6, ["revision"] = 0, ["ausschuss"] = 6,
        ["s_open"] = 0, ["mehrmaschinenbelegung_anz"] = 6,
        ["fag_price"] = 6, ["fag_priceje"] = 6, ["fag_minprice"] = 6, ["fag_transportprice"] = 6,
        ["fag_transportpricea"] = 0, ["displaylos"] = 20,
        ["aktiv_wert1"] = 0, ["aktiv_wert2"] = 0,
        ["timetype_gk_pz"] = 6, ["timetype_vk_pz"] = 6,
        ["round_type"] = 0, ["round_dec"] = 0,
        ["costextented"] = 0,
        ["trtimetype_gk_pz"] = 6, ["trtimetype_vk_pz"] = 6,
        ["tntimetype_gk_pz"] = 6, ["tntimetype_vk_pz"] = 6,
        ["trgk"] = 6, ["trvk"] = 6, ["tngk"] = 6, ["tnvk"] = 6,
        ["thgk"] = 6, ["thvk"] = 6, ["thtimetype_gk_pz"] = 6, ["thtimetype_vk_pz"] = 6,
        ["ordrmulti"] = 0,
        ["pcostaktiv"] = 0, ["ptimetype_gk_pz"] = 6, ["ptimetype_vk_pz"] = 6, ["pgk"] = 6, ["pvk"] = 6,
        ["input_qty"] = 6, ["input_factor"] = 12,
        ["userformel1"] = 6, ["userformel2"] = 6, ["userformel3"] = 6, ["userformel4"] = 6,
        ["userformel5"] = 6, ["userformel6"] = 6, ["userformel7"] = 6, ["userformel8"] = 6,
        ["userformel9"] = 6, ["userformel10"] = 6, ["userformel11"] = 6, ["userformel12"] = 6,
        ["userformel13"] = 6, ["userformel14"] = 6, ["userformel15"] = 6, ["userformel16"] = 6,
        ["userformel17"] = 6, ["userformel18"] = 6, ["userformel19"] = 6, ["userformel20"] = 6,
        ["ges_grenzkosten_stueck"] = 6, ["ges_vollkosten_stueck"] = 6,
        ["userformel21"] = 6, ["userformel22"] = 6, ["userformel23"] = 6, ["userformel24"] = 6,
        ["userformel25"] = 6,
        ["zeitgrad"] = 6,
        ["vkvkm1"] = 6, ["vkvkm2"] = 6, ["vkvkm3"] = 6, ["vkvkm4"] = 6,
        ["ag_tgesamt"] = 6, ["agrno"] = 0,
        ["vkpreis1"] = 6, ["vkpreis2"] = 6, ["vkpreis3"] = 6, ["vkpreis4"] = 6,
        ["preis1"] = 6, ["preis2"] = 6, ["preis3"] = 6, ["preis4"] = 6,
        ["preis5"] = 6, ["preis6"] = 6, ["preis7"] = 6, ["preis8"] = 6,
        ["menge5"] = 6, ["menge6"] = 6, ["menge7"] = 6, ["menge8"] = 6,
        ["st_scrappercent"] = 6, ["st_dontbookscrap"] = 0,
        ["colorid"] = 0, ["allow_manual_change"] = 0,
        ["optimized_id"] = 0,
        ["mengenausschuss"] = 6, ["ugpentry"] = 0, ["wo_splits"] = 0, ["displayfactor"] = 6
    };
}


/// <summary>
/// Describes one column by name and scale, with an optional CLR type.
/// </summary>
internal sealed record PkColumn(string Name, int Scale, Type? Type = null);

/// <summary>
/// Bundles a loaded buffer with its environment and a column lookup keyed by name.
/// </summary>
internal sealed record PkLoaded(PkBuffer Buffer, PkEnvironment Environment, IReadOnlyDictionary<string, PkColumn> Columns);
