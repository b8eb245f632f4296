/*
 * Exposes one MCP tool that creates a downtime for a production resource. Inside ExecuteJsonAsync
 * it resolves the writing user, repeats the write-tools and "resources" Put permission checks, and
 * rejects an end before the start. It then builds the downtime dto and asks the user to approve a
 * summary of it. After that it applies the optional audit reason and saves through the repository
 * under that user.
 */
using System.ComponentModel;
using ValdaVex.Infrastructure.Authorization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Logging;
using ModelContextProtocol;
using ModelContextProtocol.Protocol;
using ModelContextProtocol.Server;

namespace ValdaVex.Mcp.Tools;

/// <summary>
/// Write tools over Beas production resource downtimes. Creating a downtime blocks
/// a resource's capacity in Beas planning, so it sits behind the MCP write-tools
/// consent switch, a PUT-level permission, and the connector approval prompt.
/// </summary>
[McpServerToolType]
public sealed class ResourceWriteTools
{
    /// <summary>
    /// Marked not idempotent because each call creates a new downtime record.
    /// </summary>
    [McpServerTool(
        Name = "resource_downtimes_create",
        ReadOnly = false,
        Destructive = false,
        Idempotent = false,
        OpenWorld = false)]
    [Description("Creates a downtime (planned stop) for a production resource. The downtime blocks capacity in the given date range — verify the resource with resources_get first. The user is asked to approve the downtime before it is saved.")]
    [RequirePermission("mcp.write-tools", AccessLevel.Get)]
    [RequirePermission("resources", AccessLevel.Put)]
    public static Task<CallToolResult> CreateResourceDowntimeAsync(
        IResourceDowntimesRepository resourceDowntimes,
        IHttpContextAccessor httpContextAccessor,
        IAuthorizationService authorizationService,
        ILogger<ResourceWriteTools> logger,
        // Injected: used to ask the user to approve the write.
        ModelContextProtocol.Server.McpServer server,
        [Description("Exact resource code. See resources_list.")] string resourceCode,
        [Description("Start of the downtime (ISO 8601 date-time).")] DateTime dateFrom,
        [Description("End of the downtime (ISO 8601 date-time). Must not be before dateFrom.")] DateTime dateTo,
        [Description("Beas downtime reason id. Omit for none.")] string? reasonId = null,
        [Description("Free-text note describing the downtime.")] string? reasonInfo = null,
        [Description("Reason for the change, stored in the audit trail. Required when the audit configuration demands a reason for this entity.")] string? auditReason = null,
        CancellationToken cancellationToken = default) =>
        McpToolExecutor.ExecuteJsonAsync(logger, "resource_downtimes_create", async () =>
        {
            // The user code is resolved first and later passed to CreateAsync as the author of the
            // record.
            string currentUser = McpUserContext.GetWriteUserCode(httpContextAccessor);

            // The permissions are checked again inside the body, before validation, the approval
            // prompt or the save.
            await McpAuthorization.EnsureWriteToolsAsync(httpContextAccessor, authorizationService);
            await McpAuthorization.EnsureAsync(httpContextAccessor, authorizationService, "resources", AccessLevel.Put);

            // Equal start and end pass. For example, 08:00 to 08:00 is accepted, but 08:00 to
            // 07:59 is rejected.
            if (dateTo < dateFrom)
            {
                throw new McpException("dateTo must not be before dateFrom.");
            }

            // Only values supplied by the caller are copied in, apart from InternalNumber, which
            // is fixed at 0.
            var dto = new BeasBusiness.Models.Resource.ResourceDowntime.ResourceDowntimeDto
            {
                ResourceCode = resourceCode,
                InternalNumber = 0,
                DateFrom = dateFrom,
                DateTo = dateTo,
                ReasonId = reasonId,
                ReasonInfo = reasonInfo,
            };

            // The prompt shows times to the minute only, while the dto keeps the full DateTime
            // values.
            var details = new List<string> { $"From={dateFrom:yyyy-MM-dd HH:mm}", $"To={dateTo:yyyy-MM-dd HH:mm}" };
            // ReasonId is listed only when it is non-null, and reasonInfo never appears in the
            // prompt.
            if (reasonId != null) { details.Add("ReasonId=" + reasonId); }

            // Approval is requested after validation and before the audit reason and the save, so
            // the user only sees requests that passed the date check.
            await McpWriteConfirmation.RequireAsync(
                server, httpContextAccessor, "resource_downtimes_create",
                "resource " + resourceCode, details, cancellationToken);

            // The audit reason is applied right before CreateAsync, so it accompanies this save.
            McpAuditReason.Apply(httpContextAccessor, auditReason);
            // Whatever CreateAsync returns becomes the tool's result through ExecuteJsonAsync.
            return await resourceDowntimes.CreateAsync(dto, currentUser);
        });
}
