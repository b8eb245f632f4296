/*
 * Reads batches from the database and edits their master data through the SAP Service Layer rather
 * than writing to the database. Get projects batch numbers to QC order batch DTOs, GetByKeyAsync
 * adds the item name, and GetWarehousesAsync lists where the batch holds stock. UpdateAsync checks
 * the status, refuses cleared dates and end dates before start dates, and settles the item
 * version. It then sends a PATCH to BatchNumberDetails and rereads the batch. DateOrderRule does
 * the date comparison on EditedDate pairs of incoming and stored values.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.QcOrder;
using BeasBusiness.Models.Item;
using BeasBusiness.Models.QcOrder.QcOrderBatchOption;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Others.Shared.Sap;
using BeasBusiness.Services.Implementations.Entities;
using BeasBusiness.Services.Implementations.Entities.Items.ItemVersions;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Batches;
public partial class BatchesService : IBatchesRepository
{
    /// <summary>
    /// Returns only warehouse rows with a quantity above zero, ordered by warehouse code. The left
    /// joins leave the warehouse name and unit null when the warehouse or item is not found.
    /// </summary>
    public async Task<List<global::BeasBusiness.Models.Batch.BatchWarehouseDto>> GetWarehousesAsync(int absEntry) => await (from s in beasContext.BatchNumberWarehouses.AsNoTracking() where s.MdAbsEntry == absEntry && s.Quantity > 0 join w in beasContext.Warehouses.AsNoTracking() on s.WhsCode equals w.WhsCode into whs from w in whs.DefaultIfEmpty() join i in beasContext.Items.AsNoTracking() on s.ItemCode equals i.ItemCode into items from i in items.DefaultIfEmpty() orderby s.WhsCode select new global::BeasBusiness.Models.Batch.BatchWarehouseDto { WhsCode = s.WhsCode ?? string.Empty, WhsName = w != null ? w.WhsName : null, Quantity = s.Quantity ?? 0m, InventoryUoM = i != null ? i.InventoryUoMCode : null }).ToListAsync();
    public IQueryable<global::BeasBusiness.Models.QcOrder.QcOrderBatchOption.QcOrderBatchDto> Get() => beasContext.BatchNumbers.AsNoTracking().Select(global::BeasBusiness.Mappings.Entities.QcOrder.QcOrderBatchMapper.FromDbToDto);
    private readonly BeasDbContext beasContext;
    private readonly ISapServiceLayerClient sapClient;
    public BatchesService(BeasDbContext beasContext, ISapServiceLayerClient sapClient)
    {
        this.beasContext = beasContext;
        this.sapClient = sapClient;
    }

    /// <summary>
    /// Returns null when no batch has the entry; the item name query runs only when one is found.
    /// </summary>
    public async Task<QcOrderBatchDto?> GetByKeyAsync(int absEntry)
    {
        // A batch's item name is resolved by its own item code, not by its QC orders'.
        QcOrderBatchDto? batch = await Get()
            .FirstOrDefaultAsync(b => b.AbsEntry == absEntry);

        if (batch == null)
        {
            return null;
        }

        // Becomes null when the item code matches no item.
        batch.ItemName = await beasContext.Items
            .AsNoTracking()
            .Where(i => i.ItemCode == batch.ItemCode)
            .Select(i => i.ItemName)
            .FirstOrDefaultAsync();

        return batch;
    }

    public async Task<QcOrderBatchDto> UpdateAsync(int absEntry, QcOrderBatchDto dto)
    {
        // A status the mapper cannot translate to a SAP value is refused before anything is read.
        // A null status passes this check.
        if (dto.Status != null && QcOrderBatchMapper.ToSapStatus(dto.Status) == null)
        {
            throw new ValidationException(
                $"Batch status '{dto.Status}' is invalid — allowed: released, notAccessible or locked.");
        }

        QcOrderBatchDto? batch = await GetByKeyAsync(absEntry);
        // Each check below compares against this database read of the batch.
        QcOrderBatchDto stored = batch ?? throw new EntityNotFoundException("BATCH", absEntry);

        // Once a date holds a value there is no setting it back to none.
        RefuseClearedDate(stored.AdmissionDate, dto.AdmissionDate, "Release Date");
        RefuseClearedDate(stored.ManufacturingDate, dto.ManufacturingDate, "Manufacturing Date");
        RefuseClearedDate(stored.ExpirationDate, dto.ExpirationDate, "Expiration Date");

        // The later end of Manufacturing Date / Release Date has to stay on or before the expiration date.
        EditedDate expirationDate = new("Expiration Date", dto.ExpirationDate, stored.ExpirationDate);
        DateOrderRule.RefuseEarlierEnd(expirationDate, new("Manufacturing Date", dto.ManufacturingDate, stored.ManufacturingDate));
        DateOrderRule.RefuseEarlierEnd(expirationDate, new("Release Date", dto.AdmissionDate, stored.AdmissionDate));

        // The version sent is the one ItemVersionRule.KnownVersionAsync returns for the stored
        // item code and version and the requested version.
        dto.Version = await ItemVersionRule.KnownVersionAsync(beasContext, stored.ItemCode, stored.Version, dto.Version);

        // Leaving the status out of the PATCH keeps it as it is; sending the one already stored
        // would only rewrite the same value.
        if (dto.Status == stored.Status)
        {
            dto.Status = null;
        }

        Dictionary<string, object?> sapBody = QcOrderBatchMapper.BuildSapSLRequest(dto);

        // The database is reread only after the PATCH returns. If the PATCH throws, nothing is
        // reread.
        await sapClient.PatchAsync<Dictionary<string, object?>>($"BatchNumberDetails({absEntry})", sapBody);

        return await GetByKeyAsync(absEntry) ?? throw new EntityNotFoundException("BATCH", absEntry);
    }

    /// <summary>
    /// Clears the status before delegating, so this path never changes the batch status, only the
    /// other fields the mapper puts in the request.
    /// </summary>
    public async Task<QcOrderBatchDto> UpdateMasterDataAsync(int absEntry, QcOrderBatchDto dto)
    {
        dto.Status = null;
        return await UpdateAsync(absEntry, dto);
    }

    /// <summary>
    /// Refuses only a set value turned into null. Setting a date for the first time, or changing
    /// it, is allowed.
    /// </summary>
    private static void RefuseClearedDate(DateTime? stored, DateTime? incoming, string fieldName)
    {
        if (stored.HasValue && incoming == null)
        {
            throw new ValidationException($"{fieldName} cannot be cleared once it is set on the SAP batch.");
        }
    }
}

/// <summary>
/// Name appears in error messages; Incoming and Stored are the requested and current values of the
/// same date.
/// </summary>
internal readonly record struct EditedDate(string Name, DateTime? Incoming, DateTime? Stored);

// Keeps an end date from falling before a start date.
internal static class DateOrderRule
{
    // Dates before this year count as no date.
    private const int FirstRealYear = 1970;

    /// <summary>
    /// Returns without error when either incoming date is missing, or falls before the first real
    /// year, or when the end is on or after the start.
    /// </summary>
    internal static void RefuseEarlierEnd(EditedDate end, EditedDate start)
    {
        DateTime? incoming = Day(end.Incoming);
        DateTime? recomputed = Day(start.Incoming);
        if (!incoming.HasValue || !recomputed.HasValue || incoming >= recomputed)
        {
            return;
        }

        // Compared day by day; refused only when one of the two dates differs from the stored one.
        if (incoming != Day(end.Stored) || recomputed != Day(start.Stored))
        {
            throw new ValidationException($"{end.Name} cannot be earlier than {start.Name}.");
        }
    }

    /// <summary>
    /// Drops the time of day, so two times on the same day compare equal. A year before 1970, such
    /// as a default DateTime in year 1, counts as null.
    /// </summary>
    private static DateTime? Day(DateTime? date) =>
        date.HasValue && date.Value.Year >= FirstRealYear ? date.Value.Date : null;
}
