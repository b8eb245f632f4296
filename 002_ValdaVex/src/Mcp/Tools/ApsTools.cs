using System.ComponentModel;
using ValdaVex.Infrastructure.Authorization;
using BeasBusiness.Models.ApsScenario;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.Extensions.Logging;
using ModelContextProtocol.Protocol;
using ModelContextProtocol.Server;

namespace ValdaVex.Mcp.Tools;

/// <summary>
/// APS scheduling scenarios, exposed as an MCP tool. Listing them lets the model answer
/// questions about the available scheduling scenarios and their last calculation.
/// </summary>
/// <remarks>
/// [RequirePermission("aps", Read)] — scenario rosters are plant planning facts; gated
/// on the APS module's Read level.
/// </remarks>
[McpServerToolType]
public sealed class ApsTools
{
    /// <summary>Paged APS scenario roster.</summary>
    [Description("Lists APS scheduling scenarios: description, default flag, resource group / planner / project filters, and the last calculation (status, start, end, duration, orders calculated).")]
    [RequirePermission("aps", BeasBusiness.Models.Permission.AccessLevel.Read)]
    [McpServerTool(Name = "aps_scenarios_list", ReadOnly = true, Idempotent = true, OpenWorld = false)]
    public static Task<CallToolResult> ListApsScenariosAsync(
        IApsScenariosRepository apsScenarios,
        ILogger<ApsTools> logger,
        [Description("Text contained in the scenario id or description. Case-insensitive, matches anywhere in the text.")] string? search = null,
        [Description("Maximum rows to return (1-200, default 50).")] int? limit = null,
        [Description("Rows to skip before the first one returned, for paging (default 0). Use NextSkip from the previous page.")] int? skip = null,
        CancellationToken cancellationToken = default)
    {
        return McpToolExecutor.ExecuteJsonAsync(logger, "aps_scenarios_list", async () =>
        {
            // Search narrows the rows before ordering and paging, so NextSkip walks only the
            // matching set.
            var query = apsScenarios.Get();
            // A null or empty search is passed straight through; both the id and the description
            // are matched.
            query = McpSearch.WhereContainsText(query, search,
                x => x.Id,
                x => x.Description);

            // Ordering by Id gives a stable order, so skip-based pages neither repeat nor drop
            // rows between calls; McpPaging applies the limit and skip defaults and range.
            return await McpPaging.ToPageAsync(query.OrderBy(x => x.Id), skip, limit, cancellationToken);
        });
    }
}
