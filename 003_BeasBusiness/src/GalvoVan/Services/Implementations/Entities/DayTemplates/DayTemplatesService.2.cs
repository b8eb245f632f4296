/*
 * Reads, creates, updates and deletes day template rows. Keys are matched on trimmed text on both
 * sides, so padded stored values still match. Create and update pass the DTO through the mapper
 * into a domain object, validate it, and project it back to a row before saving. Delete refuses
 * while either of two other tables holds the same trimmed key.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.ShiftDefinition;
using BeasBusiness.Models.ShiftDefinition;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.DayTemplates;

/// <summary>
/// Entity service for the Day Templates master data (<c>TAGMUSTER</c>).
/// Mutations commit straight to BeasDbContext.
/// </summary>
public class DayTemplatesService : IDayTemplatesRepository
{
    private readonly BeasDbContext beasContext;

    public DayTemplatesService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }

    public async Task<DayTemplateDto?> GetByKeyAsync(string tagmusterId)
    {
        string trimmed = tagmusterId.Trim();
        // Read-only lookup, so the returned row is not tracked and later saves in this context
        // ignore it.
        var db = await beasContext.DayTemplates.AsNoTracking()
            .FirstOrDefaultAsync(x => x.TagmusterId.Trim() == trimmed);
        return db is null ? null : DayTemplateMapper.CompiledFromDbToDto(db);
    }

    public async Task<DayTemplateDto> CreateAsync(DayTemplateDto dto, string currentUser)
    {
        string trimmed = dto.TagmusterId.Trim();
        // Because both sides are trimmed, "A1" and a stored "A1 " count as the same key and the
        // create is refused.
        if (await beasContext.DayTemplates.AnyAsync(x => x.TagmusterId.Trim() == trimmed))
            throw new InvalidOperationException($"Day Template '{trimmed}' already exists.");

        dto.TagmusterId = trimmed;
        // DAY_TEMPLATE.COLOR_ID is NOT NULL, so default to 0.
        dto.ColorId ??= 0;
        var domain = DayTemplateMapper.FromDtoToDomain(dto);
        // Validation runs before any row is added, so a failure leaves the context untouched.
        domain.Validate();

        // One timestamp is used for both created and modified, so a new row shows equal values.
        var now = DateTime.Now;
        var db = DayTemplateMapper.FromDomainToDb(domain);
        db.CreatedTimestamp = now;
        db.CreatedUser = currentUser;
        db.ModifiedTimestamp = now;
        db.ModifiedUser = currentUser;

        beasContext.DayTemplates.Add(db);
        await beasContext.SaveChangesAsync();
        return DayTemplateMapper.CompiledFromDbToDto(db);
    }

    public async Task<DayTemplateDto> UpdateAsync(string tagmusterId, DayTemplateDto dto, string currentUser)
    {
        string trimmed = tagmusterId.Trim();
        // Tracked query, so the field assignments below are written by the SaveChangesAsync call
        // further down.
        var db = await beasContext.DayTemplates.FirstOrDefaultAsync(x => x.TagmusterId.Trim() == trimmed)
            ?? throw new KeyNotFoundException($"Day Template '{trimmed}' not found.");

        // The route key overrides whatever key the body carries.
        dto.TagmusterId = trimmed;
        // DAY_TEMPLATE.COLOR_ID is NOT NULL, so default to 0.
        dto.ColorId ??= 0;
        var domain = DayTemplateMapper.FromDtoToDomain(dto);
        domain.Validate();
        var projected = DayTemplateMapper.FromDomainToDb(domain);

        // Only these four columns and the modified audit fields are copied; the key and created
        // fields keep their stored values.
        db.Bez = projected.Bez;
        db.BitmapId = projected.BitmapId;
        db.ColorId = projected.ColorId;
        db.Locked = projected.Locked;
        db.ModifiedTimestamp = DateTime.Now;
        db.ModifiedUser = currentUser;

        await beasContext.SaveChangesAsync();
        return DayTemplateMapper.CompiledFromDbToDto(db);
    }

    public async Task DeleteAsync(string tagmusterId)
    {
        string trimmed = tagmusterId.Trim();
        var db = await beasContext.DayTemplates.FirstOrDefaultAsync(x => x.TagmusterId.Trim() == trimmed)
            ?? throw new KeyNotFoundException($"Day Template '{trimmed}' not found.");

        // Runs after the lookup, so a missing key reports KeyNotFoundException rather than a
        // reference conflict.
        await EnsureNotReferencedAsync(trimmed);

        beasContext.DayTemplates.Remove(db);
        await beasContext.SaveChangesAsync();
    }

    /// <summary>
    /// Both reference tables hold the TAGMUSTER-ID as a plain text column
    /// without an FK, so a raw delete could strand a definition's day pattern
    /// or point the calendar at a master that no longer exists.
    /// </summary>
    private async Task EnsureNotReferencedAsync(string tagmusterId)
    {
        bool inShiftWorkHours = await beasContext.ShiftWorkHours.AsNoTracking()
            .AnyAsync(x => x.TagmusterId.Trim() == tagmusterId);
        // The calendar is queried only when shift work hours has no match; its key column may be
        // null, hence the guard.
        bool inBeasKalender = !inShiftWorkHours && await beasContext.BeasKalenders.AsNoTracking()
            .AnyAsync(x => x.TagmusterId != null && x.TagmusterId.Trim() == tagmusterId);

        if (inShiftWorkHours || inBeasKalender)
            throw new InvalidOperationException(
                $"Day Template '{tagmusterId}' is referenced by Shift Definitions or the Calendar and cannot be deleted.");
    }
}
