/*
 * Reads, creates, updates and deletes batch calculations in the database. Create and update both
 * turn the DTO into a domain object and validate it before any database work. They then copy its
 * fields onto the entity through ApplyDomain, so both paths store values the same way. Create
 * stamps the created and modified user and time, while update sets only the modified pair. Update
 * and delete load the tracked entity by id and throw EntityNotFoundException when it is missing.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.BatchCalculation;
using BeasBusiness.Models.BatchCalculation;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Services.Implementations.Entities.BatchCalculation;
public partial class BatchCalculationsService : IBatchCalculationsRepository
{
    /// <summary>
    /// The projection runs in the database on untracked rows, and GetByKeyAsync builds on it.
    /// </summary>
    public IQueryable<global::BeasBusiness.Models.BatchCalculation.BatchCalculationDto> Get() => beasContext.BatchCalculations.AsNoTracking().Select(global::BeasBusiness.Mappings.Entities.BatchCalculation.BatchCalculationMapper.FromDbToDto);
    private readonly BeasDbContext beasContext;
    public BatchCalculationsService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }

    /// <summary>
    /// Returns null rather than throwing when no row has the id.
    /// </summary>
    public Task<BatchCalculationDto?> GetByKeyAsync(int id) =>
        Get().FirstOrDefaultAsync(x => x.Id == id);

    public async Task<BatchCalculationDto> CreateAsync(BatchCalculationDto dto, string currentUser)
    {
        BatchCalculationDomain domain = BatchCalculationMapper.FromDtoToDomain(dto);
        // An invalid DTO throws here, before anything is added to the context.
        domain.Validate();

        // A single DateTime.Now read gives the created and modified stamps of a new row the same
        // value. It is local time, not UTC.
        DateTime now = DateTime.Now;
        BatchCalculationDB dbEntity = new()
        {
            CreatedTimestamp = now,
            CreatedUser = currentUser,
            ModifiedTimestamp = now,
            ModifiedUser = currentUser,
        };

        ApplyDomain(dbEntity, domain);

        beasContext.BatchCalculations.Add(dbEntity);
        await beasContext.SaveChangesAsync();

        // Compiles the same projection Get uses, through CompileCached, and runs it on the saved
        // entity in memory instead of querying again.
        return BatchCalculationMapper.FromDbToDto.CompileCached()(dbEntity);
    }

    public async Task<BatchCalculationDto> UpdateAsync(int id, BatchCalculationDto dto, string currentUser)
    {
        BatchCalculationDomain domain = BatchCalculationMapper.FromDtoToDomain(dto);
        domain.Validate();

        BatchCalculationDB? dbEntity = await beasContext.BatchCalculations
            .FirstOrDefaultAsync(x => x.Id == id);
        if (dbEntity == null)
        {
            throw new EntityNotFoundException("BATCH_CALCULATION", id);
        }

        ApplyDomain(dbEntity, domain);
        // The created fields keep their values; only the modified pair changes on update.
        dbEntity.ModifiedTimestamp = DateTime.Now;
        dbEntity.ModifiedUser = currentUser;

        // The entity was loaded with tracking, so saving writes the fields ApplyDomain changed.
        await beasContext.SaveChangesAsync();

        return BatchCalculationMapper.FromDbToDto.CompileCached()(dbEntity);
    }

    public async Task DeleteAsync(int id)
    {
        BatchCalculationDB? dbEntity = await beasContext.BatchCalculations
            .FirstOrDefaultAsync(x => x.Id == id);
        if (dbEntity == null)
        {
            throw new EntityNotFoundException("BATCH_CALCULATION", id);
        }

        // Remove and SaveChangesAsync run in the same call, so the row is deleted at once.
        beasContext.BatchCalculations.Remove(dbEntity);
        await beasContext.SaveChangesAsync();
    }

    /// <summary>
    /// Copies every editable field from the domain object, leaving id and audit fields to the
    /// callers. Create and update both rely on it, so a field missing here is stored by neither.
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
        // The price and part flags are stored as "J" or "N" strings. For example, ManufacturedPart
        // true becomes "J".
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
        // The option flags are stored as integers, 1 for true and 0 for false. For example,
        // SaveFull false becomes 0.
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
