/*
 * Create, read, update and delete for scrap reasons keyed by ScrapId, working directly on the
 * BeasDbContext entity set. Results are produced by compiling the FromDbToDto expression and
 * running it on the entity in memory. Neither GetByKeyAsync nor the write methods run a second
 * query to build the DTO.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.ReasonForScrap;
using BeasBusiness.Models.ReasonForScrap;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.ReasonForScraps;

/// <summary>
/// Not partial: every member of this service is declared here.
/// </summary>
public class ReasonForScrapsService : IReasonForScrapsRepository
{
    private readonly BeasDbContext beasContext;

    public ReasonForScrapsService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }

    public async Task<ReasonForScrapDto?> GetByKeyAsync(string scrapId)
    {
        // Read without tracking because the entity is only mapped, never saved.
        ReasonForScrapDB? entity = await beasContext.ReasonForScraps
            .AsNoTracking()
            .FirstOrDefaultAsync(x => x.ScrapId == scrapId);

        if (entity == null)
        {
            return null;
        }

        // Compiles the mapping expression into a delegate on every call and applies it to the
        // loaded entity.
        return ReasonForScrapMapper.FromDbToDto.Compile()(entity);
    }

    /// <summary>
    /// No duplicate check is made here; a repeated ScrapId is left to the database when
    /// SaveChangesAsync runs.
    /// </summary>
    public async Task<ReasonForScrapDto> CreateAsync(ReasonForScrapDto dto, string currentUser)
    {
        DateTime now = DateTime.Now;

        // Null Active, LockDescription and CheckQuantity fall back to 1, 0 and 1. For example, a
        // DTO with only ScrapId " S1 " and a description is stored as "S1", active, not locked,
        // with the quantity check on.
        ReasonForScrapDB dbEntity = new()
        {
            ScrapId = dto.ScrapId.Trim(),
            Description = dto.Description,
            Active = dto.Active ?? 1,
            LockDescription = dto.LockDescription ?? 0,
            CheckQuantity = dto.CheckQuantity ?? 1,
            FilterProductionType = dto.FilterProductionType,
            FilterResourceId = dto.FilterResourceId,
            FilterPersonId = dto.FilterPersonId,
            BitmapName = dto.BitmapName,
            Color = dto.Color,
            UDF1 = dto.UDF1,
            UDF2 = dto.UDF2,
            UDF3 = dto.UDF3,
            UDF4 = dto.UDF4,
            CreatedTimestamp = now,
            CreatedUser = currentUser,
            ModifiedTimestamp = now,
            ModifiedUser = currentUser,
        };

        beasContext.ReasonForScraps.Add(dbEntity);
        await beasContext.SaveChangesAsync();

        // Mapped from the in-memory entity just saved, so values set by the database on insert are
        // not re-read.
        return ReasonForScrapMapper.FromDbToDto.Compile()(dbEntity);
    }

    public async Task<ReasonForScrapDto> UpdateAsync(string scrapId, ReasonForScrapDto dto, string currentUser)
    {
        ReasonForScrapDB? dbEntity = await beasContext.ReasonForScraps
            .FirstOrDefaultAsync(x => x.ScrapId == scrapId);

        if (dbEntity == null)
        {
            throw new KeyNotFoundException($"Reason for scrap with ID '{scrapId}' not found.");
        }

        // Unlike CreateAsync, no defaults apply, so null values in the DTO overwrite the stored
        // ones. ScrapId and the created fields are left unchanged.
        dbEntity.Description = dto.Description;
        dbEntity.Active = dto.Active;
        dbEntity.LockDescription = dto.LockDescription;
        dbEntity.CheckQuantity = dto.CheckQuantity;
        dbEntity.FilterProductionType = dto.FilterProductionType;
        dbEntity.FilterResourceId = dto.FilterResourceId;
        dbEntity.FilterPersonId = dto.FilterPersonId;
        dbEntity.BitmapName = dto.BitmapName;
        dbEntity.Color = dto.Color;
        dbEntity.UDF1 = dto.UDF1;
        dbEntity.UDF2 = dto.UDF2;
        dbEntity.UDF3 = dto.UDF3;
        dbEntity.UDF4 = dto.UDF4;
        dbEntity.ModifiedTimestamp = DateTime.Now;
        dbEntity.ModifiedUser = currentUser;

        await beasContext.SaveChangesAsync();

        return ReasonForScrapMapper.FromDbToDto.Compile()(dbEntity);
    }

    public async Task DeleteAsync(string scrapId)
    {
        ReasonForScrapDB? dbEntity = await beasContext.ReasonForScraps
            .FirstOrDefaultAsync(x => x.ScrapId == scrapId);

        if (dbEntity == null)
        {
            throw new KeyNotFoundException($"Reason for scrap with ID '{scrapId}' not found.");
        }

        beasContext.ReasonForScraps.Remove(dbEntity);
        await beasContext.SaveChangesAsync();
    }
}
