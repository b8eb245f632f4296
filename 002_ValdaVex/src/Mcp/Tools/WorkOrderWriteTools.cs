/*
 * Provides two MCP write tools for work orders, each body run inside
 * McpToolExecutor.ExecuteJsonAsync under its tool name. Both follow the same order: resolve the
 * writing user, re-check the write-tools and work-orders permissions inside the body in addition
 * to the RequirePermission attributes, validate input, and ask the user through
 * McpWriteConfirmation to approve a list of change lines. Only after that do they apply the audit
 * reason and call the repository. The change list is what the user sees, so any new field must be
 * added both to the entity or payload and to that list. Validation errors are thrown as
 * McpException with a readable message.
 */
using System.ComponentModel;
using System.Text.Json;
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Serialization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.WorkOrder;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using ModelContextProtocol;
using ModelContextProtocol.Protocol;
using ModelContextProtocol.Server;

namespace ValdaVex.Mcp.Tools;

// Every mutation asks the user to approve the change before it is saved.

[McpServerToolType]
public sealed class WorkOrderWriteTools
{
    // How many existing values an error message lists before summarising the rest.
    private const int ValidCodesShown = 25;

    /// <summary>
    /// Annotated as idempotent because sending the same values twice leaves the same header state.
    /// </summary>
    [McpServerTool(Name = "work_orders_update", ReadOnly = false, Destructive = true, Idempotent = true, OpenWorld = false),
     Description("Updates header fields of an existing Beas work order. Only the provided fields are changed; omitted fields keep their current value. This modifies production data — confirm the DocEntry with work_orders_get first. The user is asked to approve the change before it is saved."),
     RequirePermission("mcp.write-tools", AccessLevel.Read),
     RequirePermission("work-orders", AccessLevel.Write)]
    public static Task<CallToolResult> UpdateWorkOrderAsync(
        IWorkOrdersRepository workOrders,
        IWorkOrderStatusesRepository workOrderStatuses,
        IPrioritiesRepository priorities,
        IProjectsRepository projects,
        IHttpContextAccessor httpContextAccessor,
        IAuthorizationService authorizationService,
        ILogger<WorkOrderWriteTools> logger,
        McpServer server,
        [Description("Work order DocEntry.")] int docEntry,
        [Description("New delivery date (ISO 8601).")] DateTime? deliveryDate = null,
        [Description("New planned start date (ISO 8601).")] DateTime? startDate = null,
        [Description("New planned end date (ISO 8601).")] DateTime? endDate = null,
        [Description("New status id. Must be an existing Beas work order status; empty clears it.")] string? statusId = null,
        [Description("New priority id. Must be an existing Beas priority; empty clears it.")] string? priorityId = null,
        [Description("New additional text (free remark on the header).")] string? additionalText = null,
        [Description("New project code. Must be an existing SAP project; empty clears it.")] string? project = null,
        [Description("When the delivery date changes on an automatically scheduled work order: true writes the new date onto every open position before rescheduling (the desktop's 'Enter delivery date for all positions?' answered Yes); false (default) moves the header date only and the positions keep their own dates.")] bool applyDeliveryDateToPositions = false,
        [Description("Reason for the change, stored in the audit trail. Required when the audit configuration demands a reason for this entity.")] string? auditReason = null,
        CancellationToken cancellationToken = default)
        => McpToolExecutor.ExecuteJsonAsync(logger, "work_orders_update", async () =>
        {
            // The returned user code is kept and passed to UpdateAsync as the user making the
            // change.
            var currentUser = McpUserContext.GetWriteUserCode(httpContextAccessor);
            await McpAuthorization.EnsureWriteToolsAsync(httpContextAccessor, authorizationService);
            await McpAuthorization.EnsureAsync(httpContextAccessor, authorizationService, "work-orders", AccessLevel.Write);

            // The entity is loaded first, so an unknown DocEntry fails before any reference
            // lookups or the approval prompt.
            var existing = await workOrders.GetByKeyAsync(docEntry);
            if (existing is null)
                throw new McpException($"Work order {docEntry} was not found.");

            // Non-empty references are checked up front so that an unknown code is reported
            // together with the values that would have been accepted.
            if (!string.IsNullOrWhiteSpace(statusId))
                await EnsureExistsAsync(workOrderStatuses.Get().Select(x => x.StatusId), statusId!, "Work order status", cancellationToken);
            // Only non-blank values are looked up. An empty string skips the check and is still
            // assigned below, which clears the field.
            if (!string.IsNullOrWhiteSpace(priorityId))
                await EnsureExistsAsync(priorities.Get().Select(x => x.PriorityId), priorityId!, "Priority", cancellationToken);
            if (!string.IsNullOrWhiteSpace(project))
                await EnsureExistsAsync(projects.Get().Select(x => x.Code), project!, "Project", cancellationToken);

            // Dates are shown as date only, so a time part supplied with them is saved but does
            // not appear in the approval text. For example, 2026-07-01T15:00 is listed as
            // 2026-07-01.
            var fieldChanges = new List<string>();
            if (deliveryDate is not null) { existing.DeliveryDate = deliveryDate; fieldChanges.Add($"DeliveryDate={deliveryDate.Value:yyyy-MM-dd}"); }
            if (startDate is not null) { existing.StartDate = startDate; fieldChanges.Add($"StartDate={startDate.Value:yyyy-MM-dd}"); }
            if (endDate is not null) { existing.EndDate = endDate; fieldChanges.Add($"EndDate={endDate.Value:yyyy-MM-dd}"); }
            // A null parameter leaves the field untouched, while any non-null string, including an
            // empty one, replaces it.
            if (statusId is not null) { existing.StatusId = statusId; fieldChanges.Add($"StatusId={statusId}"); }
            if (priorityId is not null) { existing.PriorityId = priorityId; fieldChanges.Add($"PriorityId={priorityId}"); }
            if (additionalText is not null) { existing.AdditionalText = additionalText; fieldChanges.Add($"AdditionalText={additionalText}"); }
            if (project is not null) { existing.Project = project; fieldChanges.Add($"Project={project}"); }
            // The flag adds its line and is passed to UpdateAsync even when no delivery date was
            // given.
            if (applyDeliveryDateToPositions)
                fieldChanges.Add("DeliveryDate applied to all open positions");

            // Approval is requested even when the change list is empty.
            await McpWriteConfirmation.RequireAsync(server, httpContextAccessor, "work_orders_update",
                target: $"work order {docEntry}", changes: fieldChanges, cancellationToken);

            // The audit reason is applied after approval and immediately before the save.
            McpAuditReason.Apply(httpContextAccessor, auditReason);
            // The repository's result is returned as the tool result for the executor to
            // serialise.
            return await workOrders.UpdateAsync(docEntry, existing, currentUser, applyDeliveryDateToPositions);
        });

