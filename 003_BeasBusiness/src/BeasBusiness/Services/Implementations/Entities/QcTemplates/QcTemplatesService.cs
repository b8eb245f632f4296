/*
 * Create, read, update and delete for QC templates keyed by their string code, working on one
 * injected BeasDbContext. Writes go through the tracked QcTemplates set and end in
 * SaveChangesAsync. Create and update then return the stored row by querying again through Get(),
 * so callers receive the same DTO shape that lookups return. A missing code makes update and
 * delete throw KeyNotFoundException, while GetByKeyAsync returns null instead.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.QcTemplate;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.QcTemplates;

public partial class QcTemplatesService : IQcTemplatesRepository
{
    /// <summary>
    /// Context shared by every method here, including the Get() query that reads results back.
    /// </summary>
    private readonly BeasDbContext beasContext;

    public QcTemplatesService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }

    /// <summary>
    /// Matches the code exactly as passed, with no trimming, so " A1" does not find "A1".
    /// </summary>
    public Task<QcTemplateDto?> GetByKeyAsync(string code)
    {
        return Get().FirstOrDefaultAsync(x => x.Code == code);
    }

    /// <summary>
    /// Fails with InvalidOperationException when the trimmed code already exists, before anything
    /// is added.
    /// </summary>
    public async Task<QcTemplateDto> CreateAsync(QcTemplateDto dto, string currentUser)
    {
        // The trimmed value is used for the duplicate check, the stored key and the read-back, so
        // " A1 " is checked, saved and returned as "A1".
        string trimmedCode = dto.Code.Trim();
        if (await beasContext.QcTemplates.AnyAsync(x => x.Code == trimmedCode))
        {
            throw new InvalidOperationException($"QC Template '{trimmedCode}' already exists.");
        }

        // One timestamp is taken so a new row's created and modified times are identical.
        DateTime now = DateTime.Now;

        // Every other field is copied from the DTO as it is, with no defaults or validation.
        QcTemplateDB dbEntity = new()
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
            Script = dto.Script,
            QCPickList = dto.QCPickList
            , CreatedTimestamp = now
            , CreatedUser = currentUser
            , ModifiedTimestamp = now
            , ModifiedUser = currentUser,
        };

        beasContext.QcTemplates.Add(dbEntity);
        await beasContext.SaveChangesAsync();

        // Reads the saved row back through Get() instead of mapping dbEntity, so the result
        // matches what GetByKeyAsync returns; FirstAsync throws if no row matches.
        return await Get().FirstAsync(x => x.Code == trimmedCode);
    }

    public async Task<QcTemplateDto> UpdateAsync(string code, QcTemplateDto dto, string currentUser)
    {
        // Loaded with tracking, so the assignments below are detected and written by
        // SaveChangesAsync.
        QcTemplateDB? dbEntity = await beasContext.QcTemplates
            .FirstOrDefaultAsync(x => x.Code == code);

        if (dbEntity == null)
        {
            throw new KeyNotFoundException($"QC Template with code '{code}' not found.");
        }

        // Code and the created fields are never assigned, so the key and creation audit stay as
        // first stored.
        dbEntity.Description = dto.Description;
        dbEntity.Bitmap = dto.Bitmap;
        dbEntity.ColorId = dto.ColorId;
        dbEntity.GroupId = dto.GroupId;
        dbEntity.Relevant = dto.Relevant;
        dbEntity.MeId = dto.MeId;
        dbEntity.PrintFlag = dto.PrintFlag;
        dbEntity.Type = dto.Type;
        dbEntity.ToolId = dto.ToolId;
        dbEntity.TypeValue = dto.TypeValue;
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
        dbEntity.Script = dto.Script;
        dbEntity.QCPickList = dto.QCPickList;
        dbEntity.ModifiedTimestamp = DateTime.Now;
        dbEntity.ModifiedUser = currentUser;

        await beasContext.SaveChangesAsync();

        // Uses the incoming code as passed, which is the same key the entity was found by.
        return await Get().FirstAsync(x => x.Code == code);
    }

    public async Task DeleteAsync(string code)
    {
        // Loads the row first so a missing code gives KeyNotFoundException rather than a silent
        // no-op.
        QcTemplateDB? dbEntity = await beasContext.QcTemplates
            .FirstOrDefaultAsync(x => x.Code == code);

        if (dbEntity == null)
        {
            throw new KeyNotFoundException($"QC Template with code '{code}' not found.");
        }

        beasContext.QcTemplates.Remove(dbEntity);
        await beasContext.SaveChangesAsync();
    }
}
