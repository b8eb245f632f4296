/*
 * Exposes read-only lookups of master data as MCP tools: business partners, warehouses, bin
 * locations, personnel, tools and units of measure. Each static method gets its repository and
 * logger from the server's services, and its optional filters and row limit from the caller. It
 * builds a query from the repository, narrows it with optional Where clauses, sorts it by a code
 * column and takes at most the clamped limit. The query runs inside
 * McpToolExecutor.ExecuteJsonAsync, which receives the tool name and logger and produces the
 * string returned to the caller. The methods share no state and can be called in any order.
 */
using System.ComponentModel;
using BeasBusiness.Models.BinLocation;
using BeasBusiness.Models.BusinessPartner;
using BeasBusiness.Models.Personnel;
using BeasBusiness.Models.Tool;
using BeasBusiness.Models.UnitOfMeasure;
using BeasBusiness.Models.Warehouse;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using ModelContextProtocol.Server;

namespace ValdaVex.Mcp.Tools;

/// <summary>
/// Read-only MCP tools over Beas master data.
/// </summary>
[McpServerToolType]
public sealed class MasterDataTools
{
    /// <summary>
    /// Both filters are optional and combine with AND when both are given. An empty string counts
    /// as absent, so search = "" returns all partners. Search text matches anywhere in the code or
    /// name, while card type must match exactly.
    /// </summary>
    [McpServerTool(Name = "business_partners_search"), Description("Searches SAP business partners (customers, vendors, leads) by code or name.")]
    public static Task<string> SearchBusinessPartnersAsync(
        IBusinessPartnersRepository businessPartners,
        ILogger<MasterDataTools> logger,
        [Description("Text contained in the card code or card name. Case-sensitive on HANA databases.")] string? search = null,
        [Description("SAP card type: 'C' = customer, 'S' = vendor, 'L' = lead. Omit for all.")] string? cardType = null,
        [Description("Maximum rows to return (1-200, default 50).")] int? limit = null,
        CancellationToken cancellationToken = default) =>
        McpToolExecutor.ExecuteJsonAsync(logger, "business_partners_search", async () =>
        {
            // Null gives the default of 50, and values outside 1 to 200 are pulled to the nearest
            // bound, so 0 becomes 1 and 500 becomes 200.
            var take = Math.Clamp(limit ?? 50, 1, 200);
            var query = businessPartners.Get();
            if (!string.IsNullOrEmpty(search))
                query = query.Where(x => x.CardCode.Contains(search) || (x.CardName != null && x.CardName.Contains(search)));
            if (!string.IsNullOrEmpty(cardType))
                query = query.Where(x => x.CardType == cardType);
            // Sorting by CardCode before Take makes the result the first matching codes in order,
            // so repeated calls with the same arguments return the same rows.
            return await query.OrderBy(x => x.CardCode).Take(take).ToListAsync(cancellationToken);
        });

    /// <summary>
    /// This tool takes no filter, so with more than 200 warehouses only the first 200 codes in
    /// order can be reached.
    /// </summary>
    [McpServerTool(Name = "warehouses_list"), Description("Lists SAP warehouses with code, name, and address data.")]
    public static Task<string> ListWarehousesAsync(
        IWarehousesRepository warehouses,
        ILogger<MasterDataTools> logger,
        [Description("Maximum rows to return (1-200, default 50).")] int? limit = null,
        CancellationToken cancellationToken = default) =>
        McpToolExecutor.ExecuteJsonAsync(logger, "warehouses_list", async () =>
            await warehouses.Get().OrderBy(x => x.WhsCode).Take(Math.Clamp(limit ?? 50, 1, 200)).ToListAsync(cancellationToken));