    /// <summary>
    /// Rejects a code that does not name an existing row; the error lists a sample of the valid codes.
    /// </summary>
    private static async Task EnsureExistsAsync(IQueryable<string> codes, string value, string label, CancellationToken cancellationToken)
    {
        // The first query only asks whether a match exists, so the common valid case fetches no
        // rows.
        if (await codes.AnyAsync(code => code == value, cancellationToken))
            return;

        // Taking one more than is shown reveals whether more exist without a count. For example,
        // 30 codes fetch 26, show 25 and add "…", while exactly 25 show all 25 with no ellipsis.
        var sample = await codes.OrderBy(code => code).Take(ValidCodesShown + 1).ToListAsync(cancellationToken);
        var shown = string.Join(", ", sample.Take(ValidCodesShown));
        var more = sample.Count > ValidCodesShown ? ", …" : string.Empty;
        // An empty table gets its own message rather than an empty list of valid values.
        throw new McpException(
            sample.Count == 0
                ? $"{label} '{value}' does not exist; none are defined."
                : $"{label} '{value}' does not exist. Valid values: {shown}{more}.");
    }

    /// <summary>
    /// Annotated as not idempotent because each call creates another work order.
    /// </summary>
    [McpServerTool(Name = "work_orders_create", ReadOnly = false, Destructive = false, Idempotent = false, OpenWorld = false),
     Description("Creates a new Beas work order with one position for the given item and quantity. This creates real production data and cannot be undone by this tool — verify the item with items_get first. The user is asked to approve the change before it is saved. Returns the new work order DocEntry."),
     RequirePermission("mcp.write-tools", AccessLevel.Read),
     RequirePermission("work-orders", AccessLevel.Write)]
    public static Task<CallToolResult> CreateWorkOrderAsync(
        IWorkOrdersRepository workOrders,
        IHttpContextAccessor httpContextAccessor,
        IAuthorizationService authorizationService,
        ILogger<WorkOrderWriteTools> logger,
        McpServer server,
        [Description("Item code to produce. Must exist and have a BOM/routing where required.")] string itemCode,
        [Description("Quantity to produce, in the item's inventory unit of measure. Must be greater than 0.")] decimal quantity,
        [Description("Requested delivery date (ISO 8601 date, e.g. '2026-07-01').")] DateTime deliveryDate,
        [Description("Reason for the change, stored in the audit trail. Required when the audit configuration demands a reason for this entity.")] string? auditReason = null,
        CancellationToken cancellationToken = default)
        => McpToolExecutor.ExecuteJsonAsync(logger, "work_orders_create", async () =>
        {
            // The return value is not used, because creation passes no user code to the
            // repository. The call still runs first, as in the update tool.
            McpUserContext.GetWriteUserCode(httpContextAccessor);
            await McpAuthorization.EnsureWriteToolsAsync(httpContextAccessor, authorizationService);
            await McpAuthorization.EnsureAsync(httpContextAccessor, authorizationService, "work-orders", AccessLevel.Write);

            // Zero and negative quantities are rejected before the user is asked to approve
            // anything.
            if (quantity <= 0)
                throw new McpException("Quantity must be greater than 0.");

            // Only the date part is kept. The same string goes into the approval text, the header
            // and the position.
            var isoDate = deliveryDate.ToString("yyyy-MM-dd");
            // The item code is trimmed here and in the payload, so the user approves exactly what
            // is sent.
            var changes = new List<string>
            {
                $"ItemCode={itemCode.Trim()}",
                $"Quantity={quantity}",
                $"DeliveryDate={isoDate}"
            };

            await McpWriteConfirmation.RequireAsync(server, httpContextAccessor, "work_orders_create",
                target: "new work order", changes: changes, cancellationToken);

            McpAuditReason.Apply(httpContextAccessor, auditReason);

            // The payload holds one header with a single position, and both carry the same
            // delivery date.
            var raw = new Dictionary<string, object?>
            {
                ["DeliveryDate"] = isoDate,
                ["WorkorderPos"] = new[]
                {
                    new Dictionary<string, object?>
                    {
                        ["ItemCode"] = itemCode.Trim(),
                        ["Quantity"] = quantity,
                        ["DeliveryDate"] = isoDate
                    }
                }
            };
            // The dictionary keys are already PascalCase, and these options control how the values
            // are written.
            var payload = JsonSerializer.SerializeToElement(raw, RenrizaJsonOptions.PascalCase);
            // The new DocEntry comes back from the repository and is the only value the tool
            // returns.
            var docEntry = await workOrders.CreateFromSalesOrder(payload, cancellationToken);

            return new CreatedWorkOrderResult { DocEntry = docEntry };
        });

    /// <summary>
    /// Wrapping the number in an object gives the tool a named DocEntry field in its JSON result.
    /// </summary>
    private sealed class CreatedWorkOrderResult
    {
        public int DocEntry { get; set; }
    }
}
