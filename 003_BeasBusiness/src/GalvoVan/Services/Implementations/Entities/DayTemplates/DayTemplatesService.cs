/*
 * Provides lookup, create, update and delete for day templates over the EF Core context. Every key
 * lookup trims both the argument and the stored identifier, so padded and unpadded keys match.
 * Writes pass a DTO through the mapper into a domain object, call Validate on it, then map it to a
 * database row, with audit user and timestamps set here. Delete first finds the row, then checks
 * shift work hours, calendar days and layer plan positions in that order, and throws
 * EntityInUseException for the first one that still references the template.
 */
using System.Linq.Expressions;
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.ShiftDefinition;
using BeasBusiness.Models.BeasKalender;
using BeasBusiness.Models.Resource.LayerPlan;
using BeasBusiness.Models.ShiftDefinition;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.DayTemplates;

/// <summary>
/// EF-Core backed day-template service. The identifier column is
/// space-padded, so lookups compare the trimmed key; references
/// block deletion of templates still used by shifts, calendars, or plans.
/// </summary>
public class DayTemplatesService : IDayTemplatesRepository
{
    /// <summary>
    /// Returns an untracked, composable query projected through the mapper's expression. Callers
    /// can add filters and paging, and these are translated together with the projection.
    /// </summary>
    public IQueryable<global::BeasBusiness.Models.ShiftDefinition.DayTemplateDto> Get() => beasContext.DayTemplates.AsNoTracking().Select(global::BeasBusiness.Mappings.Entities.ShiftDefinition.DayTemplateMapper.FromDbToDto);
    private readonly BeasDbContext beasContext;

    public DayTemplatesService(BeasDbContext beasContext)
        => this.beasContext = beasContext;

    public async Task<DayTemplateDto?> GetByKeyAsync(string tagmusterId)
    {
        // Only the trimmed key is compared, with no upper-casing. Case handling is therefore left
        // to the database comparison, unlike the duplicate check in CreateAsync.
        string trimmed = tagmusterId.Trim();
        DayTemplateDB? db = await this.beasContext.DayTemplates.AsNoTracking()
            .FirstOrDefaultAsync(x => x.TagmusterId.Trim() == trimmed);
        // The row is materialized before mapping, so the compiled form of the mapper runs in
        // memory. An unknown key gives null rather than an exception.
        return db is null ? null : DayTemplateMapper.CompiledFromDbToDto(db);
    }

    public async Task<DayTemplateDto> CreateAsync(DayTemplateDto dto, string currentUser)
    {
        string trimmed = dto.TagmusterId.Trim();
        string upper = trimmed.ToUpperInvariant();
        // Both sides are trimmed and upper-cased, so an existing "ab " blocks a new "AB". The
        // exception carries the trimmed key as the caller typed it.
        if (await this.beasContext.DayTemplates.AnyAsync(x => x.TagmusterId.Trim().ToUpper() == upper))
        {
            throw new AlreadyExistsException("DAY_TEMPLATE", trimmed);
        }

        // The trimmed key is what gets stored and returned.
        dto.TagmusterId = trimmed;
        // A null colour becomes 0 before mapping, so validation and the stored row never see a
        // missing colour.
        dto.ColorId ??= 0;
        var domain = DayTemplateMapper.FromDtoToDomain(dto);
        // Validate runs before anything is added to the context. If it throws, nothing is written.
        domain.Validate();

        // One timestamp value fills both created and modified, so a new row shows them equal.
        DateTime now = DateTime.Now;
        var dbEntity = DayTemplateMapper.FromDomainToDb(domain);
        dbEntity.CreatedTimestamp = now;
        dbEntity.CreatedUser = currentUser;
        dbEntity.ModifiedTimestamp = now;
        dbEntity.ModifiedUser = currentUser;

        this.beasContext.DayTemplates.Add(dbEntity);
        await this.beasContext.SaveChangesAsync();

        // Mapping the saved entity returns the template as it was stored.
        return DayTemplateMapper.CompiledFromDbToDto(dbEntity);
    }

