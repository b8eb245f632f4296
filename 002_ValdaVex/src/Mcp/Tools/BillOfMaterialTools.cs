using System.ComponentModel;
using ValdaVex.Infrastructure.Authorization;
using BeasBusiness.Models.BillOfMaterialHeader;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ModelContextProtocol;
using ModelContextProtocol.Protocol;
using ModelContextProtocol.Server;

namespace ValdaVex.Mcp.Tools;

/// <summary>
/// Read-only tools over bills of material and item materials. Exploding a bill of material is
/// done level by level, with one batched query per level for the items not read yet.
/// </summary>
[McpServerToolType]
public sealed class BillOfMaterialTools
{
    private const int MaxExplodeLevels = 15;
    private const int DefaultExplodeLevels = 5;

    /// <summary>Safety cap on the rows returned, however many levels are asked for.</summary>
    private const int MaxExplodeRows = 1000;

    // ---------------------------------------------------------------------
    // Headers.
    // ---------------------------------------------------------------------

    [McpServerTool(Name = "bill_of_material_headers_search", ReadOnly = true, Idempotent = true, OpenWorld = false)]
    [Description("Searches bill-of-materials headers: the item, its routing, version, release and block state.")]
    [RequirePermission("bill-of-materials", AccessLevel.ReadOnly)]
    public static Task<CallToolResult> SearchBillOfMaterialHeadersAsync(
        IBillOfMaterialHeadersRepository headers,
        ILogger<BillOfMaterialTools> logger,
        [Description("Text contained in the item code or description. Case-insensitive, matches anywhere in the text.")]
        string? search = null,
        [Description("Maximum rows to return (1-200, default 50).")]
        int? limit = null,
        [Description("Rows to skip before the first one returned, for paging (default 0). Use NextSkip from the previous page.")]
        int? skip = null,
        CancellationToken cancellationToken = default)
        => McpToolExecutor.ExecuteJsonAsync(logger, "bill_of_material_headers_search", async () =>
            await McpSearch.WhereContainsText(headers.Get(), search, x => x.ItemCode, x => x.Description)
                .OrderBy(x => x.ItemCode)
                .ToPageAsync(skip, limit, cancellationToken));

    // ---------------------------------------------------------------------
    // Explosion.
    // ---------------------------------------------------------------------

    /// <summary>One node of the pending frontier: the item to expand and the quantity of it that is needed.</summary>
    private sealed record BomFrontier(string ItemCode, decimal Quantity, IReadOnlyList<string> Path);

    /// <summary>One material position of an item as read from the database.</summary>
    private sealed record BomPosition(
        string ItemCode, int PositionId, int? SortId, bool IsActive, string MaterialCode, string? Description,
        decimal StockQuantity, decimal? QuantityPer, decimal? ScrapPercentage, decimal? ScrapFixedQty,
        string? Formula, string? VersionRange, DateTime? ValidDateFrom, DateTime? ValidDateTo, string WhsCode,
        int? LinkedOperation);

    public sealed record BomExplosionRow(
        int Level, string ParentItemCode, int PositionId, string MaterialCode, string? Description,
        decimal QuantityPerParentUnit, decimal TotalQuantity,
        decimal? ScrapPercentage, decimal? ScrapFixedQuantity, string? Formula,
        string? VersionRange, string WhsCode, int? LinkedOperation, bool Cycle);

    public sealed record BomExplosion(
        string ItemCode, decimal Quantity, int MaxLevels, int RowCount, bool Truncated,
        IReadOnlyList<BomExplosionRow> Rows);

