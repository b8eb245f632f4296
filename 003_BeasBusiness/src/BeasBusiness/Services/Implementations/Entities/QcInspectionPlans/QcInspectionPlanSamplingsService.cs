/*
 * Creates, reads, updates and deletes the sampling rows of a QC inspection plan through the shared
 * BeasDbContext. Reads go through Get, an untracked projection into DTOs. Writes load or add
 * tracked entities and save them at once. Create and update both run ValidateAndNormalize before
 * changing an entity. Update and delete find rows only among those whose customer and charge keys
 * are blank, the same scope that create uses for its duplicate check.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.QcInspectionPlan;
using BeasBusiness.Models.QcInspectionPlan;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.QcInspectionPlans;

/// <summary>
/// Sampling rows are partner-neutral: the (ItemCode, FromQuantity) key is kept
/// while blank partner keys are always persisted.
/// </summary>
public partial class QcInspectionPlanSamplingsService : IQcInspectionPlanSamplingsRepository
{
    /// <summary>
    /// Returns an IQueryable, so filters that callers add are run by the database. AsNoTracking
    /// means this read leaves no entities tracked by the context.
    /// </summary>
    public IQueryable<global::BeasBusiness.Models.QcInspectionPlan.QcInspectionPlanSamplingDto> Get() => beasContext.QcInspectionPlanSamplings.AsNoTracking().Select(global::BeasBusiness.Mappings.Entities.QcInspectionPlan.QcInspectionPlanSamplingMapper.FromDbToDto);
    /// <summary>
    /// ValidateAndNormalize compares the trimmed input type against exactly these two codes.
    /// </summary>
    private const string TypePerQuantity = "";
    private const string TypeFixed = "F";

    private readonly BeasDbContext beasContext;

    public QcInspectionPlanSamplingsService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }

    public Task<QcInspectionPlanSamplingDto?> GetByKeyAsync(
        string itemCode, decimal fromQuantity)
    {
        // Unlike FindAsync, this lookup does not filter on the customer or charge keys. It returns
        // the first row with this pair, whatever its partner keys hold.
        return Get()
            .FirstOrDefaultAsync(x => x.ItemCode == itemCode && x.FromQuantity == fromQuantity);
    }

    public async Task<QcInspectionPlanSamplingDto> CreateAsync(
        QcInspectionPlanSamplingDto dto, string currentUser)
    {
        // The trimmed code is used both for the existence checks and as the stored key, so " A1 "
        // and "A1" refer to the same plan.
        string itemCode = dto.ItemCode.Trim();

        // The plan header must exist before a sampling row can be added to it. This check runs
        // before validation, so an unknown item is reported even when the DTO is also invalid.
        bool itemExists = await beasContext.QcInspectionPlans.AnyAsync(x => x.ItemCode == itemCode);
        if (!itemExists)
        {
            throw new EntityNotFoundException("QC_INSPECTION_PLAN", new object[] { itemCode });
        }

        // This must run before the entity is built, because it writes the trimmed type back into
        // dto.Type.
        ValidateAndNormalize(dto);

        // Rows that carry a customer or charge key do not block a new blank-key row for the same
        // threshold.
        bool rowExists = await beasContext.QcInspectionPlanSamplings.AnyAsync(x => x.ItemCode == itemCode
            && x.FromQuantity == dto.FromQuantity
            && x.CustomerId.Trim() == "" && x.ChargeId.Trim() == "");
        if (rowExists)
        {
            throw QcInspectionPlanRefusals.SamplingRowExists(dto.FromQuantity);
        }

        // The created and modified values on a new row share this one timestamp, so they match
        // exactly.
        DateTime now = DateTime.Now;
        QcInspectionPlanSamplingDB entity = new()
        {
            ItemCode = itemCode,
            CustomerId = "",
            ChargeId = "",
            FromQuantity = dto.FromQuantity,
            Type = dto.Type,
            SampleSize = dto.SampleSize,
            Info = dto.Info,
            CreatedTimestamp = now,
            CreatedUser = currentUser,
            ModifiedTimestamp = now,
            ModifiedUser = currentUser
        };

        beasContext.QcInspectionPlanSamplings.Add(entity);
        await beasContext.SaveChangesAsync();

        // The saved entity is mapped in memory with the compiled form of the projection that Get
        // uses, so the result has the same shape as a read.
        return ExpressionCompileCache.CompileCached(QcInspectionPlanSamplingMapper.FromDbToDto).Invoke(entity);
    }

    public async Task<QcInspectionPlanSamplingDto> UpdateAsync(
        string itemCode, decimal fromQuantity, QcInspectionPlanSamplingDto dto, string currentUser)
    {
        // The key arguments are not trimmed here, unlike the item code in CreateAsync.
        QcInspectionPlanSamplingDB? dbEntity = await FindAsync(itemCode, fromQuantity);
        if (dbEntity == null)
        {
            throw new EntityNotFoundException("QC_INSPECTION_PLAN_SAMPLING", new object[] { itemCode, fromQuantity });
        }

        ValidateAndNormalize(dto);

        // Only the type, sample size and info change. The item code and threshold are the row's
        // key and stay as stored, whatever the DTO holds.
        dbEntity.Type = dto.Type;
        dbEntity.SampleSize = dto.SampleSize;
        dbEntity.Info = dto.Info;
        dbEntity.ModifiedTimestamp = DateTime.Now;
        dbEntity.ModifiedUser = currentUser;

        await beasContext.SaveChangesAsync();

        return ExpressionCompileCache.CompileCached(QcInspectionPlanSamplingMapper.FromDbToDto).Invoke(dbEntity);
    }

    public async Task DeleteAsync(string itemCode, decimal fromQuantity)
    {
        QcInspectionPlanSamplingDB? dbEntity = await FindAsync(itemCode, fromQuantity);
        if (dbEntity == null)
        {
            throw new EntityNotFoundException("QC_INSPECTION_PLAN_SAMPLING", new object[] { itemCode, fromQuantity });
        }

        beasContext.QcInspectionPlanSamplings.Remove(dbEntity);
        await beasContext.SaveChangesAsync();
    }

    /// <summary>The per-quantity row for the (item, threshold) pair only.</summary>
    private Task<QcInspectionPlanSamplingDB?> FindAsync(string itemCode, decimal fromQuantity)
    {
        return beasContext.QcInspectionPlanSamplings.FirstOrDefaultAsync(x => x.ItemCode == itemCode
            && x.FromQuantity == fromQuantity
            && x.CustomerId.Trim() == "" && x.ChargeId.Trim() == "");
    }

    /// <summary>
    /// Throws on the first broken rule, in this order: negative threshold, unknown type, negative
    /// sample size. For example, Type " F " passes and is stored as "F", and a null Type is trimmed
    /// as if it were blank.
    /// </summary>
    private static void ValidateAndNormalize(QcInspectionPlanSamplingDto dto)
    {
        if (dto.FromQuantity < 0)
        {
            throw QcInspectionPlanRefusals.FromQuantityNegative();
        }

        string type = (dto.Type ?? "").Trim();
        if (type != TypePerQuantity && type != TypeFixed)
        {
            throw QcInspectionPlanRefusals.SamplingTypeInvalid(type, TypeFixed);
        }

        dto.Type = type;

        if (dto.SampleSize < 0)
        {
            throw QcInspectionPlanRefusals.SampleSizeNegative();
        }
    }
}
