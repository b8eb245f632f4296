/*
 * Exposes item master data to MCP clients as read-only tools: a text search over items, a lookup
 * by exact code, and four lists of rows tied to one item code (warehouse stock, bill of materials,
 * routing, versions). Each tool receives its repository and logger as parameters, builds an EF
 * Core query from the repository's Get() queryable, and passes that work as a lambda to
 * McpToolExecutor.ExecuteJsonAsync under the tool's name, which produces the returned string. The
 * methods share no state, so they can be called in any order.
 */
using System.ComponentModel;
using System.Text.Json;
using ValdaVex.Extensions;
using BeasBusiness.Models.Item;
using BeasBusiness.Models.Item.ItemMaterial;
using BeasBusiness.Models.Item.ItemRouting;
using BeasBusiness.Models.Item.ItemVersion;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using ModelContextProtocol.Server;

namespace ValdaVex.Mcp.Tools;

/// <summary>
/// Holds only static tool methods and no instance state; the attribute lets the MCP server discover
/// the tools declared here.
/// </summary>
[McpServerToolType]
public sealed class ItemTools
{
    [McpServerTool(Name = "items_search"), Description("Searches SAP items (materials/products) by item code or name. Returns master data including stock totals, procurement method, and default warehouse.")]
    public static Task<string> SearchItemsAsync(
        IItemsRepository items,
        ILogger<ItemTools> logger,
        [Description("Text contained in the item code or item name. Case-sensitive on HANA databases.")] string? search = null,
        [Description("Maximum rows to return (1-200, default 50).")] int? limit = null,
        CancellationToken cancellationToken = default)
        => McpToolExecutor.ExecuteJsonAsync(logger, "items_search", async () =>
        {
            // A null limit falls back to 50, and values outside 1..200 are pinned to the nearest
            // bound: 0 or -5 gives 1, 500 gives 200, 75 stays 75.
            var take = Math.Clamp(limit ?? 50, 1, 200);
            var query = items.Get();

            // Null and empty search text both skip the filter, so the tool then returns the first
            // items of the whole table by code.
            if (!string.IsNullOrEmpty(search))
            {
                // A row matches when either its code or its name contains the text; the null check
                // keeps items without a name out of the name test, so they can still match on
                // code.
                query = query.Where(x => x.ItemCode.Contains(search)
                    || (x.ItemName != null && x.ItemName.Contains(search)));
            }

            // Sorting before Take makes the page stable: the same search and limit always pick the
            // same items.
            var list = await query
                .OrderBy(x => x.ItemCode)
                .Take(take)
                .ToListAsync(cancellationToken);
            return list;
        });

    [McpServerTool(Name = "items_get"), Description("Gets one SAP item by its exact item code, with full master data.")]
    public static Task<string> GetItemAsync(
        IItemsRepository items,
        ILogger<ItemTools> logger,
        [Description("Exact item code (e.g. 'ITM-001').")] string itemCode,
        CancellationToken cancellationToken = default)
        => McpToolExecutor.ExecuteJsonAsync(logger, "items_get", async () =>
        {
            // A null result means no item has exactly this code.
            var item = await items.GetByKeyAsync(itemCode);
            if (item is null)
            {
                // Unlike the list tools, a miss is an error here; the message names the code so
                // the client sees which item was missing.
                throw new ModelContextProtocol.McpException($"Item '{itemCode}' was not found.");
            }

            return item;
        });

    [McpServerTool(Name = "item_warehouses_list"), Description("Lists per-warehouse stock (on hand, committed, ordered, min/max) for one item.")]
    public static Task<string> ListItemWarehousesAsync(
        IItemWarehousesRepository itemWarehouses,
        ILogger<ItemTools> logger,
        [Description("Exact item code.")] string itemCode,
        CancellationToken cancellationToken = default)
        => McpToolExecutor.ExecuteJsonAsync(logger, "item_warehouses_list", async () =>
        {
            // No row limit applies: every warehouse row of the item comes back, ordered by
            // warehouse code, and an unknown code yields an empty list rather than an error.
            var list = await itemWarehouses.Get()
                .Where(x => x.ItemCode == itemCode)
                .OrderBy(x => x.WhsCode)
                .ToListAsync(cancellationToken);
            return list;
        });

    [McpServerTool(Name = "item_materials_list"), Description("Lists the bill of materials (BOM) lines of one item: component materials, quantities, units, scrap, and linked operations.")]
    public static Task<string> ListItemMaterialsAsync(
        IItemMaterialsRepository itemMaterials,
        ILogger<ItemTools> logger,
        [Description("Exact item code of the parent item.")] string itemCode,
        CancellationToken cancellationToken = default)
        => McpToolExecutor.ExecuteJsonAsync(logger, "item_materials_list", async () =>
        {
            // All BOM lines of the parent come back in PositionId order, so components follow
            // their position sequence; there is no row limit.
            var list = await itemMaterials.Get()
                .Where(x => x.ItemCode == itemCode)
                .OrderBy(x => x.PositionId)
                .ToListAsync(cancellationToken);
            return list;
        });

    [McpServerTool(Name = "item_routings_list"), Description("Lists the routing (production operations) of one item: operations, resources, setup and process times.")]
    public static Task<string> ListItemRoutingsAsync(
        IItemRoutingsRepository itemRoutings,
        ILogger<ItemTools> logger,
        [Description("Exact item code of the parent item.")] string itemCode,
        CancellationToken cancellationToken = default)
        => McpToolExecutor.ExecuteJsonAsync(logger, "item_routings_list", async () =>
        {
            // Routing operations are returned in PositionId order, which keeps them in their
            // listed sequence; an item without routing gives an empty list.
            var list = await itemRoutings.Get()
                .Where(x => x.ItemCode == itemCode)
                .OrderBy(x => x.PositionId)
                .ToListAsync(cancellationToken);
            return list;
        });

    [McpServerTool(Name = "item_versions_list"), Description("Lists the versions of one item, including version status and drawing numbers.")]
    public static Task<string> ListItemVersionsAsync(
        IItemVersionsRepository itemVersions,
        ILogger<ItemTools> logger,
        [Description("Exact item code.")] string itemCode,
        CancellationToken cancellationToken = default)
        => McpToolExecutor.ExecuteJsonAsync(logger, "item_versions_list", async () =>
        {
            // Versions are ordered by the Version field; an unknown item or one without versions
            // yields an empty list.
            var list = await itemVersions.Get()
                .Where(x => x.ItemCode == itemCode)
                .OrderBy(x => x.Version)
                .ToListAsync(cancellationToken);
            return list;
        });
}
