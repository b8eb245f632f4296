/*
 * Stores maintenance orders keyed by maintenance number, plan id and doc entry. CreateAsync checks
 * that the plan exists, then numbers, inserts and commits the row inside a serializable
 * transaction. Reads go through the Get query, and writes re-read the saved row through
 * GetByKeyAsync. Update and delete first load the tracked row with FindAsync, which throws when
 * the key is absent.
 */
using System.Linq.Expressions;
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.Resource.MaintenanceOrder;
using BeasBusiness.Models.Maintenance.MaintenancePlan;
using BeasBusiness.Models.Resource.MaintenanceOrder;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Resources.MaintenanceOrders;

public partial class MaintenanceOrdersService(BeasDbContext beasContext) : IMaintenanceOrdersRepository
{
    /// <summary>
    /// Status stored on create when the DTO leaves Status null.
    /// </summary>
    private const int DefaultStatus = 1;

    /// <summary>
    /// Returns null when no row matches all three key parts, so callers must handle absence.
    /// </summary>
    public async Task<MaintenanceOrderDto?> GetByKeyAsync(int maintenanceNumber, string planId, int docEntry)
    {
        return await Get()
            .FirstOrDefaultAsync(x => x.MaintenanceNumber == maintenanceNumber
                                      && x.PlanId == planId
                                      && x.DocEntry == docEntry);
    }

    public async Task<MaintenanceOrderDto> CreateAsync(MaintenanceOrderDto dto, string currentUser)
    {
        // The plan id is trimmed before validation and storage, so "P1 " is stored as "P1"; the
        // other key lookups compare planId untrimmed.
        var planId = dto.PlanId.Trim();
        await ValidatePlanExistsAsync(dto.MaintenanceNumber, planId);

        // Serializable isolation keeps the max read and the insert together, so a concurrent
        // create cannot take the same DocEntry between them.
        var tx = await beasContext.Database
            .BeginTransactionAsync(System.Data.IsolationLevel.Serializable);

        try
        {
            // Casting to int? makes MaxAsync yield null on an empty table instead of throwing; for
            // example, empty gives 1 and a max of 41 gives 42.
            var maxDocEntry = await beasContext.MaintenanceOrders
                .Select(x => (int?)x.DocEntry)
                .MaxAsync();

            var nextDocEntry = (maxDocEntry ?? 0) + 1;
            // One timestamp serves the default Date and both audit stamps, so they match exactly.
            var now = DateTime.Now;

            var dbEntity = new MaintenanceOrderDB
            {
                MaintenanceNumber = dto.MaintenanceNumber,
                PlanId            = planId,
                DocEntry          = nextDocEntry,
                Date              = dto.Date ?? now,
                Remarks           = dto.Remarks,
                Status            = dto.Status ?? DefaultStatus,
                WorkOrderId       = dto.WorkOrderId,
                CreatedTimestamp  = now,
                CreatedUser       = currentUser,
                ModifiedTimestamp = now,
                ModifiedUser      = currentUser
            };

            beasContext.MaintenanceOrders.Add(dbEntity);
            await beasContext.SaveChangesAsync();
            // The commit comes before the read-back, so the projection sees the committed row.
            await tx.CommitAsync();

            var projection = await GetByKeyAsync(dbEntity.MaintenanceNumber, dbEntity.PlanId, dbEntity.DocEntry);
            // If the projection finds nothing, the tracked entity is mapped in memory instead; the
            // expression is compiled on every call.
            return projection ?? MaintenanceOrderMapper.FromDbToDto.Compile()(dbEntity);
        }
        finally
        {
            // Disposing without a commit rolls the transaction back, so a failed save leaves no
            // partial insert.
            await tx.DisposeAsync();
        }
    }

    public async Task<MaintenanceOrderDto> UpdateAsync(int maintenanceNumber, string planId, int docEntry,
        MaintenanceOrderDto dto, string currentUser)
    {
        var dbEntity = await FindAsync(maintenanceNumber, planId, docEntry);

        dbEntity.Date = dto.Date ?? dbEntity.Date;
        // Remarks is overwritten even when null, unlike the other fields, which keep their values.
        dbEntity.Remarks = dto.Remarks;
        dbEntity.Status = dto.Status ?? dbEntity.Status;
        dbEntity.WorkOrderId = dto.WorkOrderId ?? dbEntity.WorkOrderId;
        dbEntity.ModifiedTimestamp = DateTime.Now;
        dbEntity.ModifiedUser = currentUser;

        await beasContext.SaveChangesAsync();

        var projection = await GetByKeyAsync(maintenanceNumber, planId, docEntry);
        return projection ?? MaintenanceOrderMapper.FromDbToDto.Compile()(dbEntity);
    }

    public async Task DeleteAsync(int maintenanceNumber, string planId, int docEntry)
    {
        var dbEntity = await FindAsync(maintenanceNumber, planId, docEntry);
        beasContext.MaintenanceOrders.Remove(dbEntity);
        await beasContext.SaveChangesAsync();
    }


    /// <summary>
    /// The row is loaded with tracking so that SaveChangesAsync persists edits and removals made to
    /// it.
    /// </summary>
    private async Task<MaintenanceOrderDB> FindAsync(int maintenanceNumber, string planId, int docEntry)
    {
        return await beasContext.MaintenanceOrders
                   .FirstOrDefaultAsync(x => x.MaintenanceNumber == maintenanceNumber
                                             && x.PlanId == planId
                                             && x.DocEntry == docEntry)
               ?? throw new KeyNotFoundException(
                   $"Maintenance order '{maintenanceNumber}/{planId}/{docEntry}' not found.");
    }

    /// <summary>
    /// This is an existence check only, so no tracking; a missing plan raises ArgumentException
    /// before any transaction opens.
    /// </summary>
    private async Task ValidatePlanExistsAsync(int maintenanceNumber, string planId)
    {
        var exists = await beasContext.MaintenancePlans.AsNoTracking()
            .AnyAsync(x => x.MaintenanceNumber == maintenanceNumber && x.PlanId == planId);

        if (!exists)
            throw new ArgumentException($"Maintenance plan '{maintenanceNumber}/{planId}' does not exist.");
    }
}