    /// <summary>
    /// Explodes an item's bill of materials level by level: a breadth-first walk that loads the
    /// materials of every level with one query.
    ///
    /// Only active positions whose validity window contains the reference date are followed;
    /// positions limited to item versions carry their <c>VersionRange</c>. Scrap
    /// (<c>ScrapPercentage</c> / <c>ScrapFixedQty</c>) and <c>Formula</c> quantities are returned
    /// on every row but the quantity columns are the net plain-quantity requirement. Revisiting an
    /// item that is already in its own path — a cyclic bill — is reported with <c>Cycle = true</c>
    /// and not exploded again.
    /// </summary>
    [McpServerTool(Name = "bill_of_material_explode", ReadOnly = true, Idempotent = true, OpenWorld = false)]
    [Description("Explodes an item's bill of materials over several levels. Each row has its level, the parent item, the material and the quantity needed (in the material's stock unit) per unit of the parent and in total for the requested quantity of the top item. Only active positions valid on asOfDate are followed. Totals are net: scrap (ScrapPercentage / ScrapFixedQuantity) and formula quantities are returned per row but not added in. Positions limited to item versions carry their VersionRange. A material that appears in its own ancestry is reported with Cycle = true and not exploded further.")]
    [RequirePermission("items", AccessLevel.ReadOnly)]
    public static Task<CallToolResult> ExplodeBillOfMaterialAsync(
        IItemMaterialsRepository itemMaterials,
        IItemsRepository items,
        ILogger<BillOfMaterialTools> logger,
        [Description("Item code of the top item.")]
        string itemCode,
        [Description("Quantity of the top item to explode for (default 1, must be > 0).")]
        decimal quantity = 1,
        [Description("Levels to explode (1-15, default 5). 1 = the item's direct materials only.")]
        int? maxLevels = null,
        [Description("Date the positions must be valid on (ISO 8601, default today).")]
        DateTime? asOfDate = null,
        CancellationToken cancellationToken = default)
        => McpToolExecutor.ExecuteJsonAsync(logger, "bill_of_material_explode", async () =>
        {
            // A zero or negative quantity would make every total zero or negative, so it is
            // rejected before any query.
            if (quantity <= 0)
                throw new McpException("quantity must be greater than 0.");

            // Checked separately because an item with no materials also yields no rows; this keeps
            // an unknown code apart from an empty bill.
            var itemExists = await items.Get().AnyAsync(x => x.ItemCode == itemCode, cancellationToken);
            if (!itemExists)
                throw new McpException($"Item {itemCode} was not found.");

            // Only the date part is compared, so a position valid to a given day still counts for
            // all of that day.
            var validOn = (asOfDate ?? DateTime.Today).Date;
            // A missing value takes the default and out-of-range values are clamped rather than
            // rejected, so 0 becomes 1 and 40 becomes 15.
            var levels = Math.Clamp(maxLevels ?? DefaultExplodeLevels, 1, MaxExplodeLevels);
            // The path starts with the top item so that a material referring back to it is flagged
            // at once.
            var top = new BomFrontier(itemCode, quantity, [itemCode]);

            // Positions of every item already read, so an item met again costs no extra query.
            // Only active positions valid on the reference date are kept when they are read.
            var materialsByItem = new Dictionary<string, List<BomPosition>>(StringComparer.Ordinal);
            var rows = new List<BomExplosionRow>();
            var truncated = false;

            var frontier = new List<BomFrontier> { top };
            for (var level = 1; level <= levels && frontier.Count > 0 && !truncated; level++)
            {
                // Only codes with no cached positions are queried, and each once even when several
                // parents need the same item on this level.
                var toLoad = frontier.Select(f => f.ItemCode).Distinct(StringComparer.Ordinal)
                    .Where(code => !materialsByItem.ContainsKey(code)).ToList();
                if (toLoad.Count > 0)
                {
                    // One batched query per level; the active and validity filters run in memory
                    // afterwards, so inactive and out-of-date positions are read here as well.
                    var loaded = await itemMaterials.Get()
                        .Where(x => toLoad.Contains(x.ItemCode))
                        .Select(x => new BomPosition(
                            x.ItemCode, x.PositionId, x.SortId, x.IsActive, x.MaterialCode,
                            x.ResolvedDescription ?? x.MaterialDescription, x.StockQuantity, x.QuantityPer,
                            x.ScrapPercentage, x.ScrapFixedQty, x.Formula, x.IVersionRange,
                            x.ValidDateFrom, x.ValidDateTo, x.WhsCode, x.LinkedOperation))
                        .ToListAsync(cancellationToken);
                    // Every requested code gets an entry, an empty list when it has no valid
                    // positions, so the lookup in the expansion loop never misses and the code is
                    // not queried again.
                    foreach (var code in toLoad)
                        materialsByItem[code] = loaded
                            .Where(x => x.ItemCode == code && x.IsActive && !string.IsNullOrEmpty(x.MaterialCode)
                                && (x.ValidDateFrom == null || x.ValidDateFrom.Value.Date <= validOn)
                                && (x.ValidDateTo == null || x.ValidDateTo.Value.Date >= validOn))
                            .OrderBy(x => x.SortId ?? x.PositionId).ThenBy(x => x.PositionId).ToList();
                }

                var nextFrontier = new List<BomFrontier>();
                foreach (var node in frontier)
                {
                    foreach (var part in materialsByItem[node.ItemCode])
                    {
                        // The cap is checked before each row is added, so at most MaxExplodeRows
                        // rows are returned and Truncated is set only when a further row was due.
                        if (rows.Count >= MaxExplodeRows)
                        {
                            truncated = true;
                            break;
                        }

                        // StockQuantity is given for a batch of QuantityPer parent units, so
                        // dividing gives the need per single unit; a null, zero or negative
                        // QuantityPer counts as 1. Example: StockQuantity 3 per QuantityPer 2
                        // gives 1.5 per parent unit.
                        var perUnit = part.StockQuantity / (part.QuantityPer is { } q && q > 0 ? q : 1m);
                        // node.Quantity is already the total of this parent for the top quantity,
                        // so totals multiply down the levels: 1.5 per unit under a parent needed 4
                        // times gives 6.
                        var total = perUnit * node.Quantity;
                        // The path holds only this node's own ancestry, so a material used in two
                        // separate branches is not a cycle; only one that reappears under itself
                        // is.
                        var cycle = node.Path.Contains(part.MaterialCode, StringComparer.Ordinal);

                        rows.Add(new BomExplosionRow(
                            level, node.ItemCode, part.PositionId, part.MaterialCode, part.Description,
                            perUnit, total,
                            part.ScrapPercentage is > 0 ? part.ScrapPercentage : null,
                            part.ScrapFixedQty is > 0 ? part.ScrapFixedQty : null,
                            string.IsNullOrWhiteSpace(part.Formula) ? null : part.Formula,
                            string.IsNullOrWhiteSpace(part.VersionRange) ? null : part.VersionRange,
                            part.WhsCode, part.LinkedOperation, cycle));

                        // A cyclic row is still returned but never queued, which is what stops the
                        // walk from looping until the level limit.
                        if (!cycle)
                            nextFrontier.Add(new BomFrontier(part.MaterialCode, total,
                                [.. node.Path, part.MaterialCode]));
                    }

                    // Breaking the inner loop alone would let the next parent go on; this also
                    // stops the level, and the loop condition then ends the walk.
                    if (truncated)
                        break;
                }

                // Expanded nodes are not reused; if the level limit ends the loop, this frontier's
                // items are left unexpanded, their rows being the deepest level.
                frontier = nextFrontier;
            }

            // levels is the clamped value, so the reply shows the depth actually used rather than
            // the one asked for.
            return new BomExplosion(itemCode, quantity, levels, rows.Count, truncated, rows);
        });
}
