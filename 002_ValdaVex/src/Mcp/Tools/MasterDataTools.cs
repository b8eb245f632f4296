/*
 * Exposes read-only MCP tools that look up master data such as business partners, warehouses,
 * bins, personnel, tools, projects and units of measure. Each tool builds an IQueryable from an
 * injected repository, narrows it with optional filters, sorts it on a key column and passes it to
 * McpPaging.ToPageAsync with the caller's skip and limit. Each body runs inside
 * McpToolExecutor.ExecuteJsonAsync, which is given the logger and the tool name and returns the
 * CallToolResult. The methods are static and keep no state between calls: repositories, logger and
 * cancellation token arrive as parameters on every invocation.
 */
using System.ComponentModel;
using ValdaVex.Infrastructure.Authorization;
using BeasBusiness.Models.BinLocation;
using BeasBusiness.Models.BusinessPartner;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.Personnel;
using BeasBusiness.Models.Project;
using BeasBusiness.Models.Tool;
using BeasBusiness.Models.UnitOfMeasure;
using BeasBusiness.Models.Warehouse;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.Extensions.Logging;
using ModelContextProtocol.Server;

namespace ValdaVex.Mcp.Tools;

/// <summary>
/// Read-only tools over master data: business partners, warehouses, bins, personnel, tooling,
/// projects and units of measure. Reference lookups an agent needs to resolve codes and answer
/// "what exists" questions without touching transactional documents.
/// </summary>
[McpServerToolType]
public sealed class MasterDataTools
{
    /// <summary>
    /// Searches business partners. The search filter and the card-type filter are both composed
    /// onto one query, so a row must pass both before it is sorted and paged.
    /// </summary>
    [RequirePermission("business-partners", AccessLevel.Read)]
    [McpServerTool(Name = "business_partners_search", ReadOnly = true, Idempotent = true, OpenWorld = false)]
    [Description("Searches SAP business partners (customers, vendors, leads) by code or name.")]
    public static Task<ModelContextProtocol.Protocol.CallToolResult> SearchBusinessPartnersAsync(
        IBusinessPartnersRepository businessPartners,
        ILogger<MasterDataTools> logger,
        [Description("Text contained in the card code or card name. Case-insensitive, matches anywhere in the text.")] string? search = null,
        [Description("SAP card type: 'C' = customer, 'S' = vendor, 'L' = lead. Omit for all.")] string? cardType = null,
        [Description("Maximum rows to return (1-200, default 50).")] int? limit = null,
        [Description("Rows to skip before the first one returned, for paging (default 0). Use NextSkip from the previous page.")] int? skip = null,
        CancellationToken cancellationToken = default)
        => McpToolExecutor.ExecuteJsonAsync(logger, "business_partners_search", async () =>
        {
            // Nothing runs against the data source yet; the query is only composed until
            // ToPageAsync enumerates it.
            IQueryable<BusinessPartnerDto> query = businessPartners.Get();
            // The search text is matched against both CardCode and CardName, and a null search is
            // passed through to McpSearch unchanged.
            query = McpSearch.WhereContainsText(query, search, x => x.CardCode, x => x.CardName);

            // Null and empty strings both mean no card-type filter, so an empty cardType returns
            // every card type.
            if (!string.IsNullOrEmpty(cardType))
            {
                // The comparison uses the raw value, so 'C' only matches rows whose CardType
                // equals exactly that text.
                query = query.Where(x => x.CardType == cardType);
            }

            // Sorting by CardCode before paging keeps the row order fixed, so a NextSkip taken
            // from one page lines up with the next page.
            return await McpPaging.ToPageAsync(query.OrderBy(x => x.CardCode), skip, limit, cancellationToken);
        });

    /// <summary>
    /// Has no filters; it pages every warehouse in WhsCode order.
    /// </summary>
    [RequirePermission("warehouses", AccessLevel.Read)]
    [McpServerTool(Name = "warehouses_list", ReadOnly = true, Idempotent = true, OpenWorld = false)]
    [Description("Lists SAP warehouses with code, name, and address data.")]
    public static Task<ModelContextProtocol.Protocol.CallToolResult> ListWarehousesAsync(
        IWarehousesRepository warehouses,
        ILogger<MasterDataTools> logger,
        [Description("Maximum rows to return (1-200, default 50).")] int? limit = null,
        [Description("Rows to skip before the first one returned, for paging (default 0). Use NextSkip from the previous page.")] int? skip = null,
        CancellationToken cancellationToken = default)
        => McpToolExecutor.ExecuteJsonAsync(logger, "warehouses_list", async () =>
            await McpPaging.ToPageAsync(
                warehouses.Get().OrderBy(x => x.WhsCode),
                skip,
                limit,
                cancellationToken));

