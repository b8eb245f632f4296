/*
 * Maintains transit times between a source and a destination resource, keyed by that pair, and
 * reads default transit values from the setup table. Every id is trimmed before querying, so stray
 * spaces around resource ids do not cause misses. Create and update share ValidateTransitTime.
 * Create also requires both ids and rejects an existing pair. Update and delete throw
 * EntityNotFoundException when the pair is absent, and update changes only the transit time and
 * the audit stamps.
 */
using System.Globalization;
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.Resource.TransitTime;
using BeasBusiness.Models.BeasSysSetup;
using BeasBusiness.Models.Resource.TransitTime;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Resources.TransitTimes;

public class TransitTimesService : ITransitTimesRepository
{
    private readonly BeasDbContext beasContext;

    public TransitTimesService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }

    /// <summary>
    /// The pair is directional: source A to destination B and source B to destination A are
    /// separate rows.
    /// </summary>
    public async Task<TransitTimeDto> GetByKeyAsync(
        string sourceResourceId,
        string destinationResourceId)
    {
        // Trim is called directly on both ids, so a null id throws before any query runs.
        string source = sourceResourceId.Trim();
        string destination = destinationResourceId.Trim();
        TransitTimeDB? entity = await beasContext.TransitTimes
            .AsNoTracking()
            .FirstOrDefaultAsync(x =>
                x.SourceResourceId == source &&
                x.DestinationResourceId == destination
            );

        if (entity == null)
        {
            return null;
        }

        return TransitTimeMapper.FromDbToDto.CompileCached()(entity);
    }

    public async Task<TransitTimeDto> CreateAsync(TransitTimeDto dto, string currentUser)
    {
        // Validation runs before trimming, so an id made only of spaces fails as Required instead
        // of being saved as an empty key.
        ValidateTransitTime(dto, isCreate: true);

        string source = dto.SourceResourceId.Trim();
        string destination = dto.DestinationResourceId.Trim();
        bool exists = await beasContext.TransitTimes
            .AnyAsync(x =>
                x.SourceResourceId == source &&
                x.DestinationResourceId == destination
            );
        if (exists)
        {
            throw new AlreadyExistsException(
                "TRANSIT_TIME",
                source,
                destination
            );
        }

        var now = DateTime.Now;
        var dbEntity = new TransitTimeDB
        {
            SourceResourceId = source,
            DestinationResourceId = destination,
            TransitTime = dto.TransitTime,
            CreatedTimestamp = now,
            CreatedUser = currentUser,
            ModifiedTimestamp = now,
            ModifiedUser = currentUser
        };

        beasContext.TransitTimes.Add(dbEntity);
        await beasContext.SaveChangesAsync();

        return TransitTimeMapper.FromDbToDto.CompileCached()(dbEntity);
    }

    public async Task<TransitTimeDto> UpdateAsync(
        string sourceResourceId,
        string destinationResourceId,
        TransitTimeDto dto,
        string currentUser)
    {
        // Passing isCreate false skips the id checks, because the key comes from the arguments
        // trimmed below and the DTO's ids are not used.
        ValidateTransitTime(dto, isCreate: false);

        string source = sourceResourceId.Trim();
        string destination = destinationResourceId.Trim();
        TransitTimeDB? dbEntity = await beasContext.TransitTimes
            .FirstOrDefaultAsync(x =>
                x.SourceResourceId == source &&
                x.DestinationResourceId == destination
            );

        if (dbEntity == null)
        {
            throw new EntityNotFoundException(
                "TRANSIT_TIME",
                source,
                destination
            );
        }

        dbEntity.TransitTime = dto.TransitTime;
        dbEntity.ModifiedTimestamp = DateTime.Now;
        dbEntity.ModifiedUser = currentUser;

        await beasContext.SaveChangesAsync();
        return TransitTimeMapper.FromDbToDto.CompileCached()(dbEntity);
    }

    public async Task DeleteAsync(
        string sourceResourceId,
        string destinationResourceId)
    {
        string source = sourceResourceId.Trim();
        string destination = destinationResourceId.Trim();
        TransitTimeDB? dbEntity = await beasContext.TransitTimes
            .FirstOrDefaultAsync(x =>
                x.SourceResourceId == source &&
                x.DestinationResourceId == destination
            );

        if (dbEntity == null)
        {
            throw new EntityNotFoundException(
                "TRANSIT_TIME",
                source,
                destination
            );
        }

        beasContext.TransitTimes.Remove(dbEntity);
        await beasContext.SaveChangesAsync();
    }

    public async Task<TransitTimeDefaultDto> GetTransitTimeDefaultsAsync()
    {
        // Reads the Value of the setup row whose User is blank after trimming and whose trimmed
        // VariableId equals the given name.
        string? raw = await beasContext.BeasSysSetup
            .AsNoTracking()
            .Where(x => x.User.Trim() == "" && x.VariableId.Trim() == "arbplatz_ubgz")
            .Select(x => x.Value)
            .FirstOrDefaultAsync();

        // The value is parsed with the invariant culture and float style. "0.25" gives 0.25 for
        // both the default and the minimum, while a comma form such as "0,25" fails to parse and
        // falls through to the fallback.
        if (!string.IsNullOrWhiteSpace(raw) &&
            decimal.TryParse(
                raw.Trim(),
                NumberStyles.Float,
                CultureInfo.InvariantCulture,
                out decimal val))
        {
            return new() { DefaultTransitTime = val, MinimumTransitTime = val };
        }

        // If there is no row, or the value is blank or cannot be parsed, the default is 0.5 and
        // the minimum 0.
        return new() { DefaultTransitTime = 0.5m, MinimumTransitTime = 0m };
    }

    private static void ValidateTransitTime(TransitTimeDto dto, bool isCreate)
    {
        if (isCreate && string.IsNullOrWhiteSpace(dto.SourceResourceId))
            throw FieldValidationException.Required(nameof(dto.SourceResourceId));
        if (isCreate && string.IsNullOrWhiteSpace(dto.DestinationResourceId))
            throw FieldValidationException.Required(nameof(dto.DestinationResourceId));

        // A null transit time passes, and UpdateAsync then writes that null to the row. Only
        // negative values are rejected, so 0 is allowed.
        if (dto.TransitTime.HasValue && dto.TransitTime.Value < 0)
        {
            throw new ArgumentException("Transit time must be greater than or equal to 0.");
        }
    }
}
