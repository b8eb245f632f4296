/*
 * Exposes read-only lookups over resource calendars, shift definitions, day templates, personnel
 * shift assignments, period rules and absence types as Model Context Protocol tools. Each static
 * tool method receives its repository and logger as injected parameters. It builds a query from
 * the repository's Get(), narrows it by any exact-match filters supplied, sorts it, caps it with a
 * clamped row limit and materialises it with ToListAsync. That work runs inside a lambda passed to
 * McpToolExecutor.ExecuteJsonAsync with the tool's name and logger, and that call supplies the
 * string the tool returns. The tools share no state, so they can be called in any order.
 */
using System.ComponentModel;
using BeasBusiness.Models.AbsenceType;
using BeasBusiness.Models.PeriodRule;
using BeasBusiness.Models.Personnel;
using BeasBusiness.Models.ResourceGroup;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using ModelContextProtocol.Server;

namespace ValdaVex.Mcp.Tools;

/// <summary>
/// The attribute lets the MCP server discover the [McpServerTool] methods below; the class has no
/// fields, and every tool is static.
/// </summary>
[McpServerToolType]
public sealed class CalendarShiftTools
{
    /// <summary>
    /// Either filter, both or neither may be given; with neither, the first rows across all
    /// resources come back, up to the limit.
    /// </summary>
    [McpServerTool(Name = "resource_calendars_search"), Description("Searches resource calendar entries by resource or group.")]
    public static Task<string> SearchResourceCalendarsAsync(
        IResourceCalendarsRepository resourceCalendars,
        ILogger<CalendarShiftTools> logger,
        [Description("Resource id to match exactly.")] string? resource = null,
        [Description("Resource group to match exactly.")] string? group = null,
        [Description("Maximum rows to return (1-200, default 50).")] int? limit = null,
        CancellationToken cancellationToken = default) =>
        McpToolExecutor.ExecuteJsonAsync(logger, "resource_calendars_search", async () =>
        {
            // The clamp keeps the row count between 1 and 200: null gives 50, 0 or -7 gives 1, and
            // 500 gives 200.
            var take = Math.Clamp(limit ?? 50, 1, 200);
            var query = resourceCalendars.Get();

            // Null and the empty string both skip the filter; any other value, including
            // whitespace, is compared for equality inside the database query.
            if (!string.IsNullOrEmpty(resource))
                query = query.Where(x => x.Resource == resource);
            if (!string.IsNullOrEmpty(group))
                query = query.Where(x => x.Group == group);

            // Ordering before Take makes the cap return the first rows by resource and then date,
            // not an arbitrary subset; rows tied on both keys have no defined order.
            return await query
                .OrderBy(x => x.Resource)
                .ThenBy(x => x.Date)
                .Take(take)
                .ToListAsync(cancellationToken);
        });

    [McpServerTool(Name = "shift_definitions_list"), Description("Lists shift definitions, optionally within one shift group.")]
    public static Task<string> ListShiftDefinitionsAsync(
        IShiftDefinitionsRepository shiftDefinitions,
        ILogger<CalendarShiftTools> logger,
        [Description("Shift group to match exactly.")] string? gruppe = null,
        [Description("Maximum rows to return (1-200, default 50).")] int? limit = null,
        CancellationToken cancellationToken = default) =>
        McpToolExecutor.ExecuteJsonAsync(logger, "shift_definitions_list", async () =>
        {
            // Same limit rule as every tool here: null becomes 50, and values outside 1–200 are
            // pulled to the nearer bound.
            var take = Math.Clamp(limit ?? 50, 1, 200);
            var query = shiftDefinitions.Get();

            // An empty gruppe lists definitions from every group.
            if (!string.IsNullOrEmpty(gruppe))
                query = query.Where(x => x.Gruppe == gruppe);

            // Ordering by SchichtId alone means the limit keeps the lowest ids.
            return await query
                .OrderBy(x => x.SchichtId)
                .Take(take)
                .ToListAsync(cancellationToken);
        });

