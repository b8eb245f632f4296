/*
 * Reads, creates, updates and deletes material groups through BeasDbContext. CreateAsync and
 * UpdateAsync first run ValidateDto, which throws ArgumentException on bad input before any
 * database access. They then write the entity and stamp the audit fields with the caller's user
 * name and the UTC time. A missing code makes GetByKeyAsync return null but makes UpdateAsync and
 * DeleteAsync throw KeyNotFoundException. DeleteAsync refuses to remove a group that items or raw
 * materials still reference; otherwise it removes the group together with its surcharge rows in
 * one save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.Item.MaterialGroup;
using BeasBusiness.Models.Item;
using BeasBusiness.Models.Item.MaterialGroup;
using BeasBusiness.Models.Item.RawMaterial;
using BeasBusiness.Services.Repositories;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.MaterialGroups
{
    /// <summary>
    /// Database-backed implementation of <see cref="IMaterialGroupsRepository"/>.
    /// Uses Entity Framework Core to query the BEAS SQL Server database via <see cref="BeasDbContext"/>.
    /// Handles mapping from SQL entity models to business domain objects via explicit mapping expressions.
    /// </summary>
    public class MaterialGroupsService : IMaterialGroupsRepository
    {
        private readonly BeasDbContext beasContext;
        public MaterialGroupsService(
            BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }

        public async Task<MaterialGroupDto?> GetByKeyAsync(
            string code)
        {
            // A read-only query that loads the Surcharges navigation in the same round trip, so
            // the mapped DTO can include them; the code is matched as given, without trimming.
            MaterialGroupDB? dbEntity = await beasContext.MaterialGroups
                            .AsNoTracking()
                            .Include(x => x.Surcharges)
                            .FirstOrDefaultAsync(x => x.Code == code);

            if (dbEntity == null)
            {
                return null;
            }

            return MaterialGroupMapper.FromDbToDto.Compile().Invoke(dbEntity);
        }

        /// <summary>
        /// Throws ArgumentException on the first rule that fails. Code is only checked on create,
        /// since updates never change it. Optional strings pass when null, because a
        /// null-conditional Length compared with &gt; yields false; for example, a null Description
        /// skips its check.
        /// </summary>
        private static void ValidateDto(
            MaterialGroupDto dto,
            bool isCreate = false)
        {
            const int maxSurchargePercent = 100;

            if (isCreate)
            {
                if (string.IsNullOrWhiteSpace(dto.Code))
                    throw new ArgumentException("Code is required.");
                // The limit applies to the trimmed code, which is also what CreateAsync stores: "
                // AB12  " counts as 4 characters.
                if (dto.Code.Trim().Length > 20)
                    throw new ArgumentException("Code must not exceed 20 characters.");
            }

            if (dto.Description?.Length > 255)
                throw new ArgumentException("Description must not exceed 255 characters.");
            if (dto.FullCostsAccount?.Length > 15)
                throw new ArgumentException("Full costs account must not exceed 15 characters.");
            if (dto.MarginalCostsAccount?.Length > 15)
                throw new ArgumentException("Marginal costs account must not exceed 15 characters.");
            if (dto.AccountF?.Length > 15)
                throw new ArgumentException("Account F must not exceed 15 characters.");
            // Both bounds are inclusive, so 0 and 100 are accepted while -1 or 101 is rejected.
            if (dto.FullCostsSurchargePercent < 0 || dto.FullCostsSurchargePercent > maxSurchargePercent)
                throw new ArgumentException("Full costs surcharge percent must be between 0 and 100.");
            if (dto.MarginalCostsSurchargePercent < 0 || dto.MarginalCostsSurchargePercent > maxSurchargePercent)
                throw new ArgumentException("Marginal costs surcharge percent must be between 0 and 100.");
            if (dto.UDF1?.Length > 50)
                throw new ArgumentException("UDF1 must not exceed 50 characters.");
            if (dto.UDF2?.Length > 50)
                throw new ArgumentException("UDF2 must not exceed 50 characters.");
            if (dto.UDF3?.Length > 50)
                throw new ArgumentException("UDF3 must not exceed 50 characters.");
            if (dto.UDF4?.Length > 50)
                throw new ArgumentException("UDF4 must not exceed 50 characters.");
            if (dto.BitmapId?.Length > 50)
                throw new ArgumentException("Bitmap ID must not exceed 50 characters.");
        }

        public async Task<MaterialGroupDto> CreateAsync(
            MaterialGroupDto dto,
            string currentUser)
        {
            ValidateDto(dto, isCreate: true);

            // One timestamp is taken so that the Created and Modified values are identical on a
            // new row.
            var now = DateTime.UtcNow;

            MaterialGroupDB dbEntity = new MaterialGroupDB
            {
                Code = dto.Code.Trim(),
                Description = dto.Description,
                FullCostsSurchargePercent = dto.FullCostsSurchargePercent,
                MarginalCostsSurchargePercent = dto.MarginalCostsSurchargePercent,
                FullCostsAccount = dto.FullCostsAccount,
                MarginalCostsAccount = dto.MarginalCostsAccount,
                AccountF = dto.AccountF,
                UDF1 = dto.UDF1,
                UDF2 = dto.UDF2,
                UDF3 = dto.UDF3,
                UDF4 = dto.UDF4,
                BitmapId = dto.BitmapId,
                ColorId = dto.ColorId,
                CreatedTimestamp = now,
                CreatedUser = currentUser,
                ModifiedTimestamp = now,
                ModifiedUser = currentUser,
            };

            beasContext.MaterialGroups.Add(dbEntity);
            await beasContext.SaveChangesAsync();

            // Compiles the mapping expression and applies it to the entity just saved, so the
            // result holds the trimmed code and the audit values set above.
            return MaterialGroupMapper.FromDbToDto.Compile().Invoke(dbEntity);
        }

        public async Task<MaterialGroupDto> UpdateAsync(
            string code,
            MaterialGroupDto dto,
            string currentUser)
        {
            // Validation runs before the lookup, so invalid input fails with ArgumentException
            // even when the code does not exist.
            ValidateDto(dto, isCreate: false);

            MaterialGroupDB? dbEntity = await beasContext.MaterialGroups
                .FirstOrDefaultAsync(x => x.Code == code);

            if (dbEntity == null)
                throw new KeyNotFoundException($"MaterialGroup with code '{code}' not found.");

            // Code and the Created fields are left untouched; every other editable field is
            // replaced with the DTO value, including nulls.
            dbEntity.Description = dto.Description;
            dbEntity.FullCostsSurchargePercent = dto.FullCostsSurchargePercent;
            dbEntity.MarginalCostsSurchargePercent = dto.MarginalCostsSurchargePercent;
            dbEntity.FullCostsAccount = dto.FullCostsAccount;
            dbEntity.MarginalCostsAccount = dto.MarginalCostsAccount;
            dbEntity.AccountF = dto.AccountF;
            dbEntity.UDF1 = dto.UDF1;
            dbEntity.UDF2 = dto.UDF2;
            dbEntity.UDF3 = dto.UDF3;
            dbEntity.UDF4 = dto.UDF4;
            dbEntity.BitmapId = dto.BitmapId;
            dbEntity.ColorId = dto.ColorId;
            dbEntity.ModifiedTimestamp = DateTime.UtcNow;
            dbEntity.ModifiedUser = currentUser;

            await beasContext.SaveChangesAsync();

            return MaterialGroupMapper.FromDbToDto.Compile().Invoke(dbEntity);
        }

        public async Task DeleteAsync(
            string code)
        {
            MaterialGroupDB? dbEntity = await beasContext.MaterialGroups
                .FirstOrDefaultAsync(x => x.Code == code);

            if (dbEntity == null)
                throw new KeyNotFoundException($"MaterialGroup with code '{code}' not found.");

            // Two separate count queries check whether the group is still referenced; either count
            // above zero blocks the delete.
            int itemUsage = await beasContext.Items.CountAsync(i => i.MaterialGroupCode == code);
            int rawMaterialUsage = await beasContext.RawMaterials.CountAsync(r => r.GroupId == code);

            if (itemUsage + rawMaterialUsage > 0)
            {
                // Builds the message from the non-zero counts only. With 3 items and 0 raw
                // materials it reads "used in 3 item(s)"; with both non-zero it reads "used in 3
                // item(s) and 1 raw material(s)".
                var parts = new List<string>();

                if (itemUsage > 0)
                {
                    parts.Add($"{itemUsage} item(s)");
                }

                if (rawMaterialUsage > 0)
                {
                    parts.Add($"{rawMaterialUsage} raw material(s)");
                }

                throw new InvalidOperationException(
                    $"Material group '{code}' cannot be deleted because it is used in {string.Join(" and ", parts)}.");
            }

            // The group's surcharge rows are loaded and removed together with the group, so
            // SaveChangesAsync commits both in one call and no surcharge is left with the deleted
            // code.
            List<MaterialGroupSurchargeDB> surcharges = await beasContext.MaterialGroupSurcharges
                .Where(s => s.MaterialGroupCode == code)
                .ToListAsync();
            
            beasContext.MaterialGroupSurcharges.RemoveRange(surcharges);
            beasContext.MaterialGroups.Remove(dbEntity);
            await beasContext.SaveChangesAsync();
        }
    }
}
