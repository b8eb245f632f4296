/*
 * Reads serial numbers from the local context but writes changes through the SAP Service Layer
 * client, not the context. Get projects serials, GetByKeyAsync adds the item name by a second
 * query, and GetWarehousesAsync lists warehouses holding positive quantity. UpdateAsync checks the
 * DTO's dates against the stored serial, resolves the version, patches SAP, then reads the serial
 * again to return its current state.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.Serial;
using BeasBusiness.Models.Item;
using BeasBusiness.Models.Serial;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Others.Shared.Sap;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Serials;

public partial class SerialsService : ISerialsRepository
{
    /// <summary>
    /// Left joins keep rows whose warehouse or item is missing, with null name and unit; only
    /// quantities above zero are listed, ordered by warehouse code.
    /// </summary>
    public async Task<List<SerialWarehouseDto>> GetWarehousesAsync(int absEntry) => await (from s in beasContext.SerialNumberWarehouses.AsNoTracking() where s.MdAbsEntry == absEntry && s.Quantity > 0 join w in beasContext.Warehouses.AsNoTracking() on s.WhsCode equals w.WhsCode into whs from w in whs.DefaultIfEmpty() join i in beasContext.Items.AsNoTracking() on s.ItemCode equals i.ItemCode into items from i in items.DefaultIfEmpty() orderby s.WhsCode select new SerialWarehouseDto { WhsCode = s.WhsCode ?? string.Empty, WhsName = w != null ? w.WhsName : null, Quantity = s.Quantity ?? 0m, InventoryUoM = i != null ? i.InventoryUoMCode : null }).ToListAsync();
    public IQueryable<global::BeasBusiness.Models.Serial.SerialDto> Get() => beasContext.SerialNumbers.AsNoTracking().Select(global::BeasBusiness.Mappings.Entities.Serial.SerialMapper.FromDbToDto);
    private readonly BeasDbContext beasContext;
    private readonly ISapServiceLayerClient sapClient;

    public SerialsService(BeasDbContext beasContext, ISapServiceLayerClient sapClient)
    {
        this.beasContext = beasContext;
        this.sapClient = sapClient;
    }

    public async Task<SerialDto?> GetByKeyAsync(int absEntry)
    {
        // Returns null before the name query when the serial does not exist.
        var serial = await Get().FirstOrDefaultAsync(s => s.AbsEntry == absEntry);
        if (serial == null) { return null; }

        // Filled by a separate query after projection; stays null when no item matches the
        // serial's ItemCode.
        serial.ItemName = await beasContext.Items
            .AsNoTracking()
            .Where(i => i.ItemCode == serial.ItemCode)
            .Select(i => i.ItemName)
            .FirstOrDefaultAsync();

        return serial;
    }

    public async Task<SerialDto?> UpdateAsync(int absEntry, SerialDto dto)
    {
        var serial = await GetByKeyAsync(absEntry)
            ?? throw new EntityNotFoundException("SERIAL_NUMBER", absEntry);

        // Clearing checks compare the stored serial with the DTO and run before the order checks
        // and before anything is sent to SAP.
        RefuseClearedDate(serial.AdmissionDate, dto.AdmissionDate, "Admission Date");
        RefuseClearedDate(serial.ManufacturingDate, dto.ManufacturingDate, "Manufacturing Date");
        RefuseClearedDate(serial.ExpirationDate, dto.ExpirationDate, "Expiration Date");
        RefuseClearedDate(serial.GuaranteeStart, dto.GuaranteeStart, "Guarantee Start");
        RefuseClearedDate(serial.GuaranteeEnd, dto.GuaranteeEnd, "Guarantee End");

        // The end of a span must not precede its own start. Stored values fill
        // in the side the caller left empty, so a partial change is checked
        // against what will be stored.
        var expiration = new Batches.EditedDate("Expiration Date", dto.ExpirationDate, serial.ExpirationDate);
        // The expiration entry is built once and reused for the checks against manufacturing and
        // admission dates.
        Batches.DateOrderRule.RefuseEarlierEnd(
            new Batches.EditedDate("Guarantee End", dto.GuaranteeEnd, serial.GuaranteeEnd),
            new Batches.EditedDate("Guarantee Start", dto.GuaranteeStart, serial.GuaranteeStart));
        Batches.DateOrderRule.RefuseEarlierEnd(expiration,
            new Batches.EditedDate("Manufacturing Date", dto.ManufacturingDate, serial.ManufacturingDate));
        Batches.DateOrderRule.RefuseEarlierEnd(expiration,
            new Batches.EditedDate("Admission Date", dto.AdmissionDate, serial.AdmissionDate));

        // The DTO's Version is replaced with what KnownVersionAsync returns for the item, stored
        // version and requested version, so that value is what goes into the SAP body.
        dto.Version = await Items.ItemVersions.ItemVersionRule.KnownVersionAsync(
            beasContext, serial.ItemCode, serial.Version, dto.Version);

        // Update the SAP master first; if it fails nothing local changed.
        var body = dto.BuildSapSLRequest();
        await sapClient.PatchAsync<Dictionary<string, object?>>($"SerialNumberDetails({absEntry})", body!);

        // Re-reads after the patch, so the result reflects what the read path returns afterwards;
        // a serial gone by then throws.
        return await GetByKeyAsync(absEntry)
            ?? throw new EntityNotFoundException("SERIAL_NUMBER", absEntry);
    }

    /// <summary>
    /// Once a date is set on a serial, a change must carry a replacement for it;
    /// it cannot be cleared.
    /// </summary>
    private static void RefuseClearedDate(DateTime? stored, DateTime? incoming, string fieldName)
    {
        // Only a set value becoming null throws: stored set and incoming null fails, both null
        // passes, and any non-null incoming value passes, even one that differs.
        if (stored is not null && incoming is null)
        {
            throw new global::System.ComponentModel.DataAnnotations.ValidationException(
                $"{fieldName} cannot be cleared once it is set on the SAP serial number.");
        }
    }
}
