/*
 * Creates, reads, updates and deletes milestones identified by a code, stamping the acting user
 * and local time (DateTime.Now) on each write. Reads skip change tracking, while update and delete
 * load the tracked row by exact code, throw KeyNotFoundException when none exists and save at
 * once.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.Milestone;
using BeasBusiness.Models.Milestone;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Milestones;

public class MilestonesService(BeasDbContext beasContext) : IMilestonesRepository
{
    public async Task<MilestoneDto?> GetByKeyAsync(string code)
    {
        // The code is matched as given, but CreateAsync trims the code it stores, so a key with
        // surrounding spaces finds nothing and returns null.
        var e = await beasContext.Milestones.AsNoTracking()
            .FirstOrDefaultAsync(x => x.Code == code);
        return e is null ? null : MilestoneMapper.FromDbToDto.Compile()(e);
    }

    public async Task<MilestoneDto> CreateAsync(MilestoneDto dto, string currentUser)
    {
        // One captured time fills both created and modified stamps, so a new milestone starts with
        // them equal.
        var now = DateTime.Now;
        var dbEntity = new MilestoneDB
        {
            Code = dto.Code.Trim(),
            Description = dto.Description,
            BitmapName = dto.BitmapName,
            GroupId = dto.GroupId,
            ReceiptUser1 = dto.ReceiptUser1,
            ReceiptUser2 = dto.ReceiptUser2,
            ReceiptText = dto.ReceiptText,
            AlarmDay = dto.AlarmDay,
            DaysAfter = dto.DaysAfter,
            CreatedTimestamp = now,
            CreatedUser = currentUser,
            ModifiedTimestamp = now,
            ModifiedUser = currentUser,
        };

        beasContext.Milestones.Add(dbEntity);
        await beasContext.SaveChangesAsync();

        return MilestoneMapper.FromDbToDto.Compile()(dbEntity);
    }

    public async Task<MilestoneDto> UpdateAsync(string code, MilestoneDto dto, string currentUser)
    {
        // dto.Code and the created stamps are never written here, so a milestone cannot be renamed
        // through an update.
        var dbEntity = await beasContext.Milestones.FirstOrDefaultAsync(x => x.Code == code)
            ?? throw new KeyNotFoundException($"Milestone with code '{code}' not found.");

        dbEntity.Description = dto.Description;
        dbEntity.BitmapName = dto.BitmapName;
        dbEntity.GroupId = dto.GroupId;
        dbEntity.ReceiptUser1 = dto.ReceiptUser1;
        dbEntity.ReceiptUser2 = dto.ReceiptUser2;
        dbEntity.ReceiptText = dto.ReceiptText;
        dbEntity.AlarmDay = dto.AlarmDay;
        dbEntity.DaysAfter = dto.DaysAfter;
        dbEntity.ModifiedTimestamp = DateTime.Now;
        dbEntity.ModifiedUser = currentUser;

        await beasContext.SaveChangesAsync();
        return MilestoneMapper.FromDbToDto.Compile()(dbEntity);
    }

    public async Task DeleteAsync(string code)
    {
        // Unlike the menu deletes, an unknown code throws instead of returning quietly.
        var dbEntity = await beasContext.Milestones.FirstOrDefaultAsync(x => x.Code == code)
            ?? throw new KeyNotFoundException($"Milestone with code '{code}' not found.");

        beasContext.Milestones.Remove(dbEntity);
        await beasContext.SaveChangesAsync();
    }
}
