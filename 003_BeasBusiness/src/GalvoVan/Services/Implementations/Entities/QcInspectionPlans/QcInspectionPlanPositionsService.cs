/*
 * Keeps the numbered check positions of a QC inspection plan, keyed by item code, customer id and
 * position id. Create and update both pass the incoming DTO through ValidateAndNormalizeAsync,
 * which rewrites some of its fields in place before every field is copied onto the entity, so the
 * stored values are the normalized ones. Create requires the parent plan and takes the next
 * position id. RenumberAsync rewrites position texts and sort ids in sort order and leaves
 * position ids alone. Writes are saved at once and answered by mapping the saved entity in memory,
 * not by a new query.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.QcInspectionPlan;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Implementations.Entities.QcTemplates;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using static BeasBusiness.Mappings.Entities.QcInspectionPlan.QcInspectionPlanPositionMapper;

namespace BeasBusiness.Services.Implementations.Entities.QcInspectionPlans;

public partial class QcInspectionPlanPositionsService : IQcInspectionPlanPositionsRepository
{
    /// <summary>
    /// A no-tracking projection through the mapper expression, used for reads only; the writes
    /// below load their own tracked entities.
    /// </summary>
    public IQueryable<global::BeasBusiness.Models.QcInspectionPlan.QcInspectionPlanPositionDto> Get() => beasContext.QcInspectionPlanPositions.AsNoTracking().Select(global::BeasBusiness.Mappings.Entities.QcInspectionPlan.QcInspectionPlanPositionMapper.FromDbToDto);
    private const string TypeMeasurement = "";
    /// <summary>
    /// Compared with the normalized type; a position of this type always ends up with Relevant set
    /// to "N".
    /// </summary>
    private const string TypeText = "T";

    private readonly BeasDbContext beasContext;

    public QcInspectionPlanPositionsService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }

    public Task<QcInspectionPlanPositionDto?> GetByKeyAsync(string itemCode, string customerId, int positionId)
    {
        // Exact match on all three key parts; null when the position does not exist.
        return Get().FirstOrDefaultAsync(x =>
            x.ItemCode == itemCode && x.CustomerId == customerId && x.PositionId == positionId);
    }

    public async Task<QcInspectionPlanPositionDto> CreateAsync(
        QcInspectionPlanPositionDto dto, string currentUser)
    {
        string itemCode = dto.ItemCode.Trim();
        string customerId = dto.CustomerId.Trim();

        // The parent plan is looked up by the trimmed codes, compared exactly with the stored
        // columns.
        if (!await beasContext.QcInspectionPlans.AnyAsync(x =>
            x.ItemCode == itemCode && x.CustomerId == customerId))
        {
            throw new EntityNotFoundException("QC_INSPECTION_PLAN", itemCode, customerId);
        }

        await ValidateAndNormalizeAsync(dto);

        // The next id is the plan's highest position id plus one, with the null from an empty plan
        // turned into 0. Ids 1, 2 and 5 give 6, and no positions give 1. Gaps left by deletes are
        // not reused.
        int positionId = await beasContext.QcInspectionPlanPositions
            .Where(x => x.ItemCode == itemCode && x.CustomerId == customerId)
            .MaxAsync(x => (int?)x.PositionId) ?? 0;

        var now = DateTime.Now;
        var dbEntity = new QcInspectionPlanPositionDB
        {
            ItemCode = itemCode,
            CustomerId = customerId,
            PositionId = positionId + 1,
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

        // Maps the entity just saved with the compiled mapper instead of reading it back, so the
        // result holds the normalized input plus the keys and stamps set here.
        return ExpressionCompileCache.CompileCached(FromDbToDto)(dbEntity);
    }

    public async Task<QcInspectionPlanPositionDto> UpdateAsync(string itemCode, string customerId,
        int positionId, QcInspectionPlanPositionDto dto, string currentUser)
    {
        // A tracked lookup by exact key. The key and the created stamps stay as they are, and
        // every other field is overwritten from the DTO, nulls included, so the caller must send
        // the whole position.
        var dbEntity = await beasContext.QcInspectionPlanPositions
            .FirstOrDefaultAsync(x => x.ItemCode == itemCode && x.CustomerId == customerId && x.PositionId == positionId)
            ?? throw new EntityNotFoundException("QC_INSPECTION_PLAN_POSITION", itemCode, customerId, positionId);

        await ValidateAndNormalizeAsync(dto);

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

        dbEntity.ModifiedTimestamp = DateTime.Now;
        dbEntity.ModifiedUser = currentUser;

        await beasContext.SaveChangesAsync();

        return ExpressionCompileCache.CompileCached(FromDbToDto)(dbEntity);
    }

    public async Task DeleteAsync(string itemCode, string customerId, int positionId)
    {
        // Deleting does not renumber the remaining positions; that is left to RenumberAsync.
        var dbEntity = await beasContext.QcInspectionPlanPositions
            .FirstOrDefaultAsync(x => x.ItemCode == itemCode && x.CustomerId == customerId && x.PositionId == positionId)
            ?? throw new EntityNotFoundException("QC_INSPECTION_PLAN_POSITION", itemCode, customerId, positionId);

        beasContext.QcInspectionPlanPositions.Remove(dbEntity);
        await beasContext.SaveChangesAsync();
    }

    public async Task RenumberAsync(string itemCode, string customerId, string currentUser)
    {
        // Ordered by sort id, with position id breaking ties. For sort ids 5, 5, 9 on position ids
        // 4, 2, 1 the order is 2, 4, 1, and these get the texts "10", "20", "30" and the sort ids
        // 1, 2, 3. Position ids never change.
        var positions = await beasContext.QcInspectionPlanPositions
            .Where(x => x.ItemCode == itemCode && x.CustomerId == customerId)
            .OrderBy(x => x.SortId).ThenBy(x => x.PositionId)
            .ToListAsync();

        var now = DateTime.Now;
        for (int i = 0; i < positions.Count; i++)
        {
            var position = positions[i];
            string positionText = ((i + 1) * 10).ToString();
            int sortId = i + 1;

            // Leaves the ones already in order untouched, so the audit stamp stays meaningful.
            if (position.PositionText == positionText && position.SortId == sortId)
            {
                continue;
            }

            position.PositionText = positionText;
            position.SortId = sortId;
            position.ModifiedTimestamp = now;
            position.ModifiedUser = currentUser;
        }

        // One save covers all changed rows; with no positions, or none changed, nothing is
        // written.
        await beasContext.SaveChangesAsync();
    }

    private async Task ValidateAndNormalizeAsync(QcInspectionPlanPositionDto dto)
    {
        // The type is normalized first and written back, because the limit checks and the text and
        // "L" rules below all read the normalized value.
        string type = QcTemplateFieldRules.NormalizeType(dto.Type);
        dto.Type = type;

        dto.Relevant = QcTemplateFieldRules.NormalizeFlag(dto.Relevant, nameof(QcInspectionPlanPositionDto.Relevant));

        dto.Description = QcTemplateFieldRules.DesktopLineBreaks(dto.Description);
        dto.QcPickList = QcTemplateFieldRules.DesktopLineBreaks(dto.QcPickList);

        // Runs before the limit checks, so a missing or unknown quality standard is reported
        // first.
        await EnsureQcOrderExistsAsync(dto.QualityStandardId);

        QcTemplateFieldRules.EnsureLimitsFitType(
            type, dto.MinValue, dto.TargetValue, dto.MaxValue, dto.UnitOfMeasure);

        // Comes after NormalizeFlag, so for a text position any Relevant value the caller sent is
        // replaced by "N".
        if (type == TypeText)
        {
            dto.Relevant = "N";
        }

        if (type == "L")
        {
            dto.ManualRelease = 1;
        }

        // Runs last, after the type-specific overrides above, on the DTO's minimum, target and
        // maximum.
        QcTemplateFieldRules.EnsureTargetWithinLimits(dto.MinValue, dto.TargetValue, dto.MaxValue);
    }

    private async Task EnsureQcOrderExistsAsync(string qualityStandardId)
    {
        // Null, empty or whitespace-only ids are refused as missing before any query runs.
        if (string.IsNullOrWhiteSpace(qualityStandardId))
        {
            throw FieldValidationException.Required(nameof(QcInspectionPlanPositionDto.QualityStandardId));
        }

        // Only the lookup uses the trimmed id; the DTO keeps the value as sent, so any padding is
        // stored.
        string trimmed = qualityStandardId.Trim();
        if (!await beasContext.QcTemplates.AnyAsync(x => x.Code == trimmed))
        {
            throw FieldValidationException.ReferenceNotFound(
                nameof(QcInspectionPlanPositionDto.QualityStandardId), "QC_TEMPLATE", trimmed);
        }
    }
}
