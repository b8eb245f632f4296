/*
 * Reads global setup values with a per-exploder cache and turns their text into ints, flags and
 * trimmed strings using small parsing helpers. It also holds the column pairs for tool master
 * data, the mutable state of one explosion run (Run) and the immutable per-node record (Level).
 * The run's lists and counters fill up as the explosion proceeds, while its header, top position
 * and options are fixed when it is created.
 */
using System.Globalization;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using BeasBusiness.Data;
using BeasBusiness.Models.Item.ItemMaterial;
using BeasBusiness.Models.Item.ItemParameter;
using BeasBusiness.Models.Item.ItemRouting;
using BeasBusiness.Models.Item.ItemRouting.ItemRoutingDALROREL;
using BeasBusiness.Models.Item.ScrapTable;
using BeasBusiness.Models.ProductionType;
using BeasBusiness.Models.Resource;
using BeasBusiness.Models.WorkOrder;
using BeasBusiness.Models.WorkOrder.WorkOrderMaterial;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Models.WorkOrder.WorkOrderPositionParameter;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting.WorkOrderRoutingDALROREL;

namespace BeasBusiness.Others.WorkOrders.Explosion;

/// <summary>Werk den Stücklistenbaum iterativ von WORK_ORDER_POSITION aus ab.</summary>
internal sealed partial class PositionExploder
{
    private async Task<string?> ReadSetupAsync(string variableId, CancellationToken ct)
    {
        // Null results are cached as well, so a variable missing from the table is queried only
        // once; the cache key is the id exactly as passed.
        if (setup.TryGetValue(variableId, out var cached)) return cached;
        var key = variableId.ToLowerInvariant();
        // Matches the id ignoring case and padding, and only rows whose User is blank after
        // trimming. It returns the first such row's Value, or null if there is none.
        var raw = await beasContext.BeasSysSetup.AsNoTracking().Where(s => s.VariableId.Trim().ToLower() == key && s.User.Trim() == "").Select(s => s.Value).FirstOrDefaultAsync(ct);
        raw = raw?.Trim(); setup[variableId] = raw; return raw;
    }
    /// <summary>
    /// The fallback applies only to null, so an empty string is kept as it is.
    /// </summary>
    private static string? Setting(string? value, string? fallback) => value ?? fallback;
    /// <summary>
    /// Parses with the current culture; "12" gives 12 and "abc" gives the fallback.
    /// </summary>
    private static int IntOr(string? value, int fallback) => int.TryParse(value, out var i) ? i : fallback;
    /// <summary>
    /// Zero and negatives fall back too: "0" and "-3" both give the fallback.
    /// </summary>
    private static int PositiveOr(string? value, int fallback) => int.TryParse(value, out var i) && i > 0 ? i : fallback;
    /// <summary>
    /// Only zero or unparsable text becomes 1, so "-2" stays -2.
    /// </summary>
    private static int PositiveOrNonZero(string? value) => int.TryParse(value, out var i) && i != 0 ? i : 1;
    /// <summary>
    /// Parses with the invariant culture and returns 0 on failure.
    /// </summary>
    private static int ParseInt(string value) => int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var i) ? i : 0;
    private static string Text(int value) => value.ToString(CultureInfo.InvariantCulture);
    /// <summary>
    /// Ignores case and padding, so " ja " is true, while "N" or "" is false.
    /// </summary>
    private static bool Truthy(string value) { var v = value.Trim().ToUpperInvariant(); return v is "J" or "Y" or "1" or "TRUE" or "JA" or "YES"; }
    /// <summary>
    /// Null or short text is returned unchanged; "ABCDE" with length 3 gives "ABC".
    /// </summary>
    private static string? Left(string? text, int length) => text is not null && text.Length > length ? text[..length] : text;
    /// <summary>
    /// Pairs a target column with a setup name. APSVIEW is listed twice, fed from APSVIEW and from
    /// KAPAPLANUNG, and WKZTYP_ID is fed from WKZTYP.
    /// </summary>
    private static readonly (string Target, string Setup)[] ToolMasterColumns =
    [
        ("ZNR", "ZNR"), ("BEZ", "BEZ"), ("KST", "KST"), ("KTIMETYPE_ID", "KTIMETYPE_ID"), ("KOSTENJE", "KOSTENJE"),
        ("BETRIEBSDAUER", "BETRIEBSDAUER"), ("BETRIEBSZEIT", "BETRIEBSZEIT"), ("INSTKST", "INSTKST"), ("INSTKSTJE", "INSTKSTJE"),
        ("ZEITKSTZEITJE", "ZEITKSTZEITJE"), ("ZEITKSTGK", "ZEITKSTGK"), ("ZEITKSTVK", "ZEITKSTVK"), ("WTIMETYPE_ID", "WTIMETYPE_ID"),
        ("APSVIEW", "APSVIEW"), ("APSVIEW", "KAPAPLANUNG"), ("BESTIMMT_ZEIT", "BESTIMMT_ZEIT"), ("WKZTYP_ID", "WKZTYP")
    ];

    /// <summary>
    /// Collects everything one explosion produces: materials, operations, sub-positions, tools,
    /// parameters and notices, plus the counters used while building them.
    /// </summary>
    private sealed class Run
    {
        public required WorkOrderDB Header { get; init; }
        public required WorkOrderPositionDB Top { get; init; }
        public required string CurrentUser { get; init; }
        public required DateTime Now { get; init; }
        public required Func<SubPositionSeed, CancellationToken, Task<WorkOrderPositionDB>> SubPositionFactory { get; init; }
        public required bool ExpandAll { get; init; }
        public StructureRefresh? Merge { get; init; }
        public required int? ProjectTaskUid { get; init; }
        public required bool FormulasActive { get; init; }
        public List<ExplosionFormulaSite>? FormulaSites { get; init; }
        public List<WorkOrderMaterialDB> Materials { get; } = [];
        public Dictionary<WorkOrderMaterialDB, (long BomGroup, long OperationGroup, int PositionId)> Links { get; } = [];
        public long GroupCounter { get; set; }
        public int LastLineNumber { get; set; }
        public bool LocksWorkOrder { get; set; }
        public List<WorkOrderRoutingDB> Operations { get; } = [];
        public List<WorkOrderPositionDB> SubPositions { get; } = [];
        public List<WorkOrderRoutingTUPADB> Tools { get; } = [];
        /// <summary>
        /// Uses reference equality, so two tool rows with equal values still map separately to
        /// their own operation.
        /// </summary>
        public Dictionary<WorkOrderRoutingTUPADB, WorkOrderRoutingDB> ToolOwners { get; } = new(ReferenceEqualityComparer.Instance);
        public List<WorkOrderPositionParameterDB> Parameters { get; } = [];
        public List<ExplosionNotice> Notices { get; } = [];
        public ResourceDB? Rates { get; set; }
    }

    /// <summary>
    /// Being a record, it is immutable and compares by value; each instance carries one node's
    /// item, version, quantity, depth, factor and group ids.
    /// </summary>
    private sealed record Level(WorkOrderPositionDB Position, string ItemCode, string Version, string ShortVariant, string? BomCode, string? RoutingCode, decimal Quantity, bool IsPhantom, int Depth, decimal Factor, string? LinkedOperation, int OriginalPositionId, short StructureLevel, decimal Scrap, DateTime ValidDate, long BomGroup, long OperationGroup);
}