    [McpServerTool(Name = "bin_locations_search"), Description("Searches SAP bin locations, optionally within one warehouse.")]
    public static Task<string> SearchBinLocationsAsync(
        IBinLocationsRepository binLocations,
        ILogger<MasterDataTools> logger,
        [Description("Restrict to one warehouse code.")] string? whsCode = null,
        [Description("Text contained in the bin code. Case-sensitive on HANA databases.")] string? search = null,
        [Description("Maximum rows to return (1-200, default 50).")] int? limit = null,
        CancellationToken cancellationToken = default) =>
        McpToolExecutor.ExecuteJsonAsync(logger, "bin_locations_search", async () =>
        {
            var take = Math.Clamp(limit ?? 50, 1, 200);
            var query = binLocations.Get();
            // The warehouse code must match exactly, while search only has to appear somewhere in
            // the bin code. When both are given, a bin must meet both.
            if (!string.IsNullOrEmpty(whsCode))
                query = query.Where(x => x.WhsCode == whsCode);
            if (!string.IsNullOrEmpty(search))
                query = query.Where(x => x.BinCode.Contains(search));
            return await query.OrderBy(x => x.BinCode).Take(take).ToListAsync(cancellationToken);
        });

    [McpServerTool(Name = "personnel_list"), Description("Lists Beas personnel (production workers) with id, names, group, and current presence.")]
    public static Task<string> ListPersonnelAsync(
        IPersonnelRepository personnel,
        ILogger<MasterDataTools> logger,
        [Description("Text contained in the personnel id or display name. Case-sensitive on HANA databases.")] string? search = null,
        [Description("Maximum rows to return (1-200, default 50).")] int? limit = null,
        CancellationToken cancellationToken = default) =>
        McpToolExecutor.ExecuteJsonAsync(logger, "personnel_list", async () =>
        {
            var take = Math.Clamp(limit ?? 50, 1, 200);
            var query = personnel.Get();
            if (!string.IsNullOrEmpty(search))
                query = query.Where(x => x.PersId.Contains(search) || (x.DisplayName != null && x.DisplayName.Contains(search)));
            return await query.OrderBy(x => x.PersId).Take(take).ToListAsync(cancellationToken);
        });

    [McpServerTool(Name = "tools_list"), Description("Lists Beas tools (production tooling) with code, description, and type.")]
    public static Task<string> ListToolsAsync(
        IToolsRepository tools,
        ILogger<MasterDataTools> logger,
        [Description("Text contained in the tool code or description. Case-sensitive on HANA databases.")] string? search = null,
        [Description("Maximum rows to return (1-200, default 50).")] int? limit = null,
        CancellationToken cancellationToken = default) =>
        McpToolExecutor.ExecuteJsonAsync(logger, "tools_list", async () =>
        {
            var take = Math.Clamp(limit ?? 50, 1, 200);
            var query = tools.Get();
            if (!string.IsNullOrEmpty(search))
                query = query.Where(x => x.Code.Contains(search) || (x.Description != null && x.Description.Contains(search)));
            return await query.OrderBy(x => x.Code).Take(take).ToListAsync(cancellationToken);
        });

    [McpServerTool(Name = "units_of_measure_list"), Description("Lists units of measure, optionally only the ones valid for a given item.")]
    public static Task<string> ListUnitsOfMeasureAsync(
        IUnitsOfMeasureRepository unitsOfMeasure,
        ILogger<MasterDataTools> logger,
        [Description("Restrict to the units of one item code.")] string? itemCode = null,
        [Description("Maximum rows to return (1-200, default 50).")] int? limit = null,
        CancellationToken cancellationToken = default) =>
        McpToolExecutor.ExecuteJsonAsync(logger, "units_of_measure_list", async () =>
        {
            var take = Math.Clamp(limit ?? 50, 1, 200);
            // An item code switches to the repository's GetByItem query instead of adding a Where
            // clause, so that query decides which units belong to the item. The same ordering and
            // limit apply either way.
            var query = string.IsNullOrEmpty(itemCode) ? unitsOfMeasure.Get() : unitsOfMeasure.GetByItem(itemCode);
            return await query.OrderBy(x => x.UomCode).Take(take).ToListAsync(cancellationToken);
        });
}
