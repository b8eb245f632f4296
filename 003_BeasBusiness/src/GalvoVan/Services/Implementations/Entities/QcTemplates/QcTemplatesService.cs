/*
 * Reads, creates, updates and deletes QC template rows, projecting each row together with its
 * optional QC group into a DTO. Create and update run in the same order: the group check, then
 * ApplyFieldRules to normalize the incoming DTO in place, then lookups for unit, tool, business
 * partner and item rule, then the write. Both end by reading the row back through Get, so the
 * caller receives the mapped DTO with the group join applied. Update re-checks a reference only
 * when its trimmed code differs from the stored one.
 */
using LinqKit;
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.QcTemplate;
using BeasBusiness.Models.QcInspectionPlan;
using BeasBusiness.Models.QcTemplate;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Implementations.Entities.QcGroups;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.QcTemplates;

public partial class QcTemplatesService(BeasDbContext beasContext) : IQcTemplatesRepository
{
    /// <summary>
    /// The group join is a left outer join, so a template whose GroupId matches no group still
    /// appears and the mapper receives null for grp. AsExpandable lets LinqKit inline the mapper's
    /// Invoke into the query so it translates to SQL.
    /// </summary>
    public IQueryable<QcTemplateDto> Get() => from t in beasContext.QcTemplates.AsNoTracking().AsExpandable() join g in beasContext.QcGroups.AsNoTracking() on t.GroupId equals g.Code into groups from grp in groups.DefaultIfEmpty() select QcTemplateMapper.FromDbToDto.Invoke(t, grp);
    /// <summary>
    /// Matches the code exactly as given and returns null when no template has it.
    /// </summary>
    public Task<QcTemplateDto?> GetByKeyAsync(string code)
    {
        return Get().FirstOrDefaultAsync(x => x.Code == code);
    }

