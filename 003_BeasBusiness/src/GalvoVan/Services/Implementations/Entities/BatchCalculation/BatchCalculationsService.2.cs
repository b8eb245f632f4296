/*
 * Creates, reads, updates and deletes batch calculation records keyed by integer Id. Create and
 * update convert the DTO into a domain object and validate it. ApplyDomain then copies its fields
 * onto a new or loaded entity before SaveChangesAsync. Results are mapped back from the saved
 * entity through the FromDbToDto expression, and reads filter the query returned by Get.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.BatchCalculation;
using BeasBusiness.Models.BatchCalculation;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.BatchCalculation;

public partial class BatchCalculationsService : IBatchCalculationsRepository
{
    private readonly BeasDbContext beasContext;

    public BatchCalculationsService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }

    public Task<BatchCalculationDto> GetByKeyAsync(int id)
    {
        // Yields null when no record has the Id, whereas update and delete throw
        // KeyNotFoundException in that case.
        return Get().FirstOrDefaultAsync(x => x.Id == id);
    }

    public async Task<BatchCalculationDto> CreateAsync(BatchCalculationDto dto, string currentUser)
    {
        var domain = BatchCalculationMapper.FromDtoToDomain(dto);
        // Validate runs before anything is added, so invalid input throws without changing the
        // context.
        domain.Validate();

        var now = DateTime.Now;
        // The created and modified fields share one timestamp; ApplyDomain sets the business
        // fields.
        var dbEntity = new BatchCalculationDB
        {
            CreatedTimestamp = now,
            CreatedUser = currentUser,
            ModifiedTimestamp = now,
            ModifiedUser = currentUser,
        };

        ApplyDomain(dbEntity, domain);

        beasContext.BatchCalculations.Add(dbEntity);
        await beasContext.SaveChangesAsync();

        // FromDbToDto is an expression, so Compile builds a delegate on every call and applies it
        // to the saved entity.
        return BatchCalculationMapper.FromDbToDto.Compile().Invoke(dbEntity);
    }

    public async Task<BatchCalculationDto> UpdateAsync(int id, BatchCalculationDto dto, string currentUser)
    {
        // Validation comes before the lookup, so invalid input throws even for an Id that does not
        // exist.
        var domain = BatchCalculationMapper.FromDtoToDomain(dto);
        domain.Validate();

        var dbEntity = await beasContext.BatchCalculations
            .FirstOrDefaultAsync(x => x.Id == id);
        if (dbEntity == null)
            throw new KeyNotFoundException($"Batch calculation with id '{id}' not found.");

        ApplyDomain(dbEntity, domain);

        // Only the modified audit fields change here; the created ones keep their stored values.
        dbEntity.ModifiedTimestamp = DateTime.Now;
        dbEntity.ModifiedUser = currentUser;

        await beasContext.SaveChangesAsync();

        return BatchCalculationMapper.FromDbToDto.Compile().Invoke(dbEntity);
    }

    public async Task DeleteAsync(int id)
    {
        // The entity must be loaded and tracked before Remove; a missing Id throws before anything
        // is deleted.
        var dbEntity = await beasContext.BatchCalculations
            .FirstOrDefaultAsync(x => x.Id == id);
        if (dbEntity == null)
            throw new KeyNotFoundException($"Batch calculation with id '{id}' not found.");

        beasContext.BatchCalculations.Remove(dbEntity);
        await beasContext.SaveChangesAsync();
    }

    /// <summary>
    /// Copies the business fields from the domain object onto the entity and leaves Id and the
    /// audit fields to the callers. Create and update share it, so both persist the same set of
    /// fields.
    /// </summary>
    private static void ApplyDomain(BatchCalculationDB dbEntity, BatchCalculationDomain domain)
    {
        dbEntity.ShortDescription = domain.ShortDescription;
        dbEntity.Type = domain.Type;
        dbEntity.Remark = domain.Remark;
        dbEntity.ItemCodeFrom = domain.ItemCodeFrom;
        dbEntity.ItemCodeTo = domain.ItemCodeTo;
        dbEntity.FilterItemUser = domain.FilterItemUser;
        dbEntity.FilterString = domain.FilterString;
        dbEntity.FilterIncomingGoods = domain.FilterIncomingGoods;
        dbEntity.ItemGroup = domain.ItemGroup;
        dbEntity.Group = domain.Group;
        dbEntity.ItemProperty = domain.ItemProperty;
        dbEntity.Variant = domain.Variant;
        // These flags are stored as the strings "J" and "N": true becomes "J" and false becomes
        // "N".
        dbEntity.EnterCalculationPrice = domain.EnterCalculationPrice ? "J" : "N";
        dbEntity.PriceListName = domain.PriceListName;
        dbEntity.PriceListNumber = domain.PriceListNumber;
        dbEntity.Reference = domain.Reference;
        dbEntity.CalculationPriceReference = domain.CalculationPriceReference;
        dbEntity.SchemaId = domain.SchemaId;
        dbEntity.MaterialValuation = domain.MaterialValuation;
        dbEntity.MaterialValuation2 = domain.MaterialValuation2;
        dbEntity.ManufacturedPart = domain.ManufacturedPart ? "J" : "N";
        dbEntity.PurchasedEnterCalculationPrice = domain.PurchasedEnterCalculationPrice ? "J" : "N";
        dbEntity.PurchasedPriceListName = domain.PurchasedPriceListName;
        dbEntity.PurchasedPriceListNumber = domain.PurchasedPriceListNumber;
        dbEntity.PurchasedReference = domain.PurchasedReference;
        dbEntity.PurchasedCalculationPriceReference = domain.PurchasedCalculationPriceReference;
        dbEntity.PurchasedSchemaId = domain.PurchasedSchemaId;
        dbEntity.PurchasedMaterialValuation = domain.PurchasedMaterialValuation;
        dbEntity.PurchasedMaterialValuation2 = domain.PurchasedMaterialValuation2;
        dbEntity.PurchasedPart = domain.PurchasedPart ? "J" : "N";
        // These flags are stored as integers instead, so OneLevel = true is saved as 1 and false
        // as 0.
        dbEntity.OneLevel = domain.OneLevel ? 1 : 0;
        dbEntity.OneLevelLinked = domain.OneLevelLinked ? 1 : 0;
        dbEntity.IncludeLockedItems = domain.IncludeLockedItems ? 1 : 0;
        dbEntity.AutomaticCalculation = domain.AutomaticCalculation ? 1 : 0;
        dbEntity.InOneTask = domain.InOneTask ? 1 : 0;
        dbEntity.CalculatePerWarehouse = domain.CalculatePerWarehouse ? 1 : 0;
        dbEntity.SpecialPrice = domain.SpecialPrice ? 1 : 0;
        dbEntity.BlanketAgreementPrice = domain.BlanketAgreementPrice ? 1 : 0;
        dbEntity.SaveFull = domain.SaveFull ? 1 : 0;
        dbEntity.WarehouseCodes = domain.WarehouseCodes;
        dbEntity.Vri = domain.Vri;
        dbEntity.ErrorFlag = domain.ErrorFlag;
        dbEntity.StatusInfo = domain.StatusInfo;
        dbEntity.VersionId = domain.VersionId;
    }
}