    public async Task<DayTemplateDto> UpdateAsync(string tagmusterId, DayTemplateDto dto, string currentUser)
    {
        string trimmed = tagmusterId.Trim();
        // No AsNoTracking here, because the field assignments below must be detected by
        // SaveChangesAsync.
        DayTemplateDB? db = await this.beasContext.DayTemplates
            .FirstOrDefaultAsync(x => x.TagmusterId.Trim() == trimmed);
        if (db is null)
        {
            throw new EntityNotFoundException("DAY_TEMPLATE", trimmed);
        }

        // The route key overrides any key in the body, so an update can never rename the template.
        dto.TagmusterId = trimmed;
        // A missing colour defaults to 0, as on create.
        dto.ColorId ??= 0;
        var domain = DayTemplateMapper.FromDtoToDomain(dto);
        domain.Validate();
        var mapped = DayTemplateMapper.FromDomainToDb(domain);

        // Only these four fields and the modified audit pair are copied. The key and the created
        // fields keep their stored values.
        db.Bez = mapped.Bez;
        db.BitmapId = mapped.BitmapId;
        db.ColorId = mapped.ColorId;
        db.Locked = mapped.Locked;
        db.ModifiedTimestamp = DateTime.Now;
        db.ModifiedUser = currentUser;

        await this.beasContext.SaveChangesAsync();
        return DayTemplateMapper.CompiledFromDbToDto(db);
    }

    public async Task DeleteAsync(string tagmusterId)
    {
        string trimmed = tagmusterId.Trim();
        DayTemplateDB? db = await this.beasContext.DayTemplates
            .FirstOrDefaultAsync(x => x.TagmusterId.Trim() == trimmed);
        if (db is null)
        {
            throw new EntityNotFoundException("DAY_TEMPLATE", trimmed);
        }

        // Runs after the existence check, so an unknown key reports not-found rather than in-use.
        // Runs before Remove, so a referenced template is never deleted.
        await this.EnsureNotReferencedAsync(trimmed);

        this.beasContext.DayTemplates.Remove(db);
        await this.beasContext.SaveChangesAsync();
    }

    private async Task EnsureNotReferencedAsync(string tagmusterId)
    {
        if (await this.beasContext.ShiftWorkHours.AsNoTracking().AnyAsync(ShiftWorkHourReferences(tagmusterId)))
        {
            throw new EntityInUseException("DAY_TEMPLATE", new object[] { tagmusterId }, new string[] { "SHIFT" });
        }

        if (await this.beasContext.BeasKalenders.AsNoTracking().AnyAsync(CalendarDayReferences(tagmusterId)))
        {
            throw new EntityInUseException("DAY_TEMPLATE", new object[] { tagmusterId }, new string[] { "CALENDAR_DAY" });
        }

        if (await this.beasContext.ResourceLayerPlanPositions.AsNoTracking().AnyAsync(LayerPlanPositionReferences(tagmusterId)))
        {
            throw new EntityInUseException("DAY_TEMPLATE", new object[] { tagmusterId }, new string[] { "RESOURCE_LAYER_PLAN" });
        }
    }

    /// <summary>
    /// Built as expressions so AnyAsync can translate them to SQL. Only the column side is trimmed,
    /// so callers must pass an already trimmed key.
    /// </summary>
    internal static Expression<Func<ShiftWorkHourDB, bool>> ShiftWorkHourReferences(string tagmusterId)
        => workHour => workHour.TagmusterId.Trim() == tagmusterId;

    /// <summary>
    /// The calendar column can be null, and days without a template are skipped before Trim is
    /// applied.
    /// </summary>
    internal static Expression<Func<BeasKalenderDB, bool>> CalendarDayReferences(string tagmusterId)
        => day => day.TagmusterId != null && day.TagmusterId.Trim() == tagmusterId;

    /// <summary>
    /// Layer plan positions hold the reference in DayPatternId.
    /// </summary>
    internal static Expression<Func<ResourceLayerPlanPosDB, bool>> LayerPlanPositionReferences(string tagmusterId)
        => position => position.DayPatternId.Trim() == tagmusterId;
}
