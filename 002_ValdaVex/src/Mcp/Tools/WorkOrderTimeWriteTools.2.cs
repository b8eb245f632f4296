/*
 * Posts one manual production time receipt for a work order operation. The tool resolves the
 * calling user's code and awaits a write-permission check on "active-work-order-times" before it
 * looks at any input. It then rejects a non-positive duration, copies the tool arguments into a
 * ProductionTimeDto and passes it with the user code to IProductionTimesRepository.CreateAsync,
 * whose result becomes the tool's output. The steps run in that fixed order inside
 * McpToolExecutor.ExecuteJsonAsync.
 */
using System.ComponentModel;
using BeasBusiness.Models.ProductionTime;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using ModelContextProtocol;
using ModelContextProtocol.Server;

namespace ValdaVex.Mcp.Tools;

/// <summary>
/// MCP tools that post actual production time bookings — writes guarded by
/// <c>active-work-order-times</c> write permission and an explicit user code, so every receipt is
/// attributed to the calling user.
/// </summary>
[McpServerToolType]
public sealed class WorkOrderTimeWriteTools
{
    [McpServerTool(Name = "production_times_create"), Description("Posts a manual production time receipt against a work order operation. This books real production time and quantities — verify the work order and operation with work_order_routings_list first. Quantities are in the position's unit of measure.")]
    public static Task<string> CreateProductionTimeAsync(IProductionTimesRepository productionTimes, IHttpContextAccessor httpContextAccessor, IAuthorizationService authorizationService, ILogger<WorkOrderTimeWriteTools> logger,
        [Description("Work order DocEntry.")] int docEntry,
        [Description("Work order position line number.")] int positionId,
        [Description("Operation id (PosId) within the position. See work_order_routings_list.")] int operationId,
        [Description("Duration of the booking, in minutes.")] decimal durationMinutes,
        [Description("Personnel id who worked the time. See personnel_list.")] string? personnelId = null,
        [Description("Resource code the time was worked on. See resources_list.")] string? resourceCode = null,
        [Description("Start of the booking (ISO 8601 date-time).")] DateTime? startTime = null,
        [Description("End of the booking (ISO 8601 date-time).")] DateTime? endTime = null,
        [Description("Good quantity produced during the booking.")] decimal? quantityGood = null,
        [Description("Scrap (bad) quantity produced during the booking.")] decimal? quantityScrap = null,
        [Description("Beas time type id. Omit for the default time type.")] string? timeTypeId = null,
        CancellationToken cancellationToken = default)
        => McpToolExecutor.ExecuteJsonAsync(logger, "production_times_create", async () =>
        {
            // This user code is later handed to CreateAsync, which ties the receipt to the caller.
            var currentUser = McpUserContext.GetWriteUserCode(httpContextAccessor);
            // This check must complete before the booking is built, so no repository write starts
            // until it returns.
            await McpAuthorization.EnsureAsync(httpContextAccessor, authorizationService, "active-work-order-times", BeasBusiness.Models.Permission.AccessLevel.WRITE);

            // Zero or negative durations, such as 0 or -15, stop the call with an McpException.
            // This is the only input value checked in this method.
            if (durationMinutes <= 0) throw new ModelContextProtocol.McpException("durationMinutes must be greater than 0.");

            // The field mapping is docEntry to BelnrId, positionId to BelposId, operationId to
            // PosId and the duration in minutes to Zeit. Optional arguments that were omitted stay
            // null in the DTO.
            var booking = new ProductionTimeDto
            {
                BelnrId = docEntry,
                BelposId = positionId,
                PosId = operationId,
                Zeit = durationMinutes,
                PersId = personnelId,
                APlatzId = resourceCode,
                AnfZeit = startTime,
                EndZeit = endTime,
                MengeGut = quantityGood,
                MengeSchlecht = quantityScrap,
                TimeTypeId = timeTypeId
            };

            // Whatever CreateAsync returns is handed back as the tool's result.
            return await productionTimes.CreateAsync(booking, currentUser);
        });
}
