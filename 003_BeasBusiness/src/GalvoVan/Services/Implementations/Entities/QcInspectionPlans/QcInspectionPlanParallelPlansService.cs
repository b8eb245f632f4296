/*
 * Keeps links between two QC inspection plans, each plan named by an item code and customer id
 * pair, through one injected database context. Create trims the four key parts, checks the link
 * and the date range, refuses duplicates, inserts the row, then reads it back through the
 * projected query. Update finds the row by a trimmed key comparison, changes only its non-key
 * fields and also reads it back. Every write is saved at once, and the lookups used for writing
 * return tracked entities, so changes made to them are picked up by that save.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.QcInspectionPlan;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using LinqKit;
using static BeasBusiness.Mappings.Entities.QcInspectionPlan.QcInspectionPlanParallelPlanMapper;

namespace BeasBusiness.Services.Implementations.Entities.QcInspectionPlans;

public partial class QcInspectionPlanParallelPlansService : IQcInspectionPlanParallelPlansRepository
{
    /// <summary>
    /// Left-joins each link row to the plan named by its sub item code and sub customer id; when no
    /// such plan exists, subPlan is null and is still handed to the mapper. AsExpandable lets the
    /// Invoke on the mapper expression be inlined so the whole query translates, and no-tracking
    /// keeps these results out of any save.
    /// </summary>
    public IQueryable<QcInspectionPlanParallelPlanDto> Get() => from pp in beasContext.QcInspectionPlanParallelPlans.AsNoTracking().AsExpandable() join sp in beasContext.QcInspectionPlans.AsNoTracking() on new { pp.SubItemCode, pp.SubCustomerId } equals new { SubItemCode = sp.ItemCode, SubCustomerId = sp.CustomerId } into subPlans from subPlan in subPlans.DefaultIfEmpty() select FromDbToDto.Invoke(pp, subPlan);
    /// <summary>
    /// Shared by every method; nothing reaches the database until a method calls SaveChangesAsync
    /// on it.
    /// </summary>
    private readonly BeasDbContext beasContext;

    public QcInspectionPlanParallelPlansService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }

    public Task<QcInspectionPlanParallelPlanDto?> GetByKeyAsync(string itemCode, string customerId,
        string subItemCode, string subCustomerId)
    {
        // Matches the four key parts exactly as given, with no trimming, and yields null when
        // nothing matches.
        return Get().FirstOrDefaultAsync(x => x.ItemCode == itemCode && x.CustomerId == customerId
            && x.SubItemCode == subItemCode && x.SubCustomerId == subCustomerId);
    }

    public async Task<QcInspectionPlanParallelPlanDto> CreateAsync(QcInspectionPlanParallelPlanDto dto,
        string currentUser)
    {
        // Trimmed once so the validation, the duplicate check, the stored row and the reload all
        // see the same values; " 100 " becomes "100".
        string itemCode = dto.ItemCode.Trim();
        string customerId = dto.CustomerId.Trim();
        string subItemCode = dto.SubItemCode.Trim();
        string subCustomerId = dto.SubCustomerId.Trim();

        // The link is checked before the duplicate lookup, so a link to a missing plan is reported
        // as missing rather than as already linked.
        await ValidateLinkAsync(itemCode, customerId, subItemCode, subCustomerId);
        ValidateValidity(dto);

        if (await FindAsync(itemCode, customerId, subItemCode, subCustomerId) != null)
        {
            throw QcInspectionPlanRefusals.ParallelPlanAlreadyLinked(subItemCode);
        }

        var now = DateTime.Now;
        var dbEntity = new QcInspectionPlanParallelPlanDB
        {
            ItemCode = itemCode,
            CustomerId = customerId,
            SubItemCode = subItemCode,
            SubCustomerId = subCustomerId,
            Description = dto.Description,
            FromDate = dto.FromDate,
            ToDate = dto.ToDate,
            CardCode = dto.CardCode,
            RuleId = dto.RuleId,
            CreatedTimestamp = now,
            CreatedUser = currentUser,
            ModifiedTimestamp = now,
            ModifiedUser = currentUser,
        };

        beasContext.QcInspectionPlanParallelPlans.Add(dbEntity);
        await beasContext.SaveChangesAsync();

        return await ReloadAsync(itemCode, customerId, subItemCode, subCustomerId);
    }

    public async Task<QcInspectionPlanParallelPlanDto> UpdateAsync(string itemCode, string customerId,
        string subItemCode, string subCustomerId, QcInspectionPlanParallelPlanDto dto, string currentUser)
    {
        // Returns a tracked entity, so the field changes below are written by the later
        // SaveChangesAsync; the key fields are never changed here, and the link is not checked
        // again.
        var dbEntity = await FindAsync(itemCode, customerId, subItemCode, subCustomerId)
            ?? throw new EntityNotFoundException("QC_INSPECTION_PLAN_PARALLEL_PLAN", itemCode, subItemCode);

        ValidateValidity(dto);

        dbEntity.Description = dto.Description;
        dbEntity.FromDate = dto.FromDate;
        dbEntity.ToDate = dto.ToDate;
        dbEntity.CardCode = dto.CardCode;
        dbEntity.RuleId = dto.RuleId;

        dbEntity.ModifiedTimestamp = DateTime.Now;
        dbEntity.ModifiedUser = currentUser;

        await beasContext.SaveChangesAsync();

        // Reads back by the row's stored keys, trimmed, rather than by the caller's arguments,
        // which may carry padding that FindAsync accepted.
        return await ReloadAsync(dbEntity.ItemCode.Trim(), dbEntity.CustomerId.Trim(),
            dbEntity.SubItemCode.Trim(), dbEntity.SubCustomerId.Trim());
    }

    /// <remarks>
    /// Update and create both finish reloading through here, so the response always reflects what
    /// the database now holds rather than the input the caller sent.
    /// </remarks>
    private async Task<QcInspectionPlanParallelPlanDto> ReloadAsync(string itemCode, string customerId,
        string subItemCode, string subCustomerId)
    {
        return await GetByKeyAsync(itemCode, customerId, subItemCode, subCustomerId)
            ?? throw new EntityNotFoundException("QC_INSPECTION_PLAN_PARALLEL_PLAN", itemCode, subItemCode);
    }

    public async Task DeleteAsync(string itemCode, string customerId, string subItemCode, string subCustomerId)
    {
        // A key that matches no row throws instead of succeeding quietly.
        var dbEntity = await FindAsync(itemCode, customerId, subItemCode, subCustomerId)
            ?? throw new EntityNotFoundException("QC_INSPECTION_PLAN_PARALLEL_PLAN", itemCode, subItemCode);

        beasContext.QcInspectionPlanParallelPlans.Remove(dbEntity);
        await beasContext.SaveChangesAsync();
    }

    private Task<QcInspectionPlanParallelPlanDB?> FindAsync(string itemCode, string customerId,
        string subItemCode, string subCustomerId)
    {
        // Both the stored columns and the arguments are trimmed, so a row stored as "A  " is found
        // by "A", and the other way round.
        return beasContext.QcInspectionPlanParallelPlans.FirstOrDefaultAsync(x => x.ItemCode.Trim() == itemCode.Trim()
            && x.CustomerId.Trim() == customerId.Trim() && x.SubItemCode.Trim() == subItemCode.Trim()
            && x.SubCustomerId.Trim() == subCustomerId.Trim());
    }

    /// <remarks>
    /// Arrives keyed by two references. Without these, a plan linked to one that does not exist
    /// would still take a composite key and leave a parallel plan naming nothing.
    /// </remarks>
    private async Task ValidateLinkAsync(string itemCode, string customerId, string subItemCode,
        string subCustomerId)
    {
        if (itemCode == subItemCode && customerId == subCustomerId)
        {
            throw QcInspectionPlanRefusals.ParallelPlanIsItself();
        }

        // Only the column side is trimmed because CreateAsync has already trimmed the arguments;
        // the main plan is checked first, so when both plans are missing the main one is reported.
        bool mainExists = await beasContext.QcInspectionPlans.AnyAsync(x =>
            x.ItemCode.Trim() == itemCode && x.CustomerId.Trim() == customerId);
        if (!mainExists)
        {
            throw new EntityNotFoundException("QC_INSPECTION_PLAN", itemCode);
        }

        bool parallelExists = await beasContext.QcInspectionPlans.AnyAsync(x =>
            x.ItemCode.Trim() == subItemCode && x.CustomerId.Trim() == subCustomerId);
        if (!parallelExists)
        {
            throw QcInspectionPlanRefusals.ParallelPlanNotFound(subItemCode);
        }
    }

    private static void ValidateValidity(QcInspectionPlanParallelPlanDto dto)
    {
        // Checked only when both dates are set; equal dates pass, and a to-date one day before the
        // from-date is refused.
        if (dto.FromDate.HasValue && dto.ToDate.HasValue && dto.ToDate.Value < dto.FromDate.Value)
        {
            throw QcInspectionPlanRefusals.ValidToBeforeValidFrom();
        }
    }
}
