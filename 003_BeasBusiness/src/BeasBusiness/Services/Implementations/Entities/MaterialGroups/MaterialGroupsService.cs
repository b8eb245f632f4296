/*
 * Manages material groups in BeasDbContext. Create and update run ValidateDto first and stamp the
 * user and UTC time; the Code rules are checked only on create, because updates take the key from
 * the code argument and never change it. GetByKeyAsync loads a group together with its surcharges.
 * DeleteAsync refuses groups still referenced by items or raw materials, then removes the group
 * and its surcharge rows in one save.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.Item.MaterialGroup;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Mappings.Entities.Item.MaterialGroup;
using BeasBusiness.Others.Shared;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.MaterialGroups;

public class MaterialGroupsService : IMaterialGroupsRepository
{
    /// <summary>
    /// Unlike GetByKeyAsync, no Include is applied; the query stays unexecuted so the caller can
    /// compose it.
    /// </summary>
    public IQueryable<global::BeasBusiness.Models.Item.MaterialGroup.MaterialGroupDto> Get() => beasContext.MaterialGroups.AsNoTracking().Select(global::BeasBusiness.Mappings.Entities.Item.MaterialGroup.MaterialGroupMapper.FromDbToDto);
    private readonly BeasDbContext beasContext;

    public MaterialGroupsService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }

    public async Task<MaterialGroupDto?> GetByKeyAsync(string code)
    {
        var entity = await beasContext.MaterialGroups
            .AsNoTracking()
            .Include(x => x.Surcharges)
            .FirstOrDefaultAsync(x => x.Code == code);

        if (entity is null)
            return null;

        return MaterialGroupMapper.FromDbToDto.CompileCached()(entity);
    }

    private static void ValidateDto(MaterialGroupDto dto, bool isCreate = false)
    {
        var errors = new FieldErrors();
        if (isCreate)
        {
            // Code rules apply only on create; the length is measured after trimming, so "  AB12
            // " counts as 4 characters against the limit of 20.
            errors.Required(nameof(dto.Code), dto.Code)
                  .MaxLength(nameof(dto.Code), dto.Code?.Trim(), 20);
        }
        // The rules are chained on one FieldErrors instance and ended with ThrowIfAny; the two
        // surcharge percentages must fall in the 0 to 100 range.
        errors.MaxLength(nameof(dto.Description), dto.Description, 255)
              .MaxLength(nameof(dto.FullCostsAccount), dto.FullCostsAccount, 15)
              .MaxLength(nameof(dto.MarginalCostsAccount), dto.MarginalCostsAccount, 15)
              .MaxLength(nameof(dto.AccountF), dto.AccountF, 15)
              .Range(nameof(dto.FullCostsSurchargePercent), dto.FullCostsSurchargePercent, 0m, 100m)
              .Range(nameof(dto.MarginalCostsSurchargePercent), dto.MarginalCostsSurchargePercent, 0m, 100m)
              .MaxLength(nameof(dto.UDF1), dto.UDF1, 50)
              .MaxLength(nameof(dto.UDF2), dto.UDF2, 50)
              .MaxLength(nameof(dto.UDF3), dto.UDF3, 50)
              .MaxLength(nameof(dto.UDF4), dto.UDF4, 50)
              .MaxLength(nameof(dto.BitmapId), dto.BitmapId, 50)
              .ThrowIfAny();
    }

    public async Task<MaterialGroupDto> CreateAsync(MaterialGroupDto dto, string currentUser)
    {
        ValidateDto(dto, isCreate: true);

        // Trimmed after validation, so the duplicate check, the stored key and the returned DTO
        // all use the same trimmed code.
        var code = dto.Code.Trim();

        var exists = await beasContext.MaterialGroups.AnyAsync(x => x.Code == code);
        if (exists)
            throw new AlreadyExistsException("MATERIAL_GROUP", code);

        // One timestamp is taken, so the created and modified values of a new row are identical.
        var now = DateTime.UtcNow;

        var dbEntity = new MaterialGroupDB
        {
            Code = code,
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
            ModifiedUser = currentUser
        };

        beasContext.MaterialGroups.Add(dbEntity);
        await beasContext.SaveChangesAsync();

        return MaterialGroupMapper.FromDbToDto.CompileCached()(dbEntity);
    }

    public async Task<MaterialGroupDto> UpdateAsync(string code, MaterialGroupDto dto, string currentUser)
    {
        ValidateDto(dto);

        // Tracked lookup by the raw code argument; the DTO's own Code is never read during an
        // update.
        var dbEntity = await beasContext.MaterialGroups.FirstOrDefaultAsync(x => x.Code == code);
        if (dbEntity is null)
            throw new EntityNotFoundException("MATERIAL_GROUP", code);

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
        // Only the modified stamp is refreshed; CreatedTimestamp and CreatedUser keep their stored
        // values.
        dbEntity.ModifiedTimestamp = DateTime.UtcNow;
        dbEntity.ModifiedUser = currentUser;

        await beasContext.SaveChangesAsync();

        return MaterialGroupMapper.FromDbToDto.CompileCached()(dbEntity);
    }

    public async Task DeleteAsync(string code)
    {
        var dbEntity = await beasContext.MaterialGroups.FirstOrDefaultAsync(x => x.Code == code);
        if (dbEntity is null)
            throw new EntityNotFoundException("MATERIAL_GROUP", code);

        // Check for usage by Items
        var usedByItems = await beasContext.Items.AnyAsync(i => i.MaterialGroupCode == code);

        // Check for usage by RawMaterials
        var usedByRawMaterials = await beasContext.RawMaterials.AnyAsync(r => r.GroupId == code);

        if (usedByItems || usedByRawMaterials)
        {
            // Names every table that still references the group: a group used only by raw
            // materials gives ["RAW_MATERIAL"], and one used by both gives ["ITEM",
            // "RAW_MATERIAL"].
            var tables = (usedByItems && usedByRawMaterials)
                ? new[] { "ITEM", "RAW_MATERIAL" }
                : new[] { usedByItems ? "ITEM" : "RAW_MATERIAL" };
            throw new EntityInUseException("MATERIAL_GROUP", new object[] { code }, tables);
        }

        // Delete the child surcharge rows before the parent.
        var surcharges = await beasContext.MaterialGroupSurcharges
            .Where(s => s.MaterialGroupCode == code)
            .ToListAsync();

        beasContext.MaterialGroupSurcharges.RemoveRange(surcharges);
        beasContext.MaterialGroups.Remove(dbEntity);

        // Both removals are written by this single SaveChangesAsync call, so the surcharges and
        // the group are deleted in one save.
        await beasContext.SaveChangesAsync();
    }
}
