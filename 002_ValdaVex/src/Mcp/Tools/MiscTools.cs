/*
 * Exposes read-only lookups over calendar, shift, personnel, period-rule, absence-type and
 * complaint data as MCP server tools, each gated by a RequirePermission attribute naming a
 * resource area and read access. Every tool hands its work to McpToolExecutor.ExecuteJsonAsync
 * along with its logger and a tool name that matches the Name in its attribute. Most tools start
 * from a repository's Get() query, narrow it with exact-match filters only for arguments that were
 * supplied, and sort it. They then pass the sorted query with the caller's skip and limit to
 * McpPaging.ToPageAsync. The one exception is complaint_get, which returns a single complaint by
 * id instead of a page.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ValdaVex.Infrastructure.Authorization;
using BeasBusiness.Models.AbsenceType;
using BeasBusiness.Models.Complaint;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.PeriodRule;
using BeasBusiness.Models.Personnel;
using BeasBusiness.Models.ResourceGroup;
using BeasBusiness.Models.ShiftDefinition;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ModelContextProtocol.Server;

namespace ValdaVex.Mcp.Tools;

/// <summary>
/// Read-only lookups for resource calendars, shift definitions, day templates, personnel shift
/// assignments, period rules and absence types, so the agent can resolve a bare code.
/// </summary>
[McpServerToolType]
public sealed class CalendarShiftTools
{
    /// <summary>
    /// Both filters are optional and combine with AND. Calling with neither returns every calendar
    /// entry, one page at a time.
    /// </summary>
    [McpServerTool(Name = "resource_calendars_search", ReadOnly = true, Idempotent = true,
        OpenWorld = false),
        Description("Searches resource calendar entries by resource or group.")]
    [RequirePermission("resources", AccessLevel.Read)]
    public static async Task<ModelContextProtocol.Protocol.CallToolResult> SearchResourceCalendarsAsync(
        IResourceCalendarsRepository resourceCalendars,
        ILogger<CalendarShiftTools> logger,
        [Description("Resource id to match exactly.")] string? resource = null,
        [Description("Resource group to match exactly.")] string? group = null,
        [Description("Maximum rows to return (1-200, default 50).")] int? limit = null,
        [Description("Rows to skip before the first one returned, for paging (default 0). Use NextSkip from the previous page.")] int? skip = null,
        CancellationToken cancellationToken = default)
    {
        // The tool name passed here is the same string as the Name in the attribute, so the
        // executor's logging matches what the client called.
        return await McpToolExecutor.ExecuteJsonAsync(logger, "resource_calendars_search", async () =>
        {
            // Nothing runs against the store yet. The filters and sort below are added to this
            // query, and it executes only inside ToPageAsync.
            var query = resourceCalendars.Get();
            // IsNullOrEmpty treats an empty string like an omitted argument. For example, resource
            // "" adds no filter, so the tool does not search for entries whose resource is blank.
            if (!string.IsNullOrEmpty(resource)) query = query.Where(x => x.Resource == resource);
            // When resource is also set, both conditions must hold. For example, resource "R1"
            // with group "G2" matches only rows that have both values.
            if (!string.IsNullOrEmpty(group)) query = query.Where(x => x.Group == group);

            // Paging by skip depends on a repeatable order. Sorting by resource, then date, then
            // resource type keeps consecutive pages in the same sequence, so NextSkip from one
            // call continues where that page ended.
            return await McpPaging.ToPageAsync(
                query
                    .OrderBy(x => x.Resource)
                    .ThenBy(x => x.Date)
                    .ThenBy(x => x.ResourceType),
                skip,
                limit,
                cancellationToken);
        });
    }

    /// <summary>
    /// The groupId argument is compared with the Gruppe column. An omitted or empty value lists
    /// shift definitions from all groups.
    /// </summary>
    [McpServerTool(Name = "shift_definitions_list", ReadOnly = true, Idempotent = true,
        OpenWorld = false),
        Description("Lists shift definitions, optionally within one shift group.")]
    [RequirePermission("shift-definitions", AccessLevel.Read)]
    public static async Task<ModelContextProtocol.Protocol.CallToolResult> ListShiftDefinitionsAsync(
        IShiftDefinitionsRepository shiftDefinitions,
        ILogger<CalendarShiftTools> logger,
        [Description("Shift group code to match exactly.")] string? groupId = null,
        [Description("Maximum rows to return (1-200, default 50).")] int? limit = null,
        [Description("Rows to skip before the first one returned, for paging (default 0). Use NextSkip from the previous page.")] int? skip = null,
        CancellationToken cancellationToken = default)
    {
        return await McpToolExecutor.ExecuteJsonAsync(logger, "shift_definitions_list", async () =>
        {
            var query = shiftDefinitions.Get();
            // The match is exact, so a partial group code returns no rows rather than a prefix
            // match.
            if (!string.IsNullOrEmpty(groupId)) query = query.Where(x => x.Gruppe == groupId);

            // Ordering by SchichtId gives the stable sequence that skip-based paging needs between
            // calls.
            return await McpPaging.ToPageAsync(query.OrderBy(x => x.SchichtId), skip, limit, cancellationToken);
        });
    }

    /// <summary>
    /// The tool takes no filter and pages through all day templates.
    /// </summary>
    [McpServerTool(Name = "day_templates_list", ReadOnly = true, Idempotent = true, OpenWorld = false),
        Description("Lists day templates used to build shift schedules.")]
    [RequirePermission("day-templates", AccessLevel.Read)]
    public static async Task<ModelContextProtocol.Protocol.CallToolResult> ListDayTemplatesAsync(
        IDayTemplatesRepository dayTemplates,
        ILogger<CalendarShiftTools> logger,
        [Description("Maximum rows to return (1-200, default 50).")] int? limit = null,
        [Description("Rows to skip before the first one returned, for paging (default 0). Use NextSkip from the previous page.")] int? skip = null,
        CancellationToken cancellationToken = default)
    {
        // The lambda is an expression here, not a block. It builds, sorts and pages the query in a
        // single call, sorted by TagmusterId so that pages stay consistent.
        return await McpToolExecutor.ExecuteJsonAsync(logger, "day_templates_list", async () =>
            await McpPaging.ToPageAsync(dayTemplates.Get().OrderBy(x => x.TagmusterId), skip, limit, cancellationToken));
    }

    /// <summary>
    /// Only the personnel id narrows the result, and the description says that id is matched
    /// exactly.
    /// </summary>
    [McpServerTool(Name = "personnel_shift_models_search", ReadOnly = true, Idempotent = true,
        OpenWorld = false),
        Description("Searches personnel shift-model assignments by personnel id.")]
    [RequirePermission("personnel", AccessLevel.Read)]
    public static async Task<ModelContextProtocol.Protocol.CallToolResult> SearchPersonnelShiftModelsAsync(
        IPersonnelShiftModelsRepository personnelShiftModels,
        ILogger<CalendarShiftTools> logger,
        [Description("Personnel id to match exactly.")] string? persId = null,
        [Description("Maximum rows to return (1-200, default 50).")] int? limit = null,
        [Description("Rows to skip before the first one returned, for paging (default 0). Use NextSkip from the previous page.")] int? skip = null,
        CancellationToken cancellationToken = default)
    {
        return await McpToolExecutor.ExecuteJsonAsync(logger, "personnel_shift_models_search", async () =>
        {
            // This tool does not filter with Where. Instead, persId goes straight into the
            // repository's Get overload, which may receive null when the argument is omitted.
            var query = personnelShiftModels.Get(persId);

            // Sorting by person first and then by VonDatum keeps each person's assignments
            // together and in order of that date. This gives paging a repeatable sequence.
            return await McpPaging.ToPageAsync(
                query.OrderBy(x => x.PersId).ThenBy(x => x.VonDatum),
                skip,
                limit,
                cancellationToken);
        });
    }

    /// <summary>
    /// This tool is built the same way as the shift-model search but queries special-shift
    /// overrides through a different repository.
    /// </summary>
    [McpServerTool(Name = "personnel_special_shifts_search", ReadOnly = true, Idempotent = true,
        OpenWorld = false),
        Description("Searches personnel special-shift overrides by personnel id.")]
    [RequirePermission("personnel", AccessLevel.Read)]
    public static async Task<ModelContextProtocol.Protocol.CallToolResult> SearchPersonnelSpecialShiftsAsync(
        IPersonnelSpecialShiftsRepository personnelSpecialShifts,
        ILogger<CalendarShiftTools> logger,
        [Description("Personnel id to match exactly.")] string? persId = null,
        [Description("Maximum rows to return (1-200, default 50).")] int? limit = null,
        [Description("Rows to skip before the first one returned, for paging (default 0). Use NextSkip from the previous page.")] int? skip = null,
        CancellationToken cancellationToken = default)
    {
        return await McpToolExecutor.ExecuteJsonAsync(logger, "personnel_special_shifts_search", async () =>
        {
            // As with shift models, persId, including null, is handed to the repository rather
            // than applied as a filter here.
            var query = personnelSpecialShifts.Get(persId);

            // Rows are grouped by person and ordered by DatumId within each person, so skip values
            // from earlier pages stay valid.
            return await McpPaging.ToPageAsync(
                query.OrderBy(x => x.PersId).ThenBy(x => x.DatumId),
                skip,
                limit,
                cancellationToken);
        });
    }

    /// <summary>
    /// The tool takes no filter and returns every period rule page by page, using the same
    /// permission-gated read pattern as the other list tools.
    /// </summary>
    [McpServerTool(Name = "period_rules_list", ReadOnly = true, Idempotent = true, OpenWorld = false),
        Description("Lists working-time period rules (flex-time and overtime rules).")]
    [RequirePermission("period-rules", AccessLevel.Read)]
    public static async Task<ModelContextProtocol.Protocol.CallToolResult> ListPeriodRulesAsync(
        IPeriodRulesRepository periodRules,
        ILogger<CalendarShiftTools> logger,
        [Description("Maximum rows to return (1-200, default 50).")] int? limit = null,
        [Description("Rows to skip before the first one returned, for paging (default 0). Use NextSkip from the previous page.")] int? skip = null,
        CancellationToken cancellationToken = default)
    {
        // Sorting by StdRglId is the only thing that fixes page boundaries for this unfiltered
        // list.
        return await McpToolExecutor.ExecuteJsonAsync(logger, "period_rules_list", async () =>
            await McpPaging.ToPageAsync(periodRules.Get().OrderBy(x => x.StdRglId), skip, limit, cancellationToken));
    }

    /// <summary>
    /// Callers use this list to resolve absence codes. It takes no filter and pages through all
    /// types.
    /// </summary>
    [McpServerTool(Name = "absence_types_list", ReadOnly = true, Idempotent = true, OpenWorld = false),
        Description("Lists personnel absence types (vacation, sick leave, training).")]
    [RequirePermission("absence-types", AccessLevel.Read)]
    public static async Task<ModelContextProtocol.Protocol.CallToolResult> ListAbsenceTypesAsync(
        IAbsenceTypesRepository absenceTypes,
        ILogger<CalendarShiftTools> logger,
        [Description("Maximum rows to return (1-200, default 50).")] int? limit = null,
        [Description("Rows to skip before the first one returned, for paging (default 0). Use NextSkip from the previous page.")] int? skip = null,
        CancellationToken cancellationToken = default)
    {
        // Sorting by AbsenceReasonId keeps the pages in a stable order between calls.
        return await McpToolExecutor.ExecuteJsonAsync(logger, "absence_types_list", async () =>
            await McpPaging.ToPageAsync(absenceTypes.Get().OrderBy(x => x.AbsenceReasonId), skip, limit, cancellationToken));
    }
}

/// <summary>
/// Read-only complaint lookups, sales, purchase and internal. Both tools are permission-gated.
/// </summary>
[McpServerToolType]
public sealed class ComplaintTools
{
    /// <summary>
    /// All five filters are optional and combine with AND. For example, kind 2 with itemCode "X"
    /// returns only purchase complaints for that item.
    /// </summary>
    [McpServerTool(Name = "complaints_search", ReadOnly = true, Idempotent = true,
        OpenWorld = false),
        Description("Searches complaints by kind (1 sales/customer, 2 purchase/supplier, 3 internal), status, business partner, item or batch.")]
    [RequirePermission("complaints", AccessLevel.Read)]
    public static async Task<ModelContextProtocol.Protocol.CallToolResult> SearchComplaintsAsync(
        IComplaintsRepository complaints,
        ILogger<ComplaintTools> logger,
        [Description("Complaint kind to match exactly: 1 sales (customer), 2 purchase (supplier), 3 internal.")] int? kind = null,
        [Description("Status to match exactly. 0 open, 5 in work and 9 closed are the labelled values, but the desktop writes others; 10 and above is archived.")] int? status = null,
        [Description("Business partner code to match exactly.")] string? businessPartnerCode = null,
        [Description("Item code to match exactly.")] string? itemCode = null,
        [Description("Batch number to match exactly.")] string? batchNumber = null,
        [Description("Maximum rows to return (1-200, default 50).")] int? limit = null,
        [Description("Rows to skip before the first one returned, for paging (default 0). Use NextSkip from the previous page.")] int? skip = null,
        CancellationToken cancellationToken = default)
    {
        return await McpToolExecutor.ExecuteJsonAsync(logger, "complaints_search", async () =>
        {
            // The filters below only add Where clauses to this query. The query runs inside
            // ToPageAsync.
            var query = complaints.Get();
            // HasValue is used rather than a nonzero check, so a supplied 0 still filters, and
            // only an omitted kind leaves all kinds in.
            if (kind.HasValue) query = query.Where(x => x.Kind == kind.Value);
            // Passing status 0 returns only rows with status 0, which the description labels open.
            // Leaving status out includes every status, archived values of 10 and above among
            // them.
            if (status.HasValue) query = query.Where(x => x.Status == status.Value);
            // The string filters, like the other tools, ignore empty strings and match exactly
            // otherwise.
            if (!string.IsNullOrEmpty(businessPartnerCode))
                query = query.Where(x => x.BusinessPartnerCode == businessPartnerCode);
            if (!string.IsNullOrEmpty(itemCode)) query = query.Where(x => x.ItemCode == itemCode);
            if (!string.IsNullOrEmpty(batchNumber)) query = query.Where(x => x.BatchNumber == batchNumber);

            // Results come highest id first. The descending order on Id is also what keeps
            // skip-based pages consistent.
            return await McpPaging.ToPageAsync(query.OrderByDescending(x => x.Id), skip, limit, cancellationToken);
        });
    }

    /// <summary>
    /// Unlike the search tool, this tool returns one complaint or nothing and takes no paging
    /// arguments.
    /// </summary>
    [McpServerTool(Name = "complaint_get", ReadOnly = true, Idempotent = true, OpenWorld = false),
        Description("Returns one complaint with its classification, cause, personnel and attachment lines.")]
    [RequirePermission("complaints", AccessLevel.Read)]
    public static async Task<ModelContextProtocol.Protocol.CallToolResult> GetComplaintAsync(
        IComplaintsRepository complaints,
        ILogger<ComplaintTools> logger,
        [Description("The complaint id.")] int id,
        CancellationToken cancellationToken = default)
    {
        // FirstOrDefaultAsync gives null when no complaint has the id, so a missing id reaches the
        // executor as a null result rather than as an exception from this query.
        return await McpToolExecutor.ExecuteJsonAsync(logger, "complaint_get", async () =>
            await complaints.Get().FirstOrDefaultAsync(x => x.Id == id, cancellationToken));
    }
}
