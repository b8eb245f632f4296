/*
 * Reads and writes interruption reason rows through the EF Core context and maps them to DTOs.
 * Reads use untracked queries. The two CFL reads share CflQuery, which keeps active reasons whose
 * comma-list filters admit the given resource type, resource and user; they differ only in
 * projection. Create refuses a duplicate trimmed id, stamps creation and modification with one
 * time and user, and defaults a null base-type filter to "all". Update and delete load a tracked
 * row, throw when the id is absent, and save at once.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.InterruptionReason;
using BeasBusiness.Models.InterruptionReason;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.InterruptionReasons;

public class InterruptionReasonsService(BeasDbContext beasContext) : IInterruptionReasonsRepository
{
    /// <summary>
    /// Projects with the mapper expression rather than a compiled delegate, so EF Core can
    /// translate the mapping into the query.
    /// </summary>
    public IQueryable<global::BeasBusiness.Models.InterruptionReason.InterruptionReasonDto> Get() => beasContext.InterruptionReasons.AsNoTracking().Select(global::BeasBusiness.Mappings.Entities.InterruptionReason.InterruptionReasonMapper.FromDbToDto);

    public IQueryable<InterruptionReasonDto> GetForCfl(string resourceType, string currentUser, string aplatzId) =>
        CflQuery(resourceType, currentUser, aplatzId).Select(InterruptionReasonMapper.FromDbToDto);

    /// <summary>
    /// Fills only id, description and the active flag. Because CflQuery keeps only "J" or "Y" rows,
    /// Active is true for every row returned here.
    /// </summary>
    public IQueryable<InterruptionReasonDto> GetForCflDropdown(string resourceType, string currentUser, string aplatzId) =>
        CflQuery(resourceType, currentUser, aplatzId).Select(x => new InterruptionReasonDto
        {
            ReasonId = x.ReasonId,
            Description = x.Description,
            Active = x.Active == "J" || x.Active == "Y"
        });

    /// <summary>
    /// Active reasons ("J" or "Y") whose filters let the context through. An empty filter, and a base
    /// type of "all", admit everything; otherwise the filter is a comma-separated list that must
    /// name the value. A context value left empty skips its filter.
    /// </summary>
    internal IQueryable<InterruptionReasonDB> CflQuery(string? resourceType, string? currentUser, string? aplatzId)
    {
        var query = beasContext.InterruptionReasons.AsNoTracking().Where(x => x.Active == "J" || x.Active == "Y");
        if (!string.IsNullOrWhiteSpace(resourceType))
        {
            // Wrapping both sides in commas matches whole entries only. For example, the filter
            // "A1, A10" becomes ",A1,A10,", which contains ",A1," but not ",A,".
            var type = "," + resourceType.Trim() + ",";
            query = query.Where(x => x.FilterBaseType == null || x.FilterBaseType.Trim() == "" || x.FilterBaseType.Trim() == "all"
                || ("," + x.FilterBaseType.Replace(" ", "") + ",").Contains(type));
        }
        // Unlike the base-type filter, the resource filter has no "all" wildcard; only a null or
        // blank filter admits every resource.
        if (!string.IsNullOrWhiteSpace(aplatzId))
        {
            var resource = "," + aplatzId.Trim() + ",";
            query = query.Where(x => x.FilterResourceId == null || x.FilterResourceId.Trim() == ""
                || ("," + x.FilterResourceId.Replace(" ", "") + ",").Contains(resource));
        }
        if (!string.IsNullOrWhiteSpace(currentUser))
        {
            var person = "," + currentUser.Trim() + ",";
            query = query.Where(x => x.FilterPersonId == null || x.FilterPersonId.Trim() == ""
                || ("," + x.FilterPersonId.Replace(" ", "") + ",").Contains(person));
        }
        return query;
    }

    /// <summary>
    /// Matches the id exactly, without trimming. The mapper expression is compiled so it can run on
    /// the in-memory entity, and null is returned when no row matches.
    /// </summary>
    public async Task<InterruptionReasonDto?> GetByKeyAsync(string reasonId)
    {
        var entity = await beasContext.InterruptionReasons
            .AsNoTracking()
            .FirstOrDefaultAsync(x => x.ReasonId == reasonId);

        return entity == null
            ? null
            : InterruptionReasonMapper.FromDbToDto.Compile()(entity);
    }

    public async Task<InterruptionReasonDto> CreateAsync(InterruptionReasonDto dto, string currentUser)
    {
        // The trimmed id is both checked and stored, so " R1 " collides with an existing "R1".
        var reasonId = dto.ReasonId.Trim();

        var exists = await beasContext.InterruptionReasons
            .AnyAsync(x => x.ReasonId == reasonId);

        if (exists)
            throw new AlreadyExistsException("INTERRUPTION_REASON", reasonId);

        var now = DateTime.Now;

        InterruptionReasonDB dbEntity = new()
        {
            ReasonId = reasonId,
            CreatedTimestamp = now,
            CreatedUser = currentUser,
            ModifiedTimestamp = now,
            ModifiedUser = currentUser,
        };

        // The mapper runs after the key and audit fields are set. The "all" default is applied
        // only afterwards, so it fills a base-type filter the DTO left null, while an empty string
        // is stored as is; CflQuery admits both.
        InterruptionReasonMapper.ApplyDtoToDb(dto, dbEntity);
        dbEntity.FilterBaseType ??= "all";

        beasContext.InterruptionReasons.Add(dbEntity);
        await beasContext.SaveChangesAsync();

        // Maps the entity just saved, so the caller gets the stored values.
        return InterruptionReasonMapper.FromDbToDto.Compile()(dbEntity);
    }

    /// <summary>
    /// Looks the row up by the untrimmed id. The entity is tracked, so SaveChanges writes whatever
    /// the mapper changed plus the new modification stamp. Creation fields are left alone, and no
    /// "all" default is applied here.
    /// </summary>
    public async Task<InterruptionReasonDto> UpdateAsync(string reasonId, InterruptionReasonDto dto, string currentUser)
    {
        var dbEntity = await beasContext.InterruptionReasons
            .FirstOrDefaultAsync(x => x.ReasonId == reasonId);

        if (dbEntity == null)
            throw new EntityNotFoundException("INTERRUPTION_REASON", reasonId);

        InterruptionReasonMapper.ApplyDtoToDb(dto, dbEntity);

        dbEntity.ModifiedTimestamp = DateTime.Now;
        dbEntity.ModifiedUser = currentUser;

        await beasContext.SaveChangesAsync();

        return InterruptionReasonMapper.FromDbToDto.Compile()(dbEntity);
    }

    /// <summary>
    /// Throws EntityNotFoundException rather than succeeding silently when the id is absent.
    /// </summary>
    public async Task DeleteAsync(string reasonId)
    {
        var dbEntity = await beasContext.InterruptionReasons
            .FirstOrDefaultAsync(x => x.ReasonId == reasonId);

        if (dbEntity == null)
            throw new EntityNotFoundException("INTERRUPTION_REASON", reasonId);

        beasContext.InterruptionReasons.Remove(dbEntity);
        await beasContext.SaveChangesAsync();
    }
}