    // Distinct trimmed rule values persisted across all item QC links.
    public async Task<List<string>> GetRuleValuesAsync()
    {
        // Null and empty rule ids are filtered, and duplicates removed, in the database. Trimming
        // happens only afterwards in memory.
        var distinctRuleIds = await beasContext.QcInspectionPlanPositions
            .AsNoTracking()
            .Where(p => p.RuleId != null && p.RuleId != "")
            .Select(p => p.RuleId!)
            .Distinct()
            .ToListAsync();

        // A second Distinct is needed after trimming. For example, "A ", "A" and " " become "A",
        // "A" and "", and the result is ["A"]. The distinct step is ordinal but the sort ignores
        // case, so "a" and "A" both stay and sit next to each other.
        return distinctRuleIds
            .Select(r => r.Trim())
            .Where(r => r != "")
            .Distinct(StringComparer.Ordinal)
            .OrderBy(r => r, StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    public async Task<QcTemplateDto> CreateAsync(QcTemplateDto dto, string currentUser)
    {
        // The code is trimmed before the duplicate check and before it is stored, so " X1"
        // collides with an existing "X1".
        var trimmedCode = dto.Code.Trim();

        if (await beasContext.QcTemplates.AnyAsync(x => x.Code == trimmedCode))
            throw new AlreadyExistsException("QC_TEMPLATE", trimmedCode);

        await QcGroupExistence.EnsureExistsAsync(beasContext, dto.GroupId);
        // ApplyFieldRules rewrites Type, the flags and the line breaks on dto, and throws
        // ValidationException on a bad type or flag before any reference lookup runs.
        ApplyFieldRules(dto);
        await QcTemplateFieldRules.EnsureUnitExistsAsync(beasContext, dto.MeId);
        await QcTemplateFieldRules.EnsureToolExistsAsync(beasContext, dto.ToolId);
        await QcTemplateFieldRules.EnsureBusinessPartnerExistsAsync(beasContext, dto.CardCode);
        // The rule list is loaded only when a rule is given. EnsureRuleInUse would skip a blank
        // value anyway, but this avoids the query.
        if (!string.IsNullOrWhiteSpace(dto.RuleId))
        {
            var ruleId = dto.RuleId;
            QcTemplateFieldRules.EnsureRuleInUse(ruleId, await GetRuleValuesAsync());
        }

        // Created and modified get one shared timestamp, so they are equal on a new row.
        var now = DateTime.Now;
        // Only Code is stored trimmed. MeId, ToolId, CardCode and RuleId keep the caller's spacing
        // even though their checks compared trimmed values.
        var dbEntity = new QcTemplateDB
        {
            Code = trimmedCode,
            Description = dto.Description,
            Bitmap = dto.Bitmap,
            ColorId = dto.ColorId,
            GroupId = dto.GroupId,
            Relevant = dto.Relevant,
            MeId = dto.MeId,
            PrintFlag = dto.PrintFlag,
            Type = dto.Type,
            ToolId = dto.ToolId,
            TypeValue = dto.TypeValue,
            Script = dto.Script,
            RuleId = dto.RuleId,
            OnlyAllPoReceipt = dto.OnlyAllPoReceipt,
            OnlyAllMeasuredPosition = dto.OnlyAllMeasuredPosition,
            AllwaysAfterError = dto.AllwaysAfterError,
            ManualRelease = dto.ManualRelease,
            CardCode = dto.CardCode,
            ReleaseAutomatic = dto.ReleaseAutomatic,
            UDF1 = dto.UDF1,
            UDF2 = dto.UDF2,
            UDF3 = dto.UDF3,
            UDF4 = dto.UDF4,
            QCPickList = dto.QCPickList,
            CreatedTimestamp = now,
            CreatedUser = currentUser,
            ModifiedTimestamp = now,
            ModifiedUser = currentUser
        };

        beasContext.QcTemplates.Add(dbEntity);
        await beasContext.SaveChangesAsync();

        return await Get().FirstAsync(x => x.Code == trimmedCode);
    }

    public async Task<QcTemplateDto> UpdateAsync(string code, QcTemplateDto dto, string currentUser)
    {
        // The row is tracked, so the property assignments below are what SaveChangesAsync writes.
        // The code is matched untrimmed.
        var dbEntity = await beasContext.QcTemplates.FirstOrDefaultAsync(x => x.Code == code);

        if (dbEntity is null)
            throw new EntityNotFoundException("QC_TEMPLATE", code);

        await QcGroupExistence.EnsureExistsAsync(beasContext, dto.GroupId);
        ApplyFieldRules(dto);

        // Unit / Tool / Business Partner references: verify the referenced row exists before saving,
        // and only when the input changed.
        if (QcTemplateFieldRules.CodeChanged(dbEntity.MeId, dto.MeId))
            await QcTemplateFieldRules.EnsureUnitExistsAsync(beasContext, dto.MeId);
        // For example, stored "T1 " and incoming "T1" count as unchanged, so a tool that has since
        // gone inactive does not block the update. A blank incoming value passes because the
        // Ensure methods skip blanks.
        if (QcTemplateFieldRules.CodeChanged(dbEntity.ToolId, dto.ToolId))
            await QcTemplateFieldRules.EnsureToolExistsAsync(beasContext, dto.ToolId);
        if (QcTemplateFieldRules.CodeChanged(dbEntity.CardCode, dto.CardCode))
            await QcTemplateFieldRules.EnsureBusinessPartnerExistsAsync(beasContext, dto.CardCode);

        // A changed Item Rule must be one already used on an item QC link.
        if (QcTemplateFieldRules.CodeChanged(dbEntity.RuleId, dto.RuleId) && !string.IsNullOrWhiteSpace(dto.RuleId))
        {
            var ruleId = dto.RuleId;
            QcTemplateFieldRules.EnsureRuleInUse(ruleId, await GetRuleValuesAsync());
        }

        // Code, TypeValue, Script and the created fields are not copied, so an update keeps their
        // stored values.
        dbEntity.Description = dto.Description;
        dbEntity.Bitmap = dto.Bitmap;
        dbEntity.ColorId = dto.ColorId;
        dbEntity.GroupId = dto.GroupId;
        dbEntity.Relevant = dto.Relevant;
        dbEntity.MeId = dto.MeId;
        dbEntity.PrintFlag = dto.PrintFlag;
        dbEntity.Type = dto.Type;
        dbEntity.ToolId = dto.ToolId;
        dbEntity.RuleId = dto.RuleId;
        dbEntity.OnlyAllPoReceipt = dto.OnlyAllPoReceipt;
        dbEntity.OnlyAllMeasuredPosition = dto.OnlyAllMeasuredPosition;
        dbEntity.AllwaysAfterError = dto.AllwaysAfterError;
        dbEntity.ManualRelease = dto.ManualRelease;
        dbEntity.CardCode = dto.CardCode;
        dbEntity.ReleaseAutomatic = dto.ReleaseAutomatic;
        dbEntity.UDF1 = dto.UDF1;
        dbEntity.UDF2 = dto.UDF2;
        dbEntity.UDF3 = dto.UDF3;
        dbEntity.UDF4 = dto.UDF4;
        dbEntity.QCPickList = dto.QCPickList;
        dbEntity.ModifiedTimestamp = DateTime.Now;
        dbEntity.ModifiedUser = currentUser;

        await beasContext.SaveChangesAsync();

        return await Get().FirstAsync(x => x.Code == code);
    }

    // Normalize the toolkit input rule and validate the two Y/N flags supplied on the request.
    private static void ApplyFieldRules(QcTemplateDto dto)
    {
        // The form mark "M" becomes the blank measurement type. " T " becomes "T", and any other
        // value throws.
        dto.Type = QcTemplateFieldRules.NormalizeType(dto.Type);
        // Null stays null, "" stays "", and " J " becomes "J". "Y" throws, because only J and N
        // are accepted.
        dto.Relevant = QcTemplateFieldRules.NormalizeFlag(dto.Relevant, "Relevant");
        dto.PrintFlag = QcTemplateFieldRules.NormalizeFlag(dto.PrintFlag, "Print");
        // Text inputs take no measurement at all — relevance is meaningless for them.
        if (dto.Type == QcTemplateFieldRules.TypeText)
            dto.Relevant = "N";
        // Runs after the type checks, and converts any mix of line endings to CRLF. A null
        // description stays null.
        dto.Description = QcTemplateFieldRules.DesktopLineBreaks(dto.Description);
        dto.QCPickList = QcTemplateFieldRules.DesktopLineBreaks(dto.QCPickList);
    }


    /// <summary>
    /// Removes the tracked row without checking whether anything references this template.
    /// </summary>
    public async Task DeleteAsync(string code)
    {
        var dbEntity = await beasContext.QcTemplates.FirstOrDefaultAsync(x => x.Code == code);

        if (dbEntity is null)
            throw new EntityNotFoundException("QC_TEMPLATE", code);

        beasContext.QcTemplates.Remove(dbEntity);
        await beasContext.SaveChangesAsync();
    }
}
