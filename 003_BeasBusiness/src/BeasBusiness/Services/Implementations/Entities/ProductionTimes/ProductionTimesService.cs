/*
 * Creates, reads, updates and deletes production-time bookings through an EF Core context and
 * exposes each row as a ProductionTimeDto. Every read goes through Get, which projects untracked
 * rows with ProductionTimeMapper.FromDbToDto. GetByKeyAsync filters that projection, and both
 * create and update re-read through it so callers receive the saved row in mapped form.
 * CreateAsync first looks up the matching work-order routing operation, fills blank DTO fields
 * from it and assigns the next key as the current maximum plus one. UpdateAsync and DeleteAsync
 * load the row by key and throw EntityNotFoundException when it is absent.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.ProductionTime;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using BeasBusiness.Others.Exceptions;

namespace BeasBusiness.Services.Implementations.Entities.ProductionTimes;

public partial class ProductionTimesService : IProductionTimesRepository
{
    /// <summary>
    /// Returns an untracked IQueryable, so callers can add filters, ordering or paging before the
    /// query runs against the database.
    /// </summary>
    public IQueryable<global::BeasBusiness.Models.ProductionTime.ProductionTimeDto> Get() => beasContext.ProductionTimes.AsNoTracking().Select(global::BeasBusiness.Mappings.Entities.ProductionTime.ProductionTimeMapper.FromDbToDto);
    private readonly BeasDbContext beasContext;

    public ProductionTimesService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }

    /// <summary>
    /// Resolves to null when no row has this BuchNrId.
    /// </summary>
    public async Task<ProductionTimeDto?> GetByKeyAsync(int buchNrId) =>
        await Get().FirstOrDefaultAsync(x => x.BuchNrId == buchNrId);

    /// <summary>
    /// currentUser is stored as both creating and modifying user; create and modify timestamps are
    /// the same captured value.
    /// </summary>
    public async Task<ProductionTimeDto> CreateAsync(ProductionTimeDto dto, string currentUser)
    {
        // Captured once so AnfZeit, EndZeit, DocDate and all audit timestamps share one instant;
        // DocDate keeps only its date part.
        var now = DateTime.Now;

        // The operation must match on all three keys (BelnrId to DocEntry, BelposId to LineNumber,
        // PosId). OrderNumber is null when the position or its header is missing, and
        // ResourceCostCenterId is null when there is no resource.
        var operation = await beasContext.WorkOrderRoutings
            .AsNoTracking()
            .Where(op =>
                op.DocEntry == dto.BelnrId &&
                op.LineNumber == dto.BelposId &&
                op.PosId == dto.PosId)
            .Select(op => new
            {
                op.ResourceId,
                op.TimeTypeId,
                op.MarginalCostPerMinute,
                op.FullCostPerMinute,
                OrderNumber = op.Position != null && op.Position.Header != null
                    ? op.Position.Header.SalesOrder
                    : null,
                ResourceCostCenterId = op.Resource != null
                    ? op.Resource.CostCenterId
                    : null
            })
            .FirstOrDefaultAsync();

        // With no matching operation, creation stops before a key is computed or anything is
        // added; the exception carries the three lookup keys.
        if (operation is null)
        {
            throw new EntityNotFoundException("WORK_ORDER_OPERATION", dto.BelnrId, dto.BelposId, dto.PosId);
        }

        // A null, empty or whitespace APlatzId falls back to the operation's resource.
        var aPlatzId = string.IsNullOrWhiteSpace(dto.APlatzId) ? operation.ResourceId : dto.APlatzId;
        // Both sides are trimmed and compared case-insensitively, so " m01 " matches "M01". When
        // APlatzId fell back on the line above, this is always true, and two null values also
        // compare equal.
        var isMainPlant = string.Equals(aPlatzId?.Trim(), operation.ResourceId?.Trim(), StringComparison.OrdinalIgnoreCase);

        // Takes the highest existing key plus one; on an empty table the max is null, becomes 0,
        // and the first key is 1. With a current max of 41 the new row gets 42.
        var nextBuchNrId = (await beasContext.ProductionTimes
                .MaxAsync(x => (int?)x.BuchNrId) ?? 0) + 1;

        // Blank Typ becomes "A", and blank Auftrag and TimeTypeId come from the operation. KststId
        // takes the resource cost center only when blank and isMainPlant is true. Unless given,
        // KostenGk is Zeit times MarginalCostPerMinute and KostenVk is Zeit times
        // FullCostPerMinute, but only when isMainPlant is true, otherwise null; for example Zeit
        // 30 at 0.5 per minute gives 15. Cancel is 1 only for true, and a null ResourcenposId
        // becomes 0.
        var productionTime = new ProductionTimeDB
        {
            BuchNrId = nextBuchNrId,
            BelnrId = dto.BelnrId,
            BelposId = dto.BelposId,
            PosId = dto.PosId,
            Typ = string.IsNullOrWhiteSpace(dto.Typ) ? "A" : dto.Typ,
            Auftrag = string.IsNullOrWhiteSpace(dto.Auftrag) ? operation.OrderNumber : dto.Auftrag,
            PersId = dto.PersId,
            AnfZeit = dto.AnfZeit ?? now,
            EndZeit = dto.EndZeit ?? now,
            Zeit = dto.Zeit,
            APlatzId = aPlatzId,
            KststId = (string.IsNullOrWhiteSpace(dto.KststId) && isMainPlant) ? operation.ResourceCostCenterId : dto.KststId,
            KostenGk = dto.KostenGk ?? (isMainPlant ? dto.Zeit * operation.MarginalCostPerMinute : null),
            KostenVk = dto.KostenVk ?? (isMainPlant ? dto.Zeit * operation.FullCostPerMinute : null),
            RuestGk = dto.RuestGk,
            RuestVk = dto.RuestVk,
            MengeGut = dto.MengeGut,
            MengeSchlecht = dto.MengeSchlecht,
            Grund = dto.Grund,
            Auswaertsbearbeitung = dto.Auswaertsbearbeitung,
            ResourcenposId = dto.ResourcenposId ?? 0,
            MengeGutRm = dto.MengeGutRm,
            MengeSchlechtRm = dto.MengeSchlechtRm,
            RmMe = dto.RmMe,
            RmFaktor = dto.RmFaktor,
            BatchNum = dto.BatchNum,
            UDF1 = dto.UDF1,
            UDF2 = dto.UDF2,
            UDF3 = dto.UDF3,
            UDF4 = dto.UDF4,
            TimeTypeId = string.IsNullOrWhiteSpace(dto.TimeTypeId) ? operation.TimeTypeId : dto.TimeTypeId,
            JournalEntry = dto.JournalEntry,
            DocDate = dto.DocDate ?? now.Date,
            AdditionalPcGk = dto.AdditionalPcGk,
            AdditionalPcVk = dto.AdditionalPcVk,
            AdditionalCostGk = dto.AdditionalCostGk,
            AdditionalCostVk = dto.AdditionalCostVk,
            Project = dto.Project,
            PTimeTypeId = dto.PTimeTypeId,
            PCostGk = dto.PCostGk,
            PCostVk = dto.PCostVk,
            ExternalCost = dto.ExternalCost,
            AdditionalPCostGk = dto.AdditionalPCostGk,
            AdditionalPCostVk = dto.AdditionalPCostVk,
            Cancel = dto.Cancel == true ? 1 : 0,
            ProcessId = dto.ProcessId,
            TimeFactor = dto.TimeFactor,
            WkzId = dto.WkzId,
            PrjUid = dto.PrjUid,
            DisplayName = dto.DisplayName,
            PostInDocEntry = dto.PostInDocEntry,
            PostOutDocEntry = dto.PostOutDocEntry,
            StationName = dto.StationName,
            SlaveFromMaster = dto.SlaveFromMaster,
            BplId = dto.BplId,
            BplName = dto.BplName,
            LogInfo = dto.LogInfo,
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
            PostInBomDocEntry = dto.PostInBomDocEntry,
            CreatedTimestamp = now,
            CreatedUser = currentUser,
            ModifiedTimestamp = now,
            ModifiedUser = currentUser
        };

        // After saving, the row is read back through the mapped query rather than returned from
        // the in-memory entity.
        beasContext.ProductionTimes.Add(productionTime);
        await beasContext.SaveChangesAsync();
        return await GetByKeyAsync(productionTime.BuchNrId);
    }

    /// <summary>
    /// Full replacement: each listed field takes the DTO value, nulls included, with none of the
    /// defaults CreateAsync derives from the routing operation; the key and the created audit
    /// fields stay unchanged.
    /// </summary>
    public async Task<ProductionTimeDto> UpdateAsync(int buchNrId, ProductionTimeDto dto, string currentUser)
    {
        // Loaded with tracking, so SaveChangesAsync detects the property changes below.
        var productionTime = await beasContext.ProductionTimes.FirstOrDefaultAsync(x => x.BuchNrId == buchNrId);
        if (productionTime == null)
        {
            throw new EntityNotFoundException("PRODUCTION_TIME", buchNrId);
        }

        productionTime.BelnrId = dto.BelnrId;
        productionTime.BelposId = dto.BelposId;
        productionTime.PosId = dto.PosId;
        productionTime.Typ = dto.Typ;
        productionTime.Auftrag = dto.Auftrag;
        productionTime.PersId = dto.PersId;
        productionTime.AnfZeit = dto.AnfZeit;
        productionTime.EndZeit = dto.EndZeit;
        productionTime.Zeit = dto.Zeit;
        productionTime.APlatzId = dto.APlatzId;
        productionTime.KststId = dto.KststId;
        productionTime.KostenGk = dto.KostenGk;
        productionTime.KostenVk = dto.KostenVk;
        productionTime.RuestGk = dto.RuestGk;
        productionTime.RuestVk = dto.RuestVk;
        productionTime.MengeGut = dto.MengeGut;
        productionTime.MengeSchlecht = dto.MengeSchlecht;
        productionTime.Grund = dto.Grund;
        productionTime.Auswaertsbearbeitung = dto.Auswaertsbearbeitung;
        // Copied as given, without the 0 default that CreateAsync applies.
        productionTime.ResourcenposId = dto.ResourcenposId;
        productionTime.MengeGutRm = dto.MengeGutRm;
        productionTime.MengeSchlechtRm = dto.MengeSchlechtRm;
        productionTime.RmMe = dto.RmMe;
        productionTime.RmFaktor = dto.RmFaktor;
        productionTime.BatchNum = dto.BatchNum;
        productionTime.UDF1 = dto.UDF1;
        productionTime.UDF2 = dto.UDF2;
        productionTime.UDF3 = dto.UDF3;
        productionTime.UDF4 = dto.UDF4;
        productionTime.TimeTypeId = dto.TimeTypeId;
        productionTime.JournalEntry = dto.JournalEntry;
        productionTime.DocDate = dto.DocDate;
        productionTime.AdditionalPcGk = dto.AdditionalPcGk;
        productionTime.AdditionalPcVk = dto.AdditionalPcVk;
        productionTime.AdditionalCostGk = dto.AdditionalCostGk;
        productionTime.AdditionalCostVk = dto.AdditionalCostVk;
        productionTime.Project = dto.Project;
        productionTime.PTimeTypeId = dto.PTimeTypeId;
        productionTime.PCostGk = dto.PCostGk;
        productionTime.PCostVk = dto.PCostVk;
        productionTime.ExternalCost = dto.ExternalCost;
        productionTime.AdditionalPCostGk = dto.AdditionalPCostGk;
        productionTime.AdditionalPCostVk = dto.AdditionalPCostVk;
        // Same mapping as on create: false or null stores 0, only true stores 1.
        productionTime.Cancel = dto.Cancel == true ? 1 : 0;
        productionTime.ProcessId = dto.ProcessId;
        productionTime.TimeFactor = dto.TimeFactor;
        productionTime.WkzId = dto.WkzId;
        productionTime.PrjUid = dto.PrjUid;
        productionTime.DisplayName = dto.DisplayName;
        productionTime.PostInDocEntry = dto.PostInDocEntry;
        productionTime.PostOutDocEntry = dto.PostOutDocEntry;
        productionTime.StationName = dto.StationName;
        productionTime.SlaveFromMaster = dto.SlaveFromMaster;
        productionTime.BplId = dto.BplId;
        productionTime.BplName = dto.BplName;
        productionTime.LogInfo = dto.LogInfo;
        productionTime.UDF5 = dto.UDF5;
        productionTime.UDF6 = dto.UDF6;
        productionTime.UDF7 = dto.UDF7;
        productionTime.UDF8 = dto.UDF8;
        productionTime.UDF9 = dto.UDF9;
        productionTime.UDF10 = dto.UDF10;
        productionTime.UDF11 = dto.UDF11;
        productionTime.UDF12 = dto.UDF12;
        productionTime.UDF13 = dto.UDF13;
        productionTime.UDF14 = dto.UDF14;
        productionTime.UDF15 = dto.UDF15;
        productionTime.PostInBomDocEntry = dto.PostInBomDocEntry;
        // Only the modified audit fields are refreshed; CreatedTimestamp and CreatedUser keep
        // their original values.
        productionTime.ModifiedTimestamp = DateTime.Now;
        productionTime.ModifiedUser = currentUser;

        await beasContext.SaveChangesAsync();
        // Returns the row as re-read through the mapped query after the save.
        return await GetByKeyAsync(buchNrId);
    }

    /// <summary>
    /// The row is loaded first so that a missing key raises EntityNotFoundException instead of the
    /// delete doing nothing.
    /// </summary>
    public async Task DeleteAsync(int buchNrId)
    {
        var productionTime = await beasContext.ProductionTimes.FirstOrDefaultAsync(x => x.BuchNrId == buchNrId);
        if (productionTime == null)
        {
            throw new EntityNotFoundException("PRODUCTION_TIME", buchNrId);
        }

        // Marks the tracked entity for removal; the delete reaches the database only when
        // SaveChangesAsync runs.
        beasContext.ProductionTimes.Remove(productionTime);
        await beasContext.SaveChangesAsync();
    }
}