    /// <summary>
    /// Is gated by the warehouses permission rather than an area of its own.
    /// </summary>
    [RequirePermission("warehouses", AccessLevel.Read)]
    [McpServerTool(Name = "bin_locations_search", ReadOnly = true, Idempotent = true, OpenWorld = false)]
    [Description("Searches SAP bin locations, optionally within one warehouse.")]
    public static Task<ModelContextProtocol.Protocol.CallToolResult> SearchBinLocationsAsync(
        IBinLocationsRepository binLocations,
        ILogger<MasterDataTools> logger,
        [Description("Restrict to one warehouse code.")] string? whsCode = null,
        [Description("Text contained in the bin code. Case-insensitive, matches anywhere in the text.")] string? search = null,
        [Description("Maximum rows to return (1-200, default 50).")] int? limit = null,
        [Description("Rows to skip before the first one returned, for paging (default 0). Use NextSkip from the previous page.")] int? skip = null,
        CancellationToken cancellationToken = default)
        => McpToolExecutor.ExecuteJsonAsync(logger, "bin_locations_search", async () =>
        {
            // The warehouse filter and the text filter can be applied in either order, because
            // both only add conditions to the same query.
            IQueryable<BinLocationDto> query = binLocations.Get();

            // An empty or null whsCode searches bins in every warehouse.
            if (!string.IsNullOrEmpty(whsCode))
            {
                query = query.Where(x => x.WhsCode == whsCode);
            }

            // Only BinCode is searched, so the warehouse code cannot be found through the search
            // text.
            query = McpSearch.WhereContainsText(query, search, x => x.BinCode);

            // ThenBy WhsCode breaks ties between rows that share a BinCode, so the paging order
            // stays deterministic when several warehouses are included.
            return await McpPaging.ToPageAsync(
                query.OrderBy(x => x.BinCode).ThenBy(x => x.WhsCode),
                skip,
                limit,
                cancellationToken);
        });

    /// <summary>
    /// Lists personnel, optionally filtered by a search text.
    /// </summary>
    [RequirePermission("personnel", AccessLevel.Read)]
    [McpServerTool(Name = "personnel_list", ReadOnly = true, Idempotent = true, OpenWorld = false)]
    [Description("Lists Beas personnel (production workers) with id, names, group, and current presence.")]
    public static Task<ModelContextProtocol.Protocol.CallToolResult> ListPersonnelAsync(
        IPersonnelRepository personnel,
        ILogger<MasterDataTools> logger,
        [Description("Text contained in the personnel id or display name. Case-insensitive, matches anywhere in the text.")] string? search = null,
        [Description("Maximum rows to return (1-200, default 50).")] int? limit = null,
        [Description("Rows to skip before the first one returned, for paging (default 0). Use NextSkip from the previous page.")] int? skip = null,
        CancellationToken cancellationToken = default)
        => McpToolExecutor.ExecuteJsonAsync(logger, "personnel_list", async () =>
        {
            // The repository query is filtered on PersId and DisplayName before it is sorted.
            IQueryable<PersonnelDto> query = personnel.Get();
            query = McpSearch.WhereContainsText(query, search, x => x.PersId, x => x.DisplayName);

            // Ordering by PersId keeps skip-based pages consistent between calls.
            return await McpPaging.ToPageAsync(query.OrderBy(x => x.PersId), skip, limit, cancellationToken);
        });