    [McpServerTool(Name = "day_templates_list"), Description("Lists day templates used to build shift schedules.")]
    public static Task<string> ListDayTemplatesAsync(
        IDayTemplatesRepository dayTemplates,
        ILogger<CalendarShiftTools> logger,
        [Description("Maximum rows to return (1-200, default 50).")] int? limit = null,
        CancellationToken cancellationToken = default) =>
        McpToolExecutor.ExecuteJsonAsync(logger, "day_templates_list", async () =>
        {
            var take = Math.Clamp(limit ?? 50, 1, 200);

            // No filter is offered, so only the limit bounds the result; templates beyond the
            // first 200 by TagmusterId cannot be reached through this tool.
            return await dayTemplates.Get()
                .OrderBy(x => x.TagmusterId)
                .Take(take)
                .ToListAsync(cancellationToken);
        });

    [McpServerTool(Name = "personnel_shift_models_search"), Description("Searches personnel shift-model assignments by personnel id.")]
    public static Task<string> SearchPersonnelShiftModelsAsync(
        IPersonnelShiftModelsRepository personnelShiftModels,
        ILogger<CalendarShiftTools> logger,
        [Description("Personnel id to match exactly.")] string? persId = null,
        [Description("Maximum rows to return (1-200, default 50).")] int? limit = null,
        CancellationToken cancellationToken = default) =>
        McpToolExecutor.ExecuteJsonAsync(logger, "personnel_shift_models_search", async () =>
        {
            var take = Math.Clamp(limit ?? 50, 1, 200);
            var query = personnelShiftModels.Get();

            // Without persId, rows for all personnel are mixed, grouped by the sort below.
            if (!string.IsNullOrEmpty(persId))
                query = query.Where(x => x.PersId == persId);

            // Sorting by VonDatum within each PersId lists a person's assignments in date order.
            return await query
                .OrderBy(x => x.PersId)
                .ThenBy(x => x.VonDatum)
                .Take(take)
                .ToListAsync(cancellationToken);
        });

    [McpServerTool(Name = "personnel_special_shifts_search"), Description("Searches personnel special-shift overrides by personnel id.")]
    public static Task<string> SearchPersonnelSpecialShiftsAsync(
        IPersonnelSpecialShiftsRepository personnelSpecialShifts,
        ILogger<CalendarShiftTools> logger,
        [Description("Personnel id to match exactly.")] string? persId = null,
        [Description("Maximum rows to return (1-200, default 50).")] int? limit = null,
        CancellationToken cancellationToken = default) =>
        McpToolExecutor.ExecuteJsonAsync(logger, "personnel_special_shifts_search", async () =>
        {
            var take = Math.Clamp(limit ?? 50, 1, 200);
            var query = personnelSpecialShifts.Get();

            if (!string.IsNullOrEmpty(persId))
                query = query.Where(x => x.PersId == persId);

            // Mirrors the shift-model search, but a person's rows are ordered by DatumId.
            return await query
                .OrderBy(x => x.PersId)
                .ThenBy(x => x.DatumId)
                .Take(take)
                .ToListAsync(cancellationToken);
        });

    [McpServerTool(Name = "period_rules_list"), Description("Lists working-time period rules (flex-time and overtime rules).")]
    public static Task<string> ListPeriodRulesAsync(
        IPeriodRulesRepository periodRules,
        ILogger<CalendarShiftTools> logger,
        [Description("Maximum rows to return (1-200, default 50).")] int? limit = null,
        CancellationToken cancellationToken = default) =>
        McpToolExecutor.ExecuteJsonAsync(logger, "period_rules_list", async () =>
        {
            var take = Math.Clamp(limit ?? 50, 1, 200);

            // Like the day templates, the rules are unfiltered and paged only by the lowest
            // StdRglId values.
            return await periodRules.Get()
                .OrderBy(x => x.StdRglId)
                .Take(take)
                .ToListAsync(cancellationToken);
        });

    [McpServerTool(Name = "absence_types_list"), Description("Lists personnel absence types (vacation, sick leave, training).")]
    public static Task<string> ListAbsenceTypesAsync(
        IAbsenceTypesRepository absenceTypes,
        ILogger<CalendarShiftTools> logger,
        [Description("Maximum rows to return (1-200, default 50).")] int? limit = null,
        CancellationToken cancellationToken = default) =>
        McpToolExecutor.ExecuteJsonAsync(logger, "absence_types_list", async () =>
        {
            var take = Math.Clamp(limit ?? 50, 1, 200);

            // Rows are returned in AbsenceReasonId order, capped by the clamped limit.
            return await absenceTypes.Get()
                .OrderBy(x => x.AbsenceReasonId)
                .Take(take)
                .ToListAsync(cancellationToken);
        });
}
