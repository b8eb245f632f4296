/*
 * Holds the row shape for delivery lines touched by a trace and the limits that bound a trace
 * walk. BatchTraceSettings.From reads three setup variables from a dictionary keyed by
 * VariableIds. BatchTraceWalk uses Unique to choose between a global visited check and a per-path
 * loop check, MaxLevel to stop expanding and MaxRows to truncate.
 */
namespace BeasBusiness.Services.Implementations.Views.BatchTracing;

/// <summary>
/// A delivery document line touched by a trace node.
/// </summary>
internal sealed class NodeDeliveryRow
{
    public int DocEntry { get; set; }
    public int? DocNum { get; set; }
    public DateTime? DocDate { get; set; }
    public string? CardCode { get; set; }
    public string? CardName { get; set; }
    public string? Address { get; set; }
    public string? Address2 { get; set; }
    public int LineNum { get; set; }
    public int? VisOrder { get; set; }
    public string? ItemCode { get; set; }
    public int? SysNumber { get; set; }
    public decimal? Quantity { get; set; }
}

/// <summary>
/// How far the tracer walks, from <c>beas_sys_setup</c>: whether each batch appears only once,
/// a level bound and a row bound.
/// </summary>
internal sealed class BatchTraceSettings
{
    /// <summary>
    /// These ids must match the dictionary keys passed to From, and TraceAsync requests exactly
    /// VariableIds.
    /// </summary>
    internal const string UniqueVariable = "tracer_unique";
    internal const string MaxLevelVariable = "tracer_maxlevel";
    internal const string MaxRowsVariable = "tracer_maxrows";

    private const int DefaultMaxLevel = 15;
    private const int DefaultMaxRows = 200;
    private const string No = "N";

    internal static readonly IReadOnlyCollection<string> VariableIds =
    [
        UniqueVariable,
        MaxLevelVariable,
        MaxRowsVariable
    ];

    /// <summary>
    /// These defaults matter only when the object is built directly, because From assigns all three
    /// values.
    /// </summary>
    public bool Unique { get; init; } = true;
    public int MaxLevel { get; init; } = DefaultMaxLevel;
    public int MaxRows { get; init; } = DefaultMaxRows;

    /// <summary>
    /// Unique stays true for a missing value or any value other than "N" in any case, so " n "
    /// turns it off.
    /// </summary>
    public static BatchTraceSettings From(IReadOnlyDictionary<string, string?> setup) => new()
    {
        Unique = !string.Equals(setup.GetValueOrDefault(UniqueVariable)?.Trim(), No, StringComparison.OrdinalIgnoreCase),
        MaxLevel = AtLeastOne(setup.GetValueOrDefault(MaxLevelVariable), DefaultMaxLevel),
        MaxRows = AtLeastOne(setup.GetValueOrDefault(MaxRowsVariable), DefaultMaxRows)
    };

    /// <summary>
    /// Values of "0" or "-5" become 1, " 30 " becomes 30, and null or "abc" fall back to the
    /// default.
    /// </summary>
    private static int AtLeastOne(string? value, int fallback) =>
        int.TryParse(value?.Trim(), out var parsed) ? Math.Max(1, parsed) : fallback;
}
