/*
 * Creates, updates, deletes and renumbers the positions of a QC inspection plan, each keyed by
 * item code, customer id and a position number. Create and update pass the DTO through
 * ValidateAndNormalize, which checks Type, Relevant and the value fields against the type and
 * writes the trimmed Type back into the DTO before its fields are copied to the entity. Create
 * first requires the parent plan to exist and assigns the next position number after the plan's
 * highest. RenumberAsync rewrites position text and sort order from the current sort order and
 * leaves the position numbers as they are.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.QcInspectionPlan;
using BeasBusiness.Models.QcInspectionPlan;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Services.Implementations.Entities.QcInspectionPlans
{
    public partial class QcInspectionPlanPositionsService : IQcInspectionPlanPositionsRepository
    {
        /// <summary>
        /// Allowed Type codes; any other value, after trimming, makes ValidateAndNormalize throw.
        /// </summary>
        private const string TypeMeasurement = "";
        private const string TypeAttribute = "L";
        private const string TypeText = "T";

        private readonly BeasDbContext beasContext;

        public QcInspectionPlanPositionsService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }

        public Task<QcInspectionPlanPositionDto?> GetByKeyAsync(string itemCode, string customerId, int positionId)
        {
            // Exact comparison on all three key parts; returns null when nothing matches.
            return Get().FirstOrDefaultAsync(x =>
                x.ItemCode == itemCode && x.CustomerId == customerId && x.PositionId == positionId);
        }

        public async Task<QcInspectionPlanPositionDto> CreateAsync(
            QcInspectionPlanPositionDto dto, string currentUser)
        {
            // The trimmed keys feed the parent check, the numbering and the stored row; the
            // queries compare them to the stored columns without trimming.
            var itemCode = dto.ItemCode.Trim();
            var customerId = dto.CustomerId.Trim();

            // The parent check comes first, so a missing plan yields KeyNotFoundException even
            // when the DTO is also invalid.
            var planExists = await beasContext.QcInspectionPlans.AnyAsync(x =>
                x.ItemCode == itemCode && x.CustomerId == customerId);
            if (!planExists)
            {
                throw new KeyNotFoundException(
                    $"QC Inspection Plan with ItemCode '{itemCode}' and CustomerId '{customerId}' not found.");
            }

            // Must run before the entity is built, since it replaces dto.Type with its trimmed
            // form and may overwrite dto.Relevant.
            ValidateAndNormalize(dto);

            // Highest PositionId of the plan plus one: positions 1, 2 and 5 give 6. The int? cast
            // makes MaxAsync return null rather than throw when the plan has no positions, and
            // GetValueOrDefault turns that into 0, giving 1. Gaps left below the highest number
            // are never filled.
            var nextPositionId = (await beasContext.QcInspectionPlanPositions
                .Where(x => x.ItemCode == itemCode && x.CustomerId == customerId)
                .MaxAsync(x => (int?)x.PositionId)).GetValueOrDefault() + 1;

            var now = DateTime.Now;
            var dbEntity = new QcInspectionPlanPositionDB
            {
                ItemCode = itemCode,
                CustomerId = customerId,
                PositionId = nextPositionId,
                PositionText = dto.PositionText,
                SortId = dto.SortId,
                QualityStandardId = dto.QualityStandardId,
                Description = dto.Description,
                Type = dto.Type,
                TargetValue = dto.TargetValue,
                UnitOfMeasure = dto.UnitOfMeasure,
                MinValue = dto.MinValue,
                MaxValue = dto.MaxValue,
                Relevant = dto.Relevant,
                PrintFlag = dto.PrintFlag,
                ToolId = dto.ToolId,
                GroupId = dto.GroupId,
                Bitmap = dto.Bitmap,
                ColorId = dto.ColorId,
                ManualRelease = dto.ManualRelease,
                ReleaseAutomatic = dto.ReleaseAutomatic,
                QcPickList = dto.QcPickList,
                Condition = dto.Condition,
                RuleId = dto.RuleId,
                CardCode = dto.CardCode,
                OnlyAllPoReceipt = dto.OnlyAllPoReceipt,
                OnlyAllMeasuredPosition = dto.OnlyAllMeasuredPosition,
                AllwaysAfterError = dto.AllwaysAfterError,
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
                Script = dto.Script,
                CreatedTimestamp = now,
                CreatedUser = currentUser,
                ModifiedTimestamp = now,
                ModifiedUser = currentUser,
            };

            beasContext.QcInspectionPlanPositions.Add(dbEntity);
            await beasContext.SaveChangesAsync();

            // The returned DTO carries the PositionId assigned above.
            return QcInspectionPlanPositionMapper.FromDbToDto.Compile()(dbEntity);
        }

        public async Task<QcInspectionPlanPositionDto> UpdateAsync(
            string itemCode, string customerId, int positionId,
            QcInspectionPlanPositionDto dto, string currentUser)
        {
            // Key values are used as passed, without trimming; an update never changes the plan
            // keys or the position number.
            var dbEntity = await beasContext.QcInspectionPlanPositions.FirstOrDefaultAsync(x =>
                x.ItemCode == itemCode && x.CustomerId == customerId && x.PositionId == positionId)
                ?? throw new KeyNotFoundException(
                    $"QC Inspection Plan Position '{positionId}' for ItemCode '{itemCode}' and CustomerId '{customerId}' not found.");

            // Runs after the lookup, so an unknown key reports not found before any field error.
            ValidateAndNormalize(dto);

            dbEntity.PositionText = dto.PositionText;
            dbEntity.SortId = dto.SortId;
            dbEntity.QualityStandardId = dto.QualityStandardId;
            dbEntity.Description = dto.Description;
            dbEntity.Type = dto.Type;
            dbEntity.TargetValue = dto.TargetValue;
            dbEntity.UnitOfMeasure = dto.UnitOfMeasure;
            dbEntity.MinValue = dto.MinValue;
            dbEntity.MaxValue = dto.MaxValue;
            dbEntity.Relevant = dto.Relevant;
            dbEntity.PrintFlag = dto.PrintFlag;
            dbEntity.ToolId = dto.ToolId;
            dbEntity.GroupId = dto.GroupId;
            dbEntity.Bitmap = dto.Bitmap;
            dbEntity.ColorId = dto.ColorId;
            dbEntity.ManualRelease = dto.ManualRelease;
            dbEntity.ReleaseAutomatic = dto.ReleaseAutomatic;
            dbEntity.QcPickList = dto.QcPickList;
            dbEntity.Condition = dto.Condition;
            dbEntity.RuleId = dto.RuleId;
            dbEntity.CardCode = dto.CardCode;
            dbEntity.OnlyAllPoReceipt = dto.OnlyAllPoReceipt;
            dbEntity.OnlyAllMeasuredPosition = dto.OnlyAllMeasuredPosition;
            dbEntity.AllwaysAfterError = dto.AllwaysAfterError;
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
            dbEntity.Script = dto.Script;
            // The created stamp and user are left as they were.
            dbEntity.ModifiedTimestamp = DateTime.Now;
            dbEntity.ModifiedUser = currentUser;

            await beasContext.SaveChangesAsync();

            return QcInspectionPlanPositionMapper.FromDbToDto.Compile()(dbEntity);
        }

        public async Task DeleteAsync(string itemCode, string customerId, int positionId)
        {
            var dbEntity = await beasContext.QcInspectionPlanPositions.FirstOrDefaultAsync(x =>
                x.ItemCode == itemCode && x.CustomerId == customerId && x.PositionId == positionId)
                ?? throw new KeyNotFoundException(
                    $"QC Inspection Plan Position '{positionId}' for ItemCode '{itemCode}' and CustomerId '{customerId}' not found.");

            // The freed PositionId stays unused unless it was the highest; RenumberAsync does not
            // close gaps, since it only rewrites PositionText and SortId.
            beasContext.QcInspectionPlanPositions.Remove(dbEntity);
            await beasContext.SaveChangesAsync();
        }

        public async Task RenumberAsync(string itemCode, string customerId, string currentUser)
        {
            // Ties in SortId are broken by PositionId, so repeated calls produce the same order.
            var positions = await beasContext.QcInspectionPlanPositions
                .Where(x => x.ItemCode == itemCode && x.CustomerId == customerId)
                .OrderBy(x => x.SortId)
                .ThenBy(x => x.PositionId)
                .ToListAsync();

            var now = DateTime.Now;
            for (var i = 0; i < positions.Count; i++)
            {
                var position = positions[i];
                // The third position in order (i = 2) gets text '30' and sort 3.
                var displayNumber = (i + 1) * 10;
                var expectedText = displayNumber.ToString();
                var expectedSort = i + 1;

                // Rows already numbered correctly are skipped, so their modified stamp and user
                // stay unchanged.
                if (position.PositionText == expectedText && position.SortId == expectedSort)
                {
                    continue;
                }

                position.PositionText = expectedText;
                position.SortId = expectedSort;
                position.ModifiedTimestamp = now;
                position.ModifiedUser = currentUser;
            }

            // A single save covers all changed rows; with no positions or no changes nothing is
            // written.
            await beasContext.SaveChangesAsync();
        }

        private static void ValidateAndNormalize(QcInspectionPlanPositionDto dto)
        {
            // A null Type counts as blank, and the trimmed value is written back to the DTO, so '
            // L ' is stored as 'L'.
            var type = (dto.Type ?? "").Trim();
            if (type != TypeMeasurement && type != TypeAttribute && type != TypeText)
            {
                throw new ValidationException(
                    $"Type of input '{type}' is invalid — allowed: blank (measurement), '{TypeAttribute}' (attribute) or '{TypeText}' (text).");
            }
            dto.Type = type;

            // Trimmed only for this check; the DTO keeps its original value unless the position is
            // text.
            var relevant = (dto.Relevant ?? "").Trim();
            if (relevant != "" && relevant != "J" && relevant != "N")
            {
                throw new ValidationException("Relevant must be 'J' or 'N'.");
            }

            // Text positions take no numeric limits and are always stored with Relevant set to
            // 'N', whatever was sent.
            if (type == TypeText)
            {
                if (dto.TargetValue.HasValue || dto.MinValue.HasValue || dto.MaxValue.HasValue)
                {
                    throw new ValidationException("Target, minimum and maximum values do not apply to text positions.");
                }
                dto.Relevant = "N";
            }

            // A measurement position with a target value needs a unit, while min and max alone do
            // not; attribute positions skip this rule.
            if (type == TypeMeasurement && dto.TargetValue.HasValue
                && string.IsNullOrWhiteSpace(dto.UnitOfMeasure))
            {
                throw new ValidationException("Unit of measure is required when a target value is set.");
            }
        }
    }
}
