/*
 * The single write tool for resource downtimes. It reads the calling user's code, checks Edit
 * access on the "resources" area, and rejects an end date before the start date. It then passes a
 * new ResourceDowntimeDto, together with the user code, to the repository's CreateAsync. Whatever
 * CreateAsync returns is what McpToolExecutor.ExecuteJsonAsync turns into the tool's reply.
 */
using System.ComponentModel;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.Resource.ResourceDowntime;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using ModelContextProtocol.Server;

namespace ValdaVex.Mcp.Tools;

[McpServerToolType]
public sealed class ResourceWriteTools
{
    [McpServerTool(Name = "resource_downtimes_create"), Description("Creates a downtime (planned stop) for a production resource. The downtime blocks capacity in the given date range — verify the resource with resources_get first.")]
    public static Task<string> CreateResourceDowntimeAsync(
        IResourceDowntimesRepository resourceDowntimes,
        IHttpContextAccessor httpContextAccessor,
        IAuthorizationService authorizationService,
        ILogger<ResourceWriteTools> logger,
        [Description("Exact resource code. See resources_list.")] string resourceCode,
        [Description("Start of the downtime (ISO 8601 date-time).")] DateTime dateFrom,
        [Description("End of the downtime (ISO 8601 date-time). Must not be before dateFrom.")] DateTime dateTo,
        [Description("Beas downtime reason id. Omit for none.")] string? reasonId = null,
        [Description("Free-text note describing the downtime.")] string? reasonInfo = null,
        CancellationToken cancellationToken = default)
    {
        return McpToolExecutor.ExecuteJsonAsync(logger, "resource_downtimes_create", async () =>
        {
            // The user code is read before the permission check and is later handed to CreateAsync
            // alongside the DTO.
            var currentUser = McpUserContext.GetWriteUserCode(httpContextAccessor);
            // The permission check runs before the date validation, so a caller without Edit
            // access gets the authorization outcome even for an invalid range.
            await McpAuthorization.EnsureAsync(httpContextAccessor, authorizationService, "resources", AccessLevel.Edit);

            // Only an end strictly earlier than the start is rejected: 10:00 to 09:00 fails, while
            // 10:00 to 10:00 is accepted.
            if (dateTo < dateFrom)
            {
                throw new ModelContextProtocol.McpException("dateTo must not be before dateFrom.");
            }

            // reasonId and reasonInfo are copied as given, including null when they are omitted.
            var downtime = new ResourceDowntimeDto
            {
                ResourceCode = resourceCode,
                InternalNumber = 0,
                DateFrom = dateFrom,
                DateTo = dateTo,
                ReasonId = reasonId,
                ReasonInfo = reasonInfo
            };

            return await resourceDowntimes.CreateAsync(downtime, currentUser);
        });
    }
}
