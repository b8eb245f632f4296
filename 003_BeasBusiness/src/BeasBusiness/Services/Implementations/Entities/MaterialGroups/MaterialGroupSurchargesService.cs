/*
 * Creates, updates and deletes material group surcharge rows directly through BeasDbContext, each
 * row addressed by the combination of material group code, schema id and entry number. Update and
 * delete load the row as a tracked entity, so SaveChangesAsync writes the changed properties or
 * the removal. Create and update return the saved entity mapped back to a DTO.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.Item.MaterialGroup;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Mappings.Entities.Item.MaterialGroup;
using BeasBusiness.Others.Shared;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.MaterialGroups;

public class MaterialGroupSurchargesService : IMaterialGroupSurchargesRepository
{
    /// <summary>
    /// Projects through the mapper expression on a no-tracking query, leaving filtering and
    /// execution to the caller.
    /// </summary>
    public IQueryable<global::BeasBusiness.Models.Item.MaterialGroup.MaterialGroupSurchargeDto> Get() => beasContext.MaterialGroupSurcharges.AsNoTracking().Select(global::BeasBusiness.Mappings.Entities.Item.MaterialGroup.MaterialGroupSurchargeMapper.FromDBToDTO);
    private readonly BeasDbContext beasContext;

    public MaterialGroupSurchargesService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }

    public async Task<MaterialGroupSurchargeDto> CreateAsync(MaterialGroupSurchargeDto dto, string currentUser)
    {
        // Every field, including the three key parts, is copied from the DTO unchanged.
        var dbEntity = new MaterialGroupSurchargeDB
        {
            MaterialGroupCode = dto.MaterialGroupCode,
            SchemaId = dto.SchemaId,
            EntryNumber = dto.EntryNumber,
            FullCostsSurchargePercent = dto.FullCostsSurchargePercent,
            MarginalCostsPercent = dto.MarginalCostsPercent,
            FullCostsPercent = dto.FullCostsPercent,
            MarketCostsPercent = dto.MarketCostsPercent,
            MarginalCostsValue = dto.MarginalCostsValue,
            FullCostsValue = dto.FullCostsValue,
            FullCostsAccount = dto.FullCostsAccount,
            MarginalCostsAccount = dto.MarginalCostsAccount,
            AccountF = dto.AccountF
        };

        beasContext.MaterialGroupSurcharges.Add(dbEntity);
        await beasContext.SaveChangesAsync();

        // Maps the entity instance that was just saved, not the incoming DTO.
        return MaterialGroupSurchargeMapper.FromDBToDTO.CompileCached()(dbEntity);
    }

    public async Task<MaterialGroupSurchargeDto> UpdateAsync(string groupCode, string schemaId, int entryNumber, MaterialGroupSurchargeDto dto, string currentUser)
    {
        // No AsNoTracking here: the entity must be tracked so the property assignments below are
        // detected and written by SaveChangesAsync.
        var dbEntity = await beasContext.MaterialGroupSurcharges
            .FirstOrDefaultAsync(x => x.MaterialGroupCode == groupCode
                                   && x.SchemaId == schemaId
                                   && x.EntryNumber == entryNumber);

        if (dbEntity is null)
            throw new EntityNotFoundException("SURCHARGE", groupCode, schemaId, entryNumber);

        // Only the cost and account values are overwritten; the key fields stay as loaded, so a
        // different key inside the DTO is ignored.
        dbEntity.FullCostsSurchargePercent = dto.FullCostsSurchargePercent;
        dbEntity.MarginalCostsPercent = dto.MarginalCostsPercent;
        dbEntity.FullCostsPercent = dto.FullCostsPercent;
        dbEntity.MarketCostsPercent = dto.MarketCostsPercent;
        dbEntity.MarginalCostsValue = dto.MarginalCostsValue;
        dbEntity.FullCostsValue = dto.FullCostsValue;
        dbEntity.FullCostsAccount = dto.FullCostsAccount;
        dbEntity.MarginalCostsAccount = dto.MarginalCostsAccount;
        dbEntity.AccountF = dto.AccountF;

        await beasContext.SaveChangesAsync();

        return MaterialGroupSurchargeMapper.FromDBToDTO.CompileCached()(dbEntity);
    }

    public async Task DeleteAsync(string groupCode, string schemaId, int entryNumber)
    {
        // Same composite-key lookup as UpdateAsync; a missing row throws EntityNotFoundException
        // instead of being treated as already deleted.
        var dbEntity = await beasContext.MaterialGroupSurcharges
            .FirstOrDefaultAsync(x => x.MaterialGroupCode == groupCode
                                   && x.SchemaId == schemaId
                                   && x.EntryNumber == entryNumber);

        if (dbEntity is null)
            throw new EntityNotFoundException("SURCHARGE", groupCode, schemaId, entryNumber);

        beasContext.MaterialGroupSurcharges.Remove(dbEntity);
        await beasContext.SaveChangesAsync();
    }
}