    /// <summary>
    /// Access is declared as a list of areas at Read level through RequirePermissionAny rather than
    /// through a single RequirePermission area.
    /// </summary>
    [RequirePermissionAny(AccessLevel.Read, "tools", "routing-headers", "items", "work-orders",
        "work-order-positions", "internal-maintenance", "external-maintenance", "qc-templates")]
    [McpServerTool(Name = "tools_list", ReadOnly = true, Idempotent = true, OpenWorld = false)]
    [Description("Lists Beas tools (production tooling) with code, description, and type.")]
    public static Task<ModelContextProtocol.Protocol.CallToolResult> ListToolsAsync(
        IToolsRepository tools,
        ILogger<MasterDataTools> logger,
        [Description("Text contained in the tool code or description. Case-insensitive, matches anywhere in the text.")] string? search = null,
        [Description("Maximum rows to return (1-200, default 50).")] int? limit = null,
        [Description("Rows to skip before the first one returned, for paging (default 0). Use NextSkip from the previous page.")] int? skip = null,
        CancellationToken cancellationToken = default)
        => McpToolExecutor.ExecuteJsonAsync(logger, "tools_list", async () =>
        {
            // The search text matches either Code or Description.
            IQueryable<ToolDto> query = tools.Get();
            query = McpSearch.WhereContainsText(query, search, x => x.Code, x => x.Description);

            return await McpPaging.ToPageAsync(query.OrderBy(x => x.Code), skip, limit, cancellationToken);
        });

    /// <summary>
    /// Gated by a list of areas, in the same way as tools_list.
    /// </summary>
    [RequirePermissionAny(AccessLevel.Read, "projects", "tools", "warehouse-rules")]
    [McpServerTool(Name = "projects_search", ReadOnly = true, Idempotent = true, OpenWorld = false)]
    [Description("Searches SAP projects (OPRJ) by code or name; work orders, requests and documents refer to them.")]
    public static Task<ModelContextProtocol.Protocol.CallToolResult> SearchProjectsAsync(
        IProjectsRepository projects,
        ILogger<MasterDataTools> logger,
        [Description("Text contained in the project code or name. Case-insensitive, matches anywhere in the text.")] string? search = null,
        [Description("True = only active projects.")] bool activeOnly = false,
        [Description("Maximum rows to return (1-200, default 50).")] int? limit = null,
        [Description("Rows to skip before the first one returned, for paging (default 0). Use NextSkip from the previous page.")] int? skip = null,
        CancellationToken cancellationToken = default)
        => McpToolExecutor.ExecuteJsonAsync(logger, "projects_search", async () =>
        {
            // Here the text filter is applied first and the active filter second; the resulting
            // set is the same either way.
            IQueryable<ProjectDto> query = McpSearch.WhereContainsText(projects.Get(), search, x => x.Code, x => x.Name);

            // When activeOnly is false, projects are returned regardless of their Active value.
            if (activeOnly)
            {
                // Comparing with true drops every row whose Active is not true.
                query = query.Where(x => x.Active == true);
            }

            // Sorted by project Code before paging.
            return await McpPaging.ToPageAsync(query.OrderBy(x => x.Code), skip, limit, cancellationToken);
        });

    /// <summary>
    /// Takes a different repository query depending on whether an item code is given.
    /// </summary>
    [RequirePermission("units-of-measure", AccessLevel.Read)]
    [McpServerTool(Name = "units_of_measure_list", ReadOnly = true, Idempotent = true, OpenWorld = false)]
    [Description("Lists units of measure, optionally only the ones valid for a given item.")]
    public static Task<ModelContextProtocol.Protocol.CallToolResult> ListUnitsOfMeasureAsync(
        IUnitsOfMeasureRepository unitsOfMeasure,
        ILogger<MasterDataTools> logger,
        [Description("Restrict to the units of one item code.")] string? itemCode = null,
        [Description("Maximum rows to return (1-200, default 50).")] int? limit = null,
        [Description("Rows to skip before the first one returned, for paging (default 0). Use NextSkip from the previous page.")] int? skip = null,
        CancellationToken cancellationToken = default)
        => McpToolExecutor.ExecuteJsonAsync(logger, "units_of_measure_list", async () =>
        {
            // A null or empty itemCode uses Get for all units; any other value uses GetByItem, so
            // an item code that does not exist is passed on as given and not rejected here.
            IQueryable<UnitOfMeasureDto> query = string.IsNullOrEmpty(itemCode)
                ? unitsOfMeasure.Get()
                : unitsOfMeasure.GetByItem(itemCode);

            // Both query branches are sorted by UomCode, so the paging order is the same whichever
            // one was chosen.
            return await McpPaging.ToPageAsync(query.OrderBy(x => x.UomCode), skip, limit, cancellationToken);
        });
}
