/*
 * Provides one write tool that posts a manual production time receipt. The call runs in a fixed
 * order. It resolves the writing user, runs the write-tool and production-times WRITE
 * authorization checks inside the call, and validates duration and personnel. It then maps the
 * arguments onto a ProductionTimeDto, asks the user to confirm a summary and attaches any audit
 * reason. Only then does it call productionTimes.CreateAsync with the user code, and
 * McpToolExecutor serializes that call's result.
 */
using System.ComponentModel;
using ValdaVex.Infrastructure.Authorization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.ProductionTime;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using ModelContextProtocol;
using ModelContextProtocol.Protocol;
using ModelContextProtocol.Server;

namespace ValdaVex.Mcp.Tools;

[McpServerToolType]
public sealed class WorkOrderTimeWriteTools
{
	/// <summary>
	/// The same two permissions are checked again in the method body through McpAuthorization.
	/// </summary>
	[RequirePermission("mcp.write-tools", AccessLevel.READ)]
	[RequirePermission("production-times", AccessLevel.WRITE)]
	[McpServerTool(
		Name = "production_times_create",
		ReadOnly = false,
		Destructive = false,
		Idempotent = false,
		OpenWorld = false)]
	[Description("Posts a manual production time receipt against a work order operation. This books real production time and quantities — verify the work order and operation with work_order_routings_list first. Quantities are in the position's unit of measure. The user is asked to approve the booking before it is saved.")]
	public static Task<CallToolResult> CreateProductionTimeAsync(
		IProductionTimesRepository productionTimes,
		IHttpContextAccessor httpContextAccessor,
		IAuthorizationService authorizationService,
		ILogger<WorkOrderTimeWriteTools> logger,
		McpServer server,
		[Description("Work order DocEntry.")] int docEntry,
		[Description("Work order position line number.")] int positionId,
		[Description("Operation id (PosId) within the position. See work_order_routings_list.")] int operationId,
		[Description("Duration of the booking, in minutes.")] decimal durationMinutes,
		[Description("Personnel id who worked the time. See personnel_list. Required: bookings without a person are not shown in Beas.")] string? personnelId = null,
		[Description("Resource code the time was worked on. See resources_list. Omit to book on the operation's resource (costs are only valued on that resource).")] string? resourceCode = null,
		[Description("Start of the booking (ISO 8601 date-time).")] DateTime? startTime = null,
		[Description("End of the booking (ISO 8601 date-time).")] DateTime? endTime = null,
		[Description("Good quantity produced during the booking.")] decimal? quantityGood = null,
		[Description("Scrap (bad) quantity produced during the booking.")] decimal? quantityScrap = null,
		[Description("Beas time type id. Omit for the operation's time type.")] string? timeTypeId = null,
		[Description("Reason for the change, stored in the audit trail. Required when the audit configuration demands a reason for this entity.")] string? auditReason = null,
		CancellationToken cancellationToken = default)
	{
		return McpToolExecutor.ExecuteJsonAsync(logger, "production_times_create", async () =>
		{
			// The user code is read before any check and is passed to CreateAsync along with the
			// DTO.
			var currentUser = McpUserContext.GetWriteUserCode(httpContextAccessor);
			await McpAuthorization.EnsureWriteToolsAsync(httpContextAccessor, authorizationService);
			await McpAuthorization.EnsureAsync(httpContextAccessor, authorizationService, "production-times", AccessLevel.WRITE);

			// Zero and negative durations are both rejected, so 0.5 passes but 0 fails. This check
			// and the personnel check run before the confirmation request, so an invalid call
			// fails without prompting the user.
			if (durationMinutes <= 0)
			{
				throw new McpException("durationMinutes must be greater than 0.");
			}

			// personnelId is optional in the signature but required here, and a whitespace-only
			// value is rejected the same as null.
			if (string.IsNullOrWhiteSpace(personnelId))
			{
				throw new McpException("personnelId is required. See personnel_list.");
			}

			// Optional arguments go into the DTO unchanged, so an omitted resource code, time
			// type, start or end time, or quantity reaches CreateAsync as null.
			var dto = new ProductionTimeDto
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

			// Duration and personnel are always shown, while resource and quantities are added
			// only when supplied, so the prompt lists between two and five entries.
			var confirmationDetails = new List<string>
			{
				$"DurationMinutes={durationMinutes}",
				$"PersonnelId={personnelId}"
			};

			if (resourceCode is not null)
			{
				confirmationDetails.Add($"ResourceCode={resourceCode}");
			}

			if (quantityGood.HasValue)
			{
				confirmationDetails.Add($"QuantityGood={quantityGood.Value}");
			}

			if (quantityScrap.HasValue)
			{
				confirmationDetails.Add($"QuantityScrap={quantityScrap.Value}");
			}

			var target = $"work order {docEntry}, position {positionId}, operation {operationId}";
			await McpWriteConfirmation.RequireAsync(server, httpContextAccessor, "production_times_create", target, confirmationDetails, cancellationToken);

			// The audit reason is applied only after the confirmation step returns and just before
			// the create call; Apply receives the HTTP context accessor, not the DTO.
			McpAuditReason.Apply(httpContextAccessor, auditReason);

			return await productionTimes.CreateAsync(dto, currentUser);
		});
	}
}
