/*
 * Creates, reads, updates and deletes QC inspection plans, each keyed by an item code and a
 * customer id. All reads go through Get, which projects each plan together with its QC group and a
 * flag saying whether any QC reference names the plan's item code. Create and Update validate the
 * DTO first, check that the group exists, write the entity, save, and then read the result back
 * through Get. Update hands the release stamp to StampApprovalAsync. Delete builds a
 * cross-reference from six usage queries, refuses if any of them hit, and otherwise removes the
 * child rows and the header in one save.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.Item;
using BeasBusiness.Models.Item.ItemRouting;
using BeasBusiness.Models.Operation;
using BeasBusiness.Models.QcInspectionPlan;
using BeasBusiness.Models.QcOrder;
using BeasBusiness.Models.QcReference;
using BeasBusiness.Models.SapUser;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Implementations.Entities.QcGroups;
using BeasBusiness.Services.Implementations.Entities.QcTemplates;
using BeasBusiness.Services.Repositories.Entities;

using Microsoft.EntityFrameworkCore;
using BeasBusiness.Mappings.Entities.QcInspectionPlan;
using LinqKit;

namespace BeasBusiness.Services.Implementations.Entities.QcInspectionPlans
{
	public partial class QcInspectionPlansService : IQcInspectionPlansRepository
	{
		/// <summary>
		/// The one context shared by every method; the tracked changes made by Create, Update and
		/// Delete are committed by its SaveChangesAsync.
		/// </summary>
		private readonly BeasDbContext beasContext;

		public QcInspectionPlansService(BeasDbContext beasContext)
		{
			this.beasContext = beasContext;
		}

		/// <summary>
		/// Every inspection plan with its group's looks and whether a QC reference names it.
		/// QcPlan1 and QcPlan2 have no source in the model and stay empty.
		/// </summary>
		public IQueryable<QcInspectionPlanDto> Get() =>
			from db in beasContext.QcInspectionPlans.AsNoTracking().AsExpandable()
			let grp = beasContext.QcGroups.FirstOrDefault(g => g.Code == db.GroupId)
			select QcInspectionPlanMapper.FromDbToDto.Invoke(db, grp!, null!, null!,
				beasContext.QcReferences.Any(r => r.InspectionPlanId == db.ItemCode));

		/// <summary>
		/// Compares the keys exactly as given, without trimming, and returns null when no plan
		/// matches.
		/// </summary>
		public Task<QcInspectionPlanDto?> GetByKeyAsync(string itemCode, string customerId)
		{
			return Get()
				.FirstOrDefaultAsync(x => x.ItemCode == itemCode && x.CustomerId == customerId);
		}

		/// <summary>
		/// Throws on the first broken rule. A null release counts as 0 in the first two checks. In
		/// the e-signature checks a null signature never trips the rule, because null &gt; 0 is
		/// false. Example: MeasuringESignature 1 with MeasuringRelease 1 is refused, while
		/// MeasuringRelease 2 passes.
		/// </summary>
		private static void ValidateReleaseSettings(QcInspectionPlanDto dto)
		{
			if (dto.MeasuringEvaluationMandatory == 2 && dto.MeasuringRelease.GetValueOrDefault() == 0)
			{
				throw QcInspectionPlanRefusals.SampleMandatoryValuationAutomatic();
			}

			if (dto.OrderEvaluationMandatory == 2 && dto.OrderRelease.GetValueOrDefault() == 0)
			{
				throw QcInspectionPlanRefusals.OrderMandatoryValuationAutomatic();
			}

			if (dto.MeasuringESignature > 0 && dto.MeasuringRelease != 2)
			{
				throw QcInspectionPlanRefusals.SampleSignatureNeedsManualRelease();
			}

			if (dto.OrderESignature > 0 && dto.OrderRelease != 2)
			{
				throw QcInspectionPlanRefusals.OrderSignatureNeedsManualRelease();
			}
		}

		/// <summary>
		/// Only the date parts are compared, so a ValidTo earlier in the day than ValidFrom on the
		/// same date still passes.
		/// </summary>
		private static void ValidatePlanFields(QcInspectionPlanDto dto)
		{
			if (dto.ValidFrom.HasValue && dto.ValidTo.HasValue && dto.ValidTo.Value.Date < dto.ValidFrom.Value.Date)
			{
				throw QcInspectionPlanRefusals.ValidToBeforeValidFrom();
			}

			// RecordingType and CloseOrderAutomatic are each checked against the bounds 0 and 2
			// before ThrowIfAny.
			new FieldErrors()
				.Range("RecordingType", dto.RecordingType, 0, 2)
				.Range("CloseOrderAutomatic", dto.CloseOrderAutomatic, 0, 2)
				.ThrowIfAny();

			// The images are checked in order and the first name that is not a bare file name
			// throws, so the refusal names only that field.
			foreach ((string fieldName, string? fileName) in new[]
				{
					( "Image1", dto.Image1 ),
					( "Image2", dto.Image2 ),
					( "Image3", dto.Image3 ),
				})
			{
				if (!QcPictureName.IsBareFileName(fileName))
				{
					throw QcInspectionPlanRefusals.PictureIsAPath(fieldName);
				}
			}
		}

		/// <summary>
		/// All validation runs before any database access. The trimmed keys are used for the
		/// duplicate check, for storage and for the read-back, so " A1 " and "A1" count as the same
		/// plan.
		/// </summary>
		public async Task<QcInspectionPlanDto> CreateAsync(QcInspectionPlanDto dto, string currentUser)
		{
			ValidateReleaseSettings(dto);
			ValidatePlanFields(dto);
			string trimmedItemCode = dto.ItemCode.Trim();
			string trimmedCustomerId = dto.CustomerId.Trim();

			if (await beasContext.QcInspectionPlans.AnyAsync(x => x.ItemCode == trimmedItemCode && x.CustomerId == trimmedCustomerId))
			{
				throw new AlreadyExistsException("QC_INSPECTION_PLAN", trimmedItemCode);
			}

			// The plan may not point at a group that does not exist; this runs before anything is
			// added to the context.
			await QcGroupExistence.EnsureExistsAsync(beasContext, dto.GroupId);

			// One timestamp is taken so that the created and modified stamps of a new row are
			// equal.
			var now = DateTime.Now;
			var dbEntity = new QcInspectionPlanDB
			{
				ItemCode = trimmedItemCode,
				CustomerId = trimmedCustomerId,

				ValidFrom = dto.ValidFrom,
				ValidTo = dto.ValidTo,
				MeasurementEveryPcs = dto.MeasurementEveryPcs,
				MeasurementEveryMin = dto.MeasurementEveryMin,
				Info = QcTemplateFieldRules.DesktopLineBreaks(dto.Info),
				PrintFlag = dto.PrintFlag,
				Image1 = dto.Image1,
				Image2 = dto.Image2,
				Image3 = dto.Image3,
				TypeName = dto.TypeName,
				TypeValues = dto.TypeValues,
				TypeSql = dto.TypeSql,
				TypeScript = dto.TypeScript,
				Script = dto.Script,
				PerSerialNumber = dto.PerSerialNumber,
				ColorId = dto.ColorId,
				Bitmap = dto.Bitmap,
				RecordingType = dto.RecordingType,
				GroupId = dto.GroupId,
				QcPlanVersion = dto.QcPlanVersion,
				// QcReleased is never taken from the client: a new plan starts
				// unreleased and is only approved later through StampApprovalAsync.
				QcReleased = 0,
				QcReleasedFromUser = null,
				QcReleasedFromUserName = null,
				QcReleasedDate = null,

				MeasuringRelease = dto.MeasuringRelease,
				MeasuringESignature = dto.MeasuringESignature,
				MeasuringEvaluationMandatory = dto.MeasuringEvaluationMandatory,
				ReleaseBatchnumStatus = dto.ReleaseBatchnumStatus,

				OrderRelease = dto.OrderRelease,
				OrderESignature = dto.OrderESignature,
				OrderEvaluationMandatory = dto.OrderEvaluationMandatory,
				CloseOrderAutomatic = dto.CloseOrderAutomatic,

				TransferMandatory = dto.TransferMandatory,
				TransferOnlyReleased = dto.TransferOnlyReleased,
				TransferOnAllWhs = dto.TransferOnAllWhs,

				UDF1 = dto.UDF1, UDF2 = dto.UDF2, UDF3 = dto.UDF3, UDF4 = dto.UDF4, UDF5 = dto.UDF5,
				UDF6 = dto.UDF6, UDF7 = dto.UDF7, UDF8 = dto.UDF8, UDF9 = dto.UDF9, UDF10 = dto.UDF10,
				UDF11 = dto.UDF11, UDF12 = dto.UDF12, UDF13 = dto.UDF13, UDF14 = dto.UDF14, UDF15 = dto.UDF15,

				CreatedTimestamp = now,
				CreatedUser = currentUser,
				ModifiedTimestamp = now,
				ModifiedUser = currentUser,
			};

			// The plan is inserted in a single save; no child rows are created here.
			beasContext.QcInspectionPlans.Add(dbEntity);
			await beasContext.SaveChangesAsync();

			// Reading back through Get returns the same projected shape as the query methods, with
			// group data and the reference flag filled in.
			return await Get().FirstAsync(x => x.ItemCode == trimmedItemCode && x.CustomerId == trimmedCustomerId);
		}

		/// <summary>
		/// Stamps the release status chosen by the administration application,
		/// together with who released it and when. Resetting to not released
		/// clears the stamp; an already released plan keeps its first stamp.
		/// </summary>
		private async Task StampApprovalAsync(QcInspectionPlanDB dbEntity, int approved, string currentUser)
		{
			// Must be read before QcReleased is overwritten below, since it decides whether an
			// existing stamp is kept.
			bool wasReleased = dbEntity.QcReleased.GetValueOrDefault() != 0;

			dbEntity.QcReleased = approved;

			// A value of 0 always clears the who and when fields, whatever they held.
			if (approved == 0)
			{
				dbEntity.QcReleasedDate = null;
				dbEntity.QcReleasedFromUser = null;
				dbEntity.QcReleasedFromUserName = null;
				return;
			}

			// Any non-zero value over an already released plan keeps the first stamp. Example: a
			// plan stored as 1 and updated to 2 is saved as 2 but keeps its original date and
			// user.
			if (wasReleased)
			{
				return;
			}

			// The trimmed user code is both the lookup key and the stored name.
			string userCode = currentUser.Trim();

			// When no user has this code, the id comes back null while the name is still stored
			// below.
			short? approvedByUserId = await beasContext.SapUsers
				.AsNoTracking()
				.Where(u => u.UserCode == userCode)
				.Select(u => u.UserId)
				.FirstOrDefaultAsync();

			dbEntity.QcReleasedDate = DateTime.Now;
			dbEntity.QcReleasedFromUser = approvedByUserId;
			dbEntity.QcReleasedFromUserName = userCode;
		}

		/// <summary>
		/// The key fields are never changed, and the created stamps are left as they were.
		/// Validation runs before the lookup, so an invalid DTO is refused even for a plan that
		/// does not exist.
		/// </summary>
		public async Task<QcInspectionPlanDto> UpdateAsync(string itemCode, string customerId, QcInspectionPlanDto dto, string currentUser)
		{
			ValidateReleaseSettings(dto);
			ValidatePlanFields(dto);
			// The entity is loaded tracked, so the assignments below become an update on save.
			var dbEntity = await beasContext.QcInspectionPlans.FirstOrDefaultAsync(x => x.ItemCode == itemCode && x.CustomerId == customerId);
			if (dbEntity == null)
			{
				throw new EntityNotFoundException("QC_INSPECTION_PLAN", itemCode, customerId);
			}

			await QcGroupExistence.EnsureExistsAsync(beasContext, dto.GroupId);

			dbEntity.ValidFrom = dto.ValidFrom;
			dbEntity.ValidTo = dto.ValidTo;
			dbEntity.MeasurementEveryPcs = dto.MeasurementEveryPcs;
			dbEntity.MeasurementEveryMin = dto.MeasurementEveryMin;
			dbEntity.Info = QcTemplateFieldRules.DesktopLineBreaks(dto.Info);
			dbEntity.PrintFlag = dto.PrintFlag;
			dbEntity.Image1 = dto.Image1;
			dbEntity.Image2 = dto.Image2;
			dbEntity.Image3 = dto.Image3;
			dbEntity.TypeName = dto.TypeName;
			dbEntity.TypeValues = dto.TypeValues;
			dbEntity.TypeSql = dto.TypeSql;
			dbEntity.TypeScript = dto.TypeScript;
			dbEntity.Script = dto.Script;
			dbEntity.PerSerialNumber = dto.PerSerialNumber;
			dbEntity.ColorId = dto.ColorId;
			dbEntity.Bitmap = dto.Bitmap;
			dbEntity.RecordingType = dto.RecordingType;
			dbEntity.GroupId = dto.GroupId;
			dbEntity.QcPlanVersion = dto.QcPlanVersion;
			// A null QcReleased in the DTO counts as 0, which resets the release stamp. The stamp
			// is set before the save, and its user lookup is the reason this step is awaited.
			await StampApprovalAsync(dbEntity, dto.QcReleased.GetValueOrDefault(), currentUser);

			dbEntity.MeasuringRelease = dto.MeasuringRelease;
			dbEntity.MeasuringESignature = dto.MeasuringESignature;
			dbEntity.MeasuringEvaluationMandatory = dto.MeasuringEvaluationMandatory;
			dbEntity.ReleaseBatchnumStatus = dto.ReleaseBatchnumStatus;

			dbEntity.OrderRelease = dto.OrderRelease;
			dbEntity.OrderESignature = dto.OrderESignature;
			dbEntity.OrderEvaluationMandatory = dto.OrderEvaluationMandatory;
			dbEntity.CloseOrderAutomatic = dto.CloseOrderAutomatic;

			dbEntity.TransferMandatory = dto.TransferMandatory;
			dbEntity.TransferOnlyReleased = dto.TransferOnlyReleased;
			dbEntity.TransferOnAllWhs = dto.TransferOnAllWhs;

			dbEntity.UDF1 = dto.UDF1; dbEntity.UDF2 = dto.UDF2; dbEntity.UDF3 = dto.UDF3; dbEntity.UDF4 = dto.UDF4; dbEntity.UDF5 = dto.UDF5;
			dbEntity.UDF6 = dto.UDF6; dbEntity.UDF7 = dto.UDF7; dbEntity.UDF8 = dto.UDF8; dbEntity.UDF9 = dto.UDF9; dbEntity.UDF10 = dto.UDF10;
			dbEntity.UDF11 = dto.UDF11; dbEntity.UDF12 = dto.UDF12; dbEntity.UDF13 = dto.UDF13; dbEntity.UDF14 = dto.UDF14; dbEntity.UDF15 = dto.UDF15;

			dbEntity.ModifiedTimestamp = DateTime.Now;
			dbEntity.ModifiedUser = currentUser;

			// Every field change and the stamp are written in this single save.
			await beasContext.SaveChangesAsync();

			return await Get().FirstAsync(x => x.ItemCode == itemCode && x.CustomerId == customerId);
		}

		/// <summary>
		/// Refuses to delete a plan that is still referenced; otherwise removes it together with
		/// its child rows.
		/// </summary>
		public async Task DeleteAsync(string itemCode, string customerId)
		{
			var dbEntity = await beasContext.QcInspectionPlans.FirstOrDefaultAsync(x => x.ItemCode == itemCode && x.CustomerId == customerId);
			if (dbEntity == null)
			{
				throw new EntityNotFoundException("QC_INSPECTION_PLAN", itemCode, customerId);
			}

			// A null result is treated like an unreferenced plan, so deletion goes on.
			QcInspectionPlanCrossReferenceDto? usage = await GetCrossReferenceAsync(itemCode, customerId);
			if (usage != null && usage.IsReferenced)
			{
				// Carries the key pair and the list of referencing places built by UsedBy.
				throw new EntityInUseException("QC_INSPECTION_PLAN", new object[] { itemCode, customerId }, UsedBy(usage));
			}

			// The child rows must go with the header.
			List<QcInspectionPlanPositionDB> positions = await beasContext.QcInspectionPlanPositions
				.Where(x => x.ItemCode == itemCode && x.CustomerId == customerId)
				.ToListAsync();
			// Each child set is loaded before removal, and all removals are written with the
			// header in the single save below.
			List<QcInspectionPlanSamplingDB> samplings = await beasContext.QcInspectionPlanSamplings
				.Where(x => x.ItemCode == itemCode && x.CustomerId == customerId)
				.ToListAsync();
			List<QcInspectionPlanParallelPlanDB> parallelPlans = await beasContext.QcInspectionPlanParallelPlans
				.Where(x => x.ItemCode == itemCode && x.CustomerId == customerId)
				.ToListAsync();
			beasContext.QcInspectionPlanPositions.RemoveRange(positions);
			beasContext.QcInspectionPlanSamplings.RemoveRange(samplings);
			beasContext.QcInspectionPlanParallelPlans.RemoveRange(parallelPlans);

			beasContext.QcInspectionPlans.Remove(dbEntity);
			await beasContext.SaveChangesAsync();
		}

		/// <summary>
		/// Names the places still pointing at the plan.
		/// </summary>
		private static string[] UsedBy(QcInspectionPlanCrossReferenceDto usage)
		{
			// Adds one fixed tag per non-empty usage list, in a fixed order. Example: item
			// assignments plus open QC orders give ["ITEM", "QC_ORDER"]. The result is empty when
			// nothing is referenced.
			var places = new List<string>();
			if (usage.ItemAssignments.Count > 0)
			{
				places.Add("ITEM");
			}
			if (usage.OperationCatalogs.Count > 0)
			{
				places.Add("OPERATION");
			}
			if (usage.ItemRoutingOperations.Count > 0)
			{
				places.Add("ITEM_ROUTING");
			}
			if (usage.WorkOrderOperations.Count > 0)
			{
				places.Add("WORK_ORDER_OPERATION");
			}
			if (usage.OpenQcOrders.Count > 0)
			{
				places.Add("QC_ORDER");
			}
			if (usage.ParallelPlanUsages.Count > 0)
			{
				places.Add("QC_INSPECTION_PLAN_PARALLEL_PLAN");
			}
			return places.ToArray();
		}

		/// <summary>
		/// Returns null when no plan matches the trimmed keys. The six queries run one after
		/// another because one context cannot run queries at the same time. Five of them match on
		/// the item code alone; only the parallel-plan query also matches the customer id.
		/// </summary>
		public async Task<QcInspectionPlanCrossReferenceDto?> GetCrossReferenceAsync(string itemCode, string customerId)
		{
			string trimmedItemCode = itemCode.Trim();
			string trimmedCustomerId = customerId.Trim();

			// The existence check is made before any usage query runs.
			if (!await beasContext.QcInspectionPlans.AnyAsync(x => x.ItemCode == trimmedItemCode && x.CustomerId == trimmedCustomerId)) return null;

			return new QcInspectionPlanCrossReferenceDto { ItemCode = trimmedItemCode, CustomerId = trimmedCustomerId,
			ItemAssignments = await ItemAssignmentUsages(trimmedItemCode).ToListAsync(),
			OperationCatalogs = await OperationCatalogUsages(trimmedItemCode).ToListAsync(),
			ItemRoutingOperations = await ItemRoutingUsages(trimmedItemCode).ToListAsync(),
			WorkOrderOperations = await WorkOrderOperationUsages(trimmedItemCode).ToListAsync(),
			OpenQcOrders = await OpenQcOrderUsages(trimmedItemCode).ToListAsync(),
			ParallelPlanUsages = await ParallelPlanUsages(trimmedItemCode, trimmedCustomerId).ToListAsync() };
		}

		/// <summary>
		/// Finds QC references whose trimmed InspectionPlanId equals the plan's item code, so
		/// stored values padded with spaces still match.
		/// </summary>
		internal IQueryable<QcInspectionPlanItemAssignmentUsageDto> ItemAssignmentUsages(string trimmedItemCode)
		{
			return beasContext.QcReferences
				.AsNoTracking()
				.Where(x => x.InspectionPlanId != null && x.InspectionPlanId.Trim() == trimmedItemCode)
				.OrderBy(x => x.Number)
				.Select(x => new QcInspectionPlanItemAssignmentUsageDto
				{
					Number = x.Number,
					ItemCode = x.ItemCode == null ? null : x.ItemCode.Trim(),
					ItemName = beasContext.Items
						.Where(item => x.ItemCode != null && item.ItemCode == x.ItemCode.Trim())
						.Max(item => item.ItemName),
					Type = x.Type == null ? null : x.Type.Trim(),
					CardCode = x.CardCode == null ? null : x.CardCode.Trim(),
					WhsCode = x.WhsCode == null ? null : x.WhsCode.Trim(),
					DateFrom = x.DateFrom,
					DateTo = x.DateTo,
					QuantityFrom = x.QuantityFrom,
					QuantityTo = x.QuantityTo,
				});
		}

		/// <summary>
		/// Finds catalog operations whose trimmed QcId names the plan, ordered by operation code.
		/// </summary>
		internal IQueryable<QcInspectionPlanOperationCatalogUsageDto> OperationCatalogUsages(string trimmedItemCode)
		{
			return beasContext.Operations
				.AsNoTracking()
				.Where(x => x.QcId != null && x.QcId.Trim() == trimmedItemCode)
				.OrderBy(x => x.Code)
				.Select(x => new QcInspectionPlanOperationCatalogUsageDto
				{
					Code = x.Code.Trim(),
					Description = x.Description,
					Resource = x.ResourceId,
				});
		}

		/// <summary>
		/// Finds item routing positions whose trimmed QualityControlId names the plan, ordered by
		/// item and then by position.
		/// </summary>
		internal IQueryable<QcInspectionPlanItemRoutingUsageDto> ItemRoutingUsages(string trimmedItemCode)
		{
			return beasContext.ItemRoutings
				.AsNoTracking()
				.Where(x => x.QualityControlId != null && x.QualityControlId.Trim() == trimmedItemCode)
				.OrderBy(x => x.ItemCode)
				.ThenBy(x => x.PositionId)
				.Select(x => new QcInspectionPlanItemRoutingUsageDto
				{
					ItemCode = x.ItemCode.Trim(),
					PositionId = x.PositionId,
					PositionText = x.PositionText,
					Operation = x.OperationCode,
					OperationDescription = x.OperationDescription,
					Resource = x.ResourceCode,
				});
		}

		/// <summary>
		/// Finds work order routing lines that name the plan, closed ones included; Closed is
		/// returned so the caller can tell them apart. Ordered by document, line and position.
		/// </summary>
		internal IQueryable<QcInspectionPlanWorkOrderOperationUsageDto> WorkOrderOperationUsages(string trimmedItemCode)
		{
			return beasContext.WorkOrderRoutings
				.AsNoTracking()
				.Where(x => x.QualityControlId != null && x.QualityControlId.Trim() == trimmedItemCode)
				.OrderBy(x => x.DocEntry)
				.ThenBy(x => x.LineNumber)
				.ThenBy(x => x.PosId)
				.Select(x => new QcInspectionPlanWorkOrderOperationUsageDto
				{
					DocEntry = x.DocEntry,
					LineNumber = x.LineNumber,
					PosId = x.PosId,
					PositionText = x.PositionText,
					Description = x.Description,
					Resource = x.ResourceId,
					Closed = x.Closed,
				});
		}

		/// <summary>
		/// Finds QC orders for the plan's item code. A null ClosedFlag counts as open; rows whose
		/// trimmed flag equals "J" are left out.
		/// </summary>
		internal IQueryable<QcInspectionPlanOpenQcOrderUsageDto> OpenQcOrderUsages(string trimmedItemCode)
		{
			return beasContext.QcOrders
				.AsNoTracking()
				.Where(x => x.InspectionOrder != null && x.InspectionOrder.Trim() == trimmedItemCode && (x.ClosedFlag == null || x.ClosedFlag.Trim() != "J"))
				.OrderBy(x => x.ChargeId)
				.ThenBy(x => x.DocumentNumber)
				.Select(x => new QcInspectionPlanOpenQcOrderUsageDto
				{
					ChargeId = x.ChargeId.Trim(),
					DocumentNumber = x.DocumentNumber,
					DocEntry = x.DocEntry,
					ItemCode = x.ItemCode.Trim(),
					Description = x.Description,
				});
		}

		/// <summary>
		/// Finds parallel-plan rows in which this plan is the sub plan, matching on both trimmed
		/// keys. The result lists the owning plans' keys, not this plan's.
		/// </summary>
		internal IQueryable<QcInspectionPlanParallelPlanUsageDto> ParallelPlanUsages(string trimmedItemCode, string trimmedCustomerId)
		{
			return beasContext.QcInspectionPlanParallelPlans
				.AsNoTracking()
				.Where(x => x.SubItemCode.Trim() == trimmedItemCode && x.SubCustomerId.Trim() == trimmedCustomerId)
				.OrderBy(x => x.ItemCode)
				.ThenBy(x => x.CustomerId)
				.Select(x => new QcInspectionPlanParallelPlanUsageDto
				{
					ItemCode = x.ItemCode.Trim(),
					CustomerId = x.CustomerId.Trim(),
					Description = x.Description,
					CardCode = x.CardCode,
					RuleId = x.RuleId,
					FromDate = x.FromDate,
					ToDate = x.ToDate,
				});
		}
	}
}
