/*
 * Persists material group surcharge rows through the shared BeasDbContext. Each method adds, edits
 * or removes one MaterialGroupSurchargeDB and then calls SaveChangesAsync itself, so each call
 * commits on its own. A row is identified by the three-part key of material group code, schema id
 * and entry number. UpdateAsync and DeleteAsync look the row up with that key and throw
 * KeyNotFoundException when no row matches. Create and update return a DTO built from the entity
 * after saving.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.Item.MaterialGroup;
using BeasBusiness.Models.Item.MaterialGroup;
using BeasBusiness.Services.Repositories;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.MaterialGroups
{
    /// <summary>
    /// Database-backed implementation of <see cref="IMaterialGroupSurchargesRepository"/>.
    /// </summary>
    public class MaterialGroupSurchargesService : IMaterialGroupSurchargesRepository
    {
        private readonly BeasDbContext beasContext;
        public MaterialGroupSurchargesService(
            BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }

        public async Task<MaterialGroupSurchargeDto> CreateAsync(
            MaterialGroupSurchargeDto dto,
            string currentUser)
        {
            // The three key fields come from the DTO, so the caller decides which group, schema
            // and entry number the new row gets.
            MaterialGroupSurchargeDB dbEntity = new MaterialGroupSurchargeDB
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
                AccountF = dto.AccountF,
            };

            beasContext.MaterialGroupSurcharges.Add(dbEntity);
            await beasContext.SaveChangesAsync();
            // Compiles the mapping expression into a delegate and runs it on the saved entity, so
            // the returned DTO carries the values as they stand after SaveChangesAsync.
            return MaterialGroupSurchargeMapper.FromDBToDTO.Compile().Invoke(dbEntity);
        }

        public async Task<MaterialGroupSurchargeDto> UpdateAsync(
            string groupCode,
            string schemaId,
            int entryNumber,
            MaterialGroupSurchargeDto dto,
            string currentUser)
        {
            // This is a tracked query (no AsNoTracking), so the change tracker detects the
            // property assignments below and SaveChangesAsync writes them.
            MaterialGroupSurchargeDB? dbEntity = await beasContext.MaterialGroupSurcharges
                .FirstOrDefaultAsync(x => x.MaterialGroupCode == groupCode
                    && x.SchemaId == schemaId
                    && x.EntryNumber == entryNumber);

            if (dbEntity == null)
                throw new KeyNotFoundException($"Surcharge with key ({groupCode}, {schemaId}, {entryNumber}) not found.");

            // Only cost and account fields are overwritten; the key fields of the found row stay
            // as they are, even if the DTO carries different ones.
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
            return MaterialGroupSurchargeMapper.FromDBToDTO.Compile().Invoke(dbEntity);
        }

        public async Task DeleteAsync(
            string groupCode,
            string schemaId,
            int entryNumber)
        {
            MaterialGroupSurchargeDB? dbEntity = await beasContext.MaterialGroupSurcharges
                .FirstOrDefaultAsync(x => x.MaterialGroupCode == groupCode
                    && x.SchemaId == schemaId
                    && x.EntryNumber == entryNumber);

            if (dbEntity == null)
                throw new KeyNotFoundException($"Surcharge with key ({groupCode}, {schemaId}, {entryNumber}) not found.");

            // Remove only marks the entity; the row is deleted when SaveChangesAsync runs on the
            // next line.
            beasContext.MaterialGroupSurcharges.Remove(dbEntity);
            await beasContext.SaveChangesAsync();
        }
    }
}
