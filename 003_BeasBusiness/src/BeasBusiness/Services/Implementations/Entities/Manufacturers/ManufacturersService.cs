/*
 * Reads manufacturers from the local BeasDbContext, while create, update and delete send the
 * change to SAP through ISapServiceLayerClient and never save through the context. Each write
 * first checks the local database for existence, trimmed-name uniqueness or item references, and
 * only then calls the SAP Service Layer, so a failed check throws before anything is sent. The
 * DTOs returned by create and update are built from the request values and the SAP response rather
 * than re-read from the database.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.Item;
using BeasBusiness.Models.Manufacturer;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Others.Shared;
using BeasBusiness.Others.Shared.Sap;
using BeasBusiness.Mappings.Entities.Manufacturer;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Manufacturers;

public class ManufacturersService : IManufacturersRepository
{
    /// <summary>
    /// Returns an unexecuted no-tracking query projected through the mapper expression, so callers
    /// can add filters or paging that run in the database.
    /// </summary>
    public IQueryable<global::BeasBusiness.Models.Manufacturer.ManufacturerDto> Get() => beasContext.Manufacturers.AsNoTracking().Select(global::BeasBusiness.Mappings.Entities.Manufacturer.ManufacturerMapper.FromDBToDTO);
    private readonly BeasDbContext beasContext;
    private readonly ISapServiceLayerClient sapClient;

    public ManufacturersService(BeasDbContext beasContext, ISapServiceLayerClient sapClient)
    {
        this.beasContext = beasContext;
        this.sapClient = sapClient;
    }

    public async Task<ManufacturerDto?> GetByKeyAsync(int code)
    {
        var entity = await beasContext.Manufacturers
            .AsNoTracking()
            .FirstOrDefaultAsync(x => x.Code == code);

        if (entity is null)
            return null;

        // FromDBToDTO is an expression (Get passes it to Select); here it is turned into a
        // delegate and applied to the entity already loaded.
        return ManufacturerMapper.FromDBToDTO.CompileCached()(entity);
    }

    public async Task<ManufacturerDto> CreateAsync(ManufacturerDto dto)
    {
        // Trim is called directly on the name, so a null name throws before any query; the trimmed
        // value is used for the uniqueness check, the SAP payload and the result.
        var trimmedName = dto.ManufacturerName.Trim();

        // 1. Validate name uniqueness locally
        var exists = await beasContext.Manufacturers
            .AsNoTracking()
            .FirstOrDefaultAsync(x => x.ManufacturerName == trimmedName);

        if (exists is not null)
            throw new AlreadyExistsException("MANUFACTURER", trimmedName);

        // 2. Write to SAP
        using var result = await sapClient.PostAndReadAsync("Manufacturers", new { ManufacturerName = trimmedName });
        // Only the Code assigned by SAP is read from the response; a missing or non-integer Code
        // property makes GetProperty or GetInt32 throw, and the JSON document is disposed when the
        // method returns.
        var code = result.RootElement.GetProperty("Code").GetInt32();

        return new ManufacturerDto { Code = code, ManufacturerName = trimmedName };
    }

    public async Task<ManufacturerDto> UpdateAsync(int code, ManufacturerDto dto)
    {
        // 1. Validate existence
        var existing = await beasContext.Manufacturers
            .AsNoTracking()
            .FirstOrDefaultAsync(x => x.Code == code);

        if (existing is null)
            throw new EntityNotFoundException("MANUFACTURER", code);

        var trimmedName = dto.ManufacturerName.Trim();

        // 2. Validate name uniqueness locally (excluding self)
        var nameConflict = await beasContext.Manufacturers
            .AsNoTracking()
            .FirstOrDefaultAsync(x => x.ManufacturerName == trimmedName && x.Code != (short)code);

        if (nameConflict is not null)
            throw new AlreadyExistsException("MANUFACTURER", trimmedName);

        // 3. Write to SAP
        await sapClient.PatchAsync(
            $"Manufacturers({code})",
            new { ManufacturerName = trimmedName });

        return new ManufacturerDto { Code = code, ManufacturerName = trimmedName };
    }

    public async Task DeleteAsync(int code)
    {
        // Code -1 is refused before any lookup, so the default manufacturer cannot be deleted even
        // when no item references it.
        if (code == -1)
            throw new InvalidOperationException("Cannot delete the default manufacturer.");

        var existing = await beasContext.Manufacturers
            .AsNoTracking()
            .FirstOrDefaultAsync(x => x.Code == code);

        if (existing is null)
            throw new EntityNotFoundException("MANUFACTURER", code);

        // Check reference count in items
        var itemCount = await GetItemReferenceCountAsync(code);
        if (itemCount > 0)
        {
            throw new EntityInUseException("MANUFACTURER", new object[] { code }, new[] { "ITEM" });
        }

        await sapClient.DeleteAsync($"Manufacturers({code})");
    }

    /// <summary>
    /// Counts items whose FirmCode equals the manufacturer code; DeleteAsync only tests this count
    /// against zero.
    /// </summary>
    private async Task<int> GetItemReferenceCountAsync(int code)
    {
        return await beasContext.Items
            .AsNoTracking()
            .CountAsync(x => x.FirmCode == code);
    }
}
