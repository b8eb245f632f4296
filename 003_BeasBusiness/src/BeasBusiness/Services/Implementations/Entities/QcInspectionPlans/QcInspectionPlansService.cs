/*
 * Creates, reads, updates and deletes inspection plans keyed by item code plus customer id, and
 * lists where a plan is used elsewhere. All methods share one injected database context. The write
 * methods load or build a tracked entity, save it, then re-read the result through the Get()
 * projection so callers always receive the mapped dto. CreateAsync and UpdateAsync run
 * ValidateReleaseSettings before touching the database, so an invalid combination throws
 * ValidationException with nothing saved. GetCrossReferenceAsync only reads, without tracking, and
 * returns null when the plan is absent.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.Item.ItemRouting;
using BeasBusiness.Models.QcInspectionPlan;
using BeasBusiness.Models.QcOrder;
using BeasBusiness.Models.QcReference;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Services.Implementations.Entities.QcInspectionPlans
{
	/// <summary>
	/// Service implementation for QcInspectionPlan entity CRUD operations.
	/// </summary>
	public partial class QcInspectionPlansService : IQcInspectionPlansRepository
	{
		/// <summary>
		/// The one context used by every method; the entity loaded in UpdateAsync stays tracked by
		/// it, which is why assigning properties and then calling SaveChangesAsync is enough to
		/// persist the change.
		/// </summary>
		private readonly BeasDbContext beasContext;
		public QcInspectionPlansService(BeasDbContext beasContext)
		{
			this.beasContext = beasContext;
		}

		/// <summary>
		/// Retrieves an inspection plan by its composite business key.
		/// </summary>
		public Task<QcInspectionPlanDto?> GetByKeyAsync(string itemCode, string customerId)
		{
			// Keys are compared exactly as passed, with no trimming, and a missing plan yields
			// null rather than an exception; the query runs over the Get() projection, so the
			// result is already a dto.
			return Get().FirstOrDefaultAsync(x => x.ItemCode == itemCode && x.CustomerId == customerId);
		}

		/// <summary>
		/// Validates the release settings of an inspection plan dto:
		/// - a mandatory valuation cannot be combined with an automatic release,
		/// - an electronic signature requires the release mode 'Manually only if OK'.
		/// </summary>
		private static void ValidateReleaseSettings(QcInspectionPlanDto dto)
		{
			// a mandatory valuation is incompatible with an automatic release
			if (dto.MeasuringEvaluationMandatory.GetValueOrDefault() == QcEvaluationMandatoryMode.MandatorySelection)
			{
				// GetValueOrDefault turns a null setting into the enum's default value, so a null
				// release mode is judged as that default. Example: MeasuringEvaluationMandatory =
				// MandatorySelection with MeasuringRelease = Automatic throws here, before any
				// signature check runs.
				if (dto.MeasuringRelease.GetValueOrDefault() == QcReleaseMode.Automatic)
				{
					throw new ValidationException("Sample release: a mandatory valuation cannot be combined with an automatic release — use 'Manually only if OK'.");
				}
			}
			// The QC-order pair follows the same rule independently of the sample pair, so either
			// one can fail on its own.
			if (dto.OrderEvaluationMandatory.GetValueOrDefault() == QcEvaluationMandatoryMode.MandatorySelection)
			{
				if (dto.OrderRelease.GetValueOrDefault() == QcReleaseMode.Automatic)
				{
					throw new ValidationException("QC-order release: a mandatory valuation cannot be combined with an automatic release — use 'Manually only if OK'.");
				}
			}

			// an electronic signature is only possible for the manual release mode
			if (dto.MeasuringESignature.GetValueOrDefault() > 0)
			{
				// Any positive signature value counts as enabled, while null or zero skips the
				// check. Because the valuation checks ran first, a dto breaking both rules reports
				// only the valuation message.
				if (dto.MeasuringRelease.GetValueOrDefault() != QcReleaseMode.ManuallyOnlyIfOk)
				{
					throw new ValidationException("Sample release: the electronic signature requires the release mode 'Manually only if OK'.");
				}
			}
			if (dto.OrderESignature.GetValueOrDefault() > 0)
			{
				if (dto.OrderRelease.GetValueOrDefault() != QcReleaseMode.ManuallyOnlyIfOk)
				{
					throw new ValidationException("QC-order release: the electronic signature requires the release mode 'Manually only if OK'.");
				}
			}
		}

		/// <summary>
		/// Creates new inspection plan.
		/// </summary>
		public async Task<QcInspectionPlanDto> CreateAsync(QcInspectionPlanDto dto, string currentUser)
		{
			// Validation comes first so an invalid dto fails before any query or insert.
			ValidateReleaseSettings(dto);

			// Keys are trimmed before the duplicate check and the insert, so " A100 " and "A100"
			// count as the same plan; a null ItemCode or CustomerId throws NullReferenceException
			// here.
			string trimmedItemCode = dto.ItemCode.Trim();
			string trimmedCustomerId = dto.CustomerId.Trim();

			// enforce uniqueness
			if (await beasContext.QcInspectionPlans.AnyAsync(x => x.ItemCode == trimmedItemCode && x.CustomerId == trimmedCustomerId))
			{
				throw new InvalidOperationException($"QC Inspection Plan for item '{trimmedItemCode}' already exists.");
			}

			// One timestamp fills both the created and modified fields, so a fresh plan shows
			// identical values; DateTime.Now is local server time.
			DateTime now = DateTime.Now;

			// Every field is copied from the dto except the release status and its user, name and
			// date, which are forced to unreleased whatever the dto carries.
			QcInspectionPlanDB entityDb = new QcInspectionPlanDB
			{
				ItemCode = trimmedItemCode,
				CustomerId = trimmedCustomerId,
				ValidFrom = dto.ValidFrom,
				ValidTo = dto.ValidTo,
				MeasurementEveryPcs = dto.MeasurementEveryPcs,
				MeasurementEveryMin = dto.MeasurementEveryMin,
				Info = dto.Info,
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
				// note: the released status is never set on creation — a plan must start unreleased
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
				UDF1 = dto.UDF1,
				UDF2 = dto.UDF2,
				UDF3 = dto.UDF3,
				UDF4 = dto.UDF4,
				UDF5 = dto.UDF5,
				UDF6 = dto.UDF6,
				UDF7 = dto.UDF7,
				UDF8 = dto.UDF8,
				UDF9 = dto.UDF9,
				UDF10 = dto.UDF10,
				UDF11 = dto.UDF11,
				UDF12 = dto.UDF12,
				UDF13 = dto.UDF13,
				UDF14 = dto.UDF14,
				UDF15 = dto.UDF15,
				CreatedTimestamp = now,
				CreatedUser = currentUser,
				ModifiedTimestamp = now,
				ModifiedUser = currentUser
			};

			beasContext.QcInspectionPlans.Add(entityDb);
			// The row is written here. The following read uses FirstAsync, which throws
			// InvalidOperationException if the plan cannot be found by its trimmed keys.
			await beasContext.SaveChangesAsync();

			// return mapped dto
			return await Get().FirstAsync(x => x.ItemCode == trimmedItemCode && x.CustomerId == trimmedCustomerId);
		}

		/// <summary>
		/// Updates existing inspection plan.
		/// </summary>
		public async Task<QcInspectionPlanDto> UpdateAsync(string itemCode, string customerId, QcInspectionPlanDto dto, string currentUser)
		{
			// The same release rules as on creation, checked before the plan is loaded.
			ValidateReleaseSettings(dto);

			// The lookup uses the keys as passed, without trimming, and the entity is tracked so
			// that the assignments below are detected on save.
			QcInspectionPlanDB dbEntity = await beasContext.QcInspectionPlans
				.FirstOrDefaultAsync(x => x.ItemCode == itemCode && x.CustomerId == customerId);

			if (dbEntity == null)
			{
				throw new KeyNotFoundException($"QC Inspection Plan with ItemCode '{itemCode}' and CustomerId '{customerId}' not found.");
			}

			// map dto to entity
			dbEntity.ValidFrom = dto.ValidFrom;
			dbEntity.ValidTo = dto.ValidTo;
			dbEntity.MeasurementEveryPcs = dto.MeasurementEveryPcs;
			dbEntity.MeasurementEveryMin = dto.MeasurementEveryMin;
			dbEntity.Info = dto.Info;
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
			// Unlike creation, the release status, user, name and date are taken from the dto, so
			// an update can release or unrelease a plan. ItemCode, CustomerId and the created
			// audit fields are never changed.
			dbEntity.QcReleased = dto.QcReleased;
			dbEntity.QcReleasedFromUser = dto.QcReleasedFromUser;
			dbEntity.QcReleasedFromUserName = dto.QcReleasedFromUserName;
			dbEntity.QcReleasedDate = dto.QcReleasedDate;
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
			dbEntity.UDF1 = dto.UDF1;
			dbEntity.UDF2 = dto.UDF2;
			dbEntity.UDF3 = dto.UDF3;
			dbEntity.UDF4 = dto.UDF4;
			dbEntity.UDF5 = dto.UDF5;
			dbEntity.UDF6 = dto.UDF6;
			dbEntity.UDF7 = dto.UDF7;
			dbEntity.UDF8 = dto.UDF8;
			dbEntity.UDF9 = dto.UDF9;
			dbEntity.UDF10 = dto.UDF10;
			dbEntity.UDF11 = dto.UDF11;
			dbEntity.UDF12 = dto.UDF12;
			dbEntity.UDF13 = dto.UDF13;
			dbEntity.UDF14 = dto.UDF14;
			dbEntity.UDF15 = dto.UDF15;

			// Only the modified audit fields are refreshed; CreatedTimestamp and CreatedUser keep
			// their original values.
			dbEntity.ModifiedTimestamp = DateTime.Now;
			dbEntity.ModifiedUser = currentUser;

			// One save writes all changed columns; the re-read through Get() then returns the
			// mapped dto for the same untrimmed keys.
			await beasContext.SaveChangesAsync();

			// return mapped dto
			return await Get().FirstAsync(x => x.ItemCode == itemCode && x.CustomerId == customerId);
		}

		/// <summary>
		/// Deletes inspection plan.
		/// </summary>
		public async Task DeleteAsync(string itemCode, string customerId)
		{
			// A missing plan throws KeyNotFoundException, just as in UpdateAsync.
			QcInspectionPlanDB dbEntity = await beasContext.QcInspectionPlans
				.FirstOrDefaultAsync(x => x.ItemCode == itemCode && x.CustomerId == customerId);

			if (dbEntity == null)
			{
				throw new KeyNotFoundException($"QC Inspection Plan with ItemCode '{itemCode}' and CustomerId '{customerId}' not found.");
			}

			// delete related positions first
			var positions = await beasContext.QcInspectionPlanPositions
				.Where(x => x.ItemCode == itemCode && x.CustomerId == customerId)
				.ToListAsync();
			// Positions sharing the plan's keys are staged for removal before the plan itself.
			// Nothing is deleted until the single SaveChangesAsync below, which writes both
			// removals in one call.
			beasContext.QcInspectionPlanPositions.RemoveRange(positions);

			beasContext.QcInspectionPlans.Remove(dbEntity);
			await beasContext.SaveChangesAsync();
		}

		#region usage references

		/// <summary>
		/// Retrieves every place that references an inspection plan: item assignments,
		/// item routing operations, work order operations, open QC orders and parallel
		/// plans. Stored keys are compared after trimming. Returns null when the plan
		/// does not exist.
		/// </summary>
		public async Task<QcInspectionPlanCrossReferenceDto?> GetCrossReferenceAsync(string itemCode, string customerId)
		{
			// Unlike the other methods, this one trims its arguments and echoes them back trimmed
			// in the result.
			var trimmedItemCode = itemCode.Trim();
			var trimmedCustomerId = customerId.Trim();

			var exists = await beasContext.QcInspectionPlans
				.AnyAsync(x => x.ItemCode == trimmedItemCode && x.CustomerId == trimmedCustomerId);

			if (!exists)
			{
				// Null signals an unknown plan, and the usage queries below never run for it.
				return null;
			}

			// Item assignments, routing operations, work order operations and QC orders match on
			// the item code alone; customerId narrows only the parallel plan query. The null test
			// before Trim keeps rows without a plan id out of the result. AsNoTracking is used
			// because these rows are only projected into dtos.
			var itemAssignments = await beasContext.QcReferences.AsNoTracking()
				.Where(x => x.InspectionPlanId != null && x.InspectionPlanId.Trim() == trimmedItemCode)
				.OrderBy(x => x.Number)
				.Select(x => new QcInspectionPlanItemAssignmentUsageDto
				{
					Number = x.Number,
					ItemCode = x.ItemCode == null ? null : x.ItemCode.Trim(),
					Type = x.Type == null ? null : x.Type.Trim(),
					CardCode = x.CardCode == null ? null : x.CardCode.Trim(),
					WhsCode = x.WhsCode == null ? null : x.WhsCode.Trim(),
					DateFrom = x.DateFrom,
					DateTo = x.DateTo,
					QuantityFrom = x.QuantityFrom,
					QuantityTo = x.QuantityTo,
				})
				.ToListAsync();

			// Routing lines are ordered by item and then position, so the list comes back in a
			// stable order.
			var itemRoutingOperations = await beasContext.ItemRoutings.AsNoTracking()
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
				})
				.ToListAsync();

			// Closed operations are included too; their Closed flag is passed through for the
			// caller.
			var workOrderOperations = await beasContext.WorkOrderRoutings.AsNoTracking()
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
				})
				.ToListAsync();

			// An order counts as open when its closed flag is null or, after trimming, is anything
			// other than "J"; no other status is checked.
			var openQcOrders = await beasContext.QcOrders.AsNoTracking()
				.Where(x =>
					x.InspectionOrder != null &&
					x.InspectionOrder.Trim() == trimmedItemCode &&
					(x.ClosedFlag == null || x.ClosedFlag.Trim() != "J"))
				.OrderBy(x => x.ChargeId)
				.ThenBy(x => x.DocumentNumber)
				.Select(x => new QcInspectionPlanOpenQcOrderUsageDto
				{
					ChargeId = x.ChargeId.Trim(),
					DocumentNumber = x.DocumentNumber,
					DocEntry = x.DocEntry,
					ItemCode = x.ItemCode.Trim(),
					Description = x.Description,
				})
				.ToListAsync();

			// Here the plan is found where another plan names it as a sub-plan. Both sub keys must
			// match after trimming, and the ItemCode and CustomerId returned belong to the plans
			// that list it.
			var parallelPlanUsages = await beasContext.QcInspectionPlanParallelPlans.AsNoTracking()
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
				})
				.ToListAsync();

			// The five queries are awaited one after another because a single DbContext does not
			// allow concurrent operations. Each list is empty, never null, when nothing references
			// the plan.
			return new QcInspectionPlanCrossReferenceDto()
			{
				ItemCode = trimmedItemCode,
				CustomerId = trimmedCustomerId,
				ItemAssignments = itemAssignments,
				ItemRoutingOperations = itemRoutingOperations,
				WorkOrderOperations = workOrderOperations,
				OpenQcOrders = openQcOrders,
				ParallelPlanUsages = parallelPlanUsages,
			};
		}

		#endregion
	}
}
