/*
 * Reads, creates, updates and deletes production type rows in BeasDbContext by their Code, and
 * returns them as DTOs built by ProductionTypeMapper.FromDbToDto. The lookup uses a no-tracking
 * query and returns null when nothing matches. Update and delete load a tracked entity, change or
 * remove it, then save, and throw KeyNotFoundException when no row matches. Create and update
 * stamp the audit fields with local time and the caller's user name.
 */
using System.Linq;
using BeasBusiness.Data;
using BeasBusiness.Models.ProductionType;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Mappings.Entities.ProductionType;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.ProductionTypes;

public class ProductionTypesService : IProductionTypesRepository
{
    /// <summary>
    /// The single context injected by the constructor; every query and SaveChangesAsync call in
    /// this class goes through it.
    /// </summary>
    private readonly BeasDbContext beasContext;

    public ProductionTypesService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }

    public async Task<ProductionTypeDto?> GetByKeyAsync(string code)
    {
        // No tracking is needed because the entity is only mapped and returned. The code is
        // compared as given, without trimming.
        ProductionTypeDB? dbEntity = await beasContext.ProductionTypes
            .AsNoTracking()
            .FirstOrDefaultAsync(x => x.Code == code);

        if (dbEntity == null)
        {
            return null;
        }

        // FromDbToDto is an expression, so Compile turns it into a delegate that runs in memory on
        // the loaded entity; this happens on every call.
        return ProductionTypeMapper.FromDbToDto.Compile().Invoke(dbEntity);
    }

    public async Task<ProductionTypeDto> CreateAsync(ProductionTypeDto dto, string currentUser)
    {
        // Taken once so that CreatedTimestamp and ModifiedTimestamp are equal on a new row; it is
        // local time, not UTC.
        DateTime now = DateTime.Now;

        // Only Code is trimmed, so " PT1 " is stored as "PT1"; every other field is copied from
        // the DTO unchanged. A null dto.Code throws NullReferenceException before anything is
        // added.
        ProductionTypeDB dbEntity = new ProductionTypeDB
        {
            Code = dto.Code.Trim(),
            Description = dto.Description,
            TimeCalculate = dto.TimeCalculate,
            Locked = dto.Locked,
            OverheadCosts = dto.OverheadCosts,
            WipDiff = dto.WipDiff,
            PlanningOrder = dto.PlanningOrder,
            BitmapClose = dto.BitmapClose,
            BitmapLock = dto.BitmapLock,
            ColorNumber = dto.ColorNumber,
            Invisible = dto.Invisible,
            EditInWorkOrder = dto.EditInWorkOrder,
            ProjectOrder = dto.ProjectOrder,
            ProductionValuation = dto.ProductionValuation,
            ProductionValuation2 = dto.ProductionValuation2,
            PostingPriceMethod = dto.PostingPriceMethod,
            ExpandAll = dto.ExpandAll,
            PostInPrice = dto.PostInPrice,
            PostInBatchManually = dto.PostInBatchManually,
            ProductionPostingType = dto.ProductionPostingType,
            UDF1 = dto.UDF1,
            UDF2 = dto.UDF2,
            UDF3 = dto.UDF3,
            UDF4 = dto.UDF4,
            CanCreateForLockedVersion = dto.CanCreateForLockedVersion,
            CreatedTimestamp = now,
            CreatedUser = currentUser,
            ModifiedTimestamp = now,
            ModifiedUser = currentUser,
        };

        beasContext.ProductionTypes.Add(dbEntity);
        // Mapping happens after the save, so the returned DTO shows the entity as it stands once
        // EF has written it.
        await beasContext.SaveChangesAsync();

        return ProductionTypeMapper.FromDbToDto.Compile().Invoke(dbEntity);
    }

    public async Task<ProductionTypeDto> UpdateAsync(string code, ProductionTypeDto dto, string currentUser)
    {
        // This query tracks the entity so that the assignments below are picked up by the change
        // tracker and written by SaveChangesAsync.
        ProductionTypeDB? dbEntity = await beasContext.ProductionTypes
            .FirstOrDefaultAsync(x => x.Code == code);

        if (dbEntity == null)
        {
            throw new KeyNotFoundException($"Production type with code '{code}' not found.");
        }

        // Code and the Created audit pair are never touched; only these attributes and the
        // Modified pair change.
        dbEntity.Description = dto.Description;
        dbEntity.TimeCalculate = dto.TimeCalculate;
        dbEntity.Locked = dto.Locked;
        dbEntity.OverheadCosts = dto.OverheadCosts;
        dbEntity.WipDiff = dto.WipDiff;
        dbEntity.PlanningOrder = dto.PlanningOrder;
        dbEntity.BitmapClose = dto.BitmapClose;
        dbEntity.BitmapLock = dto.BitmapLock;
        dbEntity.ColorNumber = dto.ColorNumber;
        dbEntity.Invisible = dto.Invisible;
        dbEntity.EditInWorkOrder = dto.EditInWorkOrder;
        dbEntity.ProjectOrder = dto.ProjectOrder;
        dbEntity.ProductionValuation = dto.ProductionValuation;
        dbEntity.ProductionValuation2 = dto.ProductionValuation2;
        dbEntity.PostingPriceMethod = dto.PostingPriceMethod;
        dbEntity.ExpandAll = dto.ExpandAll;
        dbEntity.PostInPrice = dto.PostInPrice;
        dbEntity.PostInBatchManually = dto.PostInBatchManually;
        dbEntity.ProductionPostingType = dto.ProductionPostingType;
        dbEntity.UDF1 = dto.UDF1;
        dbEntity.UDF2 = dto.UDF2;
        dbEntity.UDF3 = dto.UDF3;
        dbEntity.UDF4 = dto.UDF4;
        dbEntity.CanCreateForLockedVersion = dto.CanCreateForLockedVersion;
        // A fresh local timestamp marks the update; CreatedTimestamp keeps its original value.
        dbEntity.ModifiedTimestamp = DateTime.Now;
        dbEntity.ModifiedUser = currentUser;

        await beasContext.SaveChangesAsync();

        return ProductionTypeMapper.FromDbToDto.Compile().Invoke(dbEntity);
    }

    public async Task DeleteAsync(string code)
    {
        ProductionTypeDB? dbEntity = await beasContext.ProductionTypes
            .FirstOrDefaultAsync(x => x.Code == code);

        if (dbEntity == null)
        {
            throw new KeyNotFoundException($"Production type with code '{code}' not found.");
        }

        // Remove marks the tracked entity as deleted, and the save issues the delete; no reference
        // checks are made first.
        beasContext.ProductionTypes.Remove(dbEntity);
        await beasContext.SaveChangesAsync();
    }
}
