/*
 * Exposes item master data as read-only MCP tools: a paged text search, a single-item lookup by
 * key, and per-item lists of warehouse stock, BOM lines, routings and versions. Each tool is a
 * static method that receives its repository and logger by injection and hands an async query,
 * with its tool name, to McpToolExecutor.ExecuteJsonAsync, returning the CallToolResult that comes
 * back. The methods share no state, so they can be called in any order. Each tool needs read
 * access on "items", except the routing list, which needs "routing-headers".
 */
using System.ComponentModel;
using BeasBusiness.Models.Item;
using BeasBusiness.Models.Item.ItemMaterial;
using BeasBusiness.Models.Item.ItemRouting;
using BeasBusiness.Models.Item.ItemVersion;
using BeasBusiness.Models.Item.ItemWarehouse;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using ValdaVex.Infrastructure.Authorization;
using Microsoft.EntityFrameworkCore;
using ModelContextProtocol;
using ModelContextProtocol.Protocol;
using ModelContextProtocol.Server;

namespace ValdaVex.Mcp.Tools;

/// <summary>
/// Read tools over the item master data.
/// </summary>
[McpServerToolType]
public sealed class ItemTools
{
    [McpServerTool(Name = "items_search", ReadOnly = true, Idempotent = true, OpenWorld = false), RequirePermission("items", AccessLevel.Read), Description("Searches SAP items (materials/products) by item code or name. Returns master data including stock totals, procurement method, and default warehouse.")]
    public static Task<CallToolResult> SearchItemsAsync(IItemsRepository items, ILogger<ItemTools> logger,
        [Description("Text contained in the item code or item name. Case-insensitive, matches anywhere in the text.")] string? search = null,
        [Description("Maximum rows to return (1-200, default 50).")] int? limit = null,
        [Description("Rows to skip before the first one returned, for paging (default 0). Use NextSkip from the previous page.")] int? skip = null,
        CancellationToken cancellationToken = default) =>
        McpToolExecutor.ExecuteJsonAsync(logger, "items_search", async () =>
        {
            // Get() returns a query that runs only when ToPageAsync executes it, so the filter and
            // ordering below run in that one call.
            var query = items.Get();
            // One search string is matched against both the code and the name, and search is
            // passed as given, including null when the caller omits it.
            query = query.WhereContainsText(search, x => x.ItemCode, x => x.ItemName);
            // Sorting by ItemCode before paging keeps page boundaries stable, so the NextSkip from
            // one call picks up where that page ended; for example, skip 50 with limit 50 returns
            // the 51st to 100th items by code.
            return await query.OrderBy(x => x.ItemCode).ToPageAsync(skip, limit, cancellationToken);
        });

    /// <summary>
    /// Unlike the list tools, a missing key is not returned as an empty result; the null is turned
    /// into an McpException that names the requested code.
    /// </summary>
    [McpServerTool(Name = "items_get", ReadOnly = true, Idempotent = true, OpenWorld = false), RequirePermission("items", AccessLevel.Read), Description("Gets one SAP item by its exact item code, with full master data.")]
    public static Task<CallToolResult> GetItemAsync(IItemsRepository items, ILogger<ItemTools> logger,
        [Description("Exact item code (e.g. 'ITM-001').")] string itemCode,
        CancellationToken cancellationToken = default) =>
        McpToolExecutor.ExecuteJsonAsync(logger, "items_get", async () =>
            await items.GetByKeyAsync(itemCode) ?? throw new McpException($"Item '{itemCode}' was not found."));

    /// <summary>
    /// Matching uses exact equality on ItemCode, so an unknown code returns an empty list rather
    /// than an error; rows come back sorted by warehouse code.
    /// </summary>
    [McpServerTool(Name = "item_warehouses_list", ReadOnly = true, Idempotent = true, OpenWorld = false), RequirePermission("items", AccessLevel.Read), Description("Lists per-warehouse stock (on hand, committed, ordered, min/max) for one item.")]
    public static Task<CallToolResult> ListItemWarehousesAsync(IItemWarehousesRepository itemWarehouses, ILogger<ItemTools> logger,
        [Description("Exact item code.")] string itemCode,
        CancellationToken cancellationToken = default) =>
        McpToolExecutor.ExecuteJsonAsync(logger, "item_warehouses_list", async () =>
            await itemWarehouses.Get().Where(x => x.ItemCode == itemCode).OrderBy(x => x.WhsCode).ToListAsync(cancellationToken));

    /// <summary>
    /// Sorting by PositionId returns the BOM lines in their position order within the parent item.
    /// </summary>
    [McpServerTool(Name = "item_materials_list", ReadOnly = true, Idempotent = true, OpenWorld = false), RequirePermission("items", AccessLevel.Read), Description("Lists the bill of materials (BOM) lines of one item: component materials, quantities, units, scrap, and linked operations.")]
    public static Task<CallToolResult> ListItemMaterialsAsync(IItemMaterialsRepository itemMaterials, ILogger<ItemTools> logger,
        [Description("Exact item code of the parent item.")] string itemCode,
        CancellationToken cancellationToken = default) =>
        McpToolExecutor.ExecuteJsonAsync(logger, "item_materials_list", async () =>
            await itemMaterials.Get().Where(x => x.ItemCode == itemCode).OrderBy(x => x.PositionId).ToListAsync(cancellationToken));

    /// <summary>
    /// This tool checks "routing-headers" rather than "items", so a caller who can read items may
    /// still be refused the routing.
    /// </summary>
    [McpServerTool(Name = "item_routings_list", ReadOnly = true, Idempotent = true, OpenWorld = false), RequirePermission("routing-headers", AccessLevel.Read), Description("Lists the routing (production operations) of one item: operations, resources, setup and process times.")]
    public static Task<CallToolResult> ListItemRoutingsAsync(IItemRoutingsRepository itemRoutings, ILogger<ItemTools> logger,
        [Description("Exact item code of the parent item.")] string itemCode,
        CancellationToken cancellationToken = default) =>
        McpToolExecutor.ExecuteJsonAsync(logger, "item_routings_list", async () =>
            await itemRoutings.Get().Where(x => x.ItemCode == itemCode).OrderBy(x => x.PositionId).ToListAsync(cancellationToken));

    /// <summary>
    /// Versions of the item are returned sorted by Version, and an unknown code yields an empty
    /// list.
    /// </summary>
    [McpServerTool(Name = "item_versions_list", ReadOnly = true, Idempotent = true, OpenWorld = false), RequirePermission("items", AccessLevel.Read), Description("Lists the versions of one item, including version status and drawing numbers.")]
    public static Task<CallToolResult> ListItemVersionsAsync(IItemVersionsRepository itemVersions, ILogger<ItemTools> logger,
        [Description("Exact item code.")] string itemCode,
        CancellationToken cancellationToken = default) =>
        McpToolExecutor.ExecuteJsonAsync(logger, "item_versions_list", async () =>
            await itemVersions.Get().Where(x => x.ItemCode == itemCode).OrderBy(x => x.Version).ToListAsync(cancellationToken));
}
