/*
 * Keeps transit times per directed pair of source and destination resources, and reads a
 * system-wide default from the setup table. Every keyed method trims both ids before querying, so
 * padded ids from callers match stored rows. Create checks that both ids are given and that any
 * time is not negative, then rejects a pair that already exists. Update changes only the time
 * value and the audit fields. GetTransitTimeDefaultsAsync returns the configured value when it
 * parses and a fixed pair of values otherwise.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.Resource.TransitTime;
using BeasBusiness.Models.BeasSysSetup;
using BeasBusiness.Models.Resource.TransitTime;
using BeasBusiness.Services.Repositories.Entities;
using System.Globalization;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Resources.TransitTimes
{
    public class TransitTimesService : ITransitTimesRepository
    {
        /// <summary>
        /// The no-tracking projection lets callers compose filters that run in the database.
        /// </summary>
        public IQueryable<global::BeasBusiness.Models.Resource.TransitTime.TransitTimeDto> Get() => beasContext.TransitTimes.AsNoTracking().Select(global::BeasBusiness.Mappings.Entities.Resource.TransitTime.TransitTimeMapper.FromDbToDto);
        private readonly BeasDbContext beasContext;

        public TransitTimesService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }

        public async Task<TransitTimeDto?> GetByKeyAsync(string sourceResourceId, string destinationResourceId)
        {
            // Trimming here matches the trimmed ids that CreateAsync stores, so an id passed as "
            // A " still finds the row stored as "A".
            var source = sourceResourceId.Trim();
            var destination = destinationResourceId.Trim();

            var dbEntity = await beasContext.TransitTimes
                .AsNoTracking()
                .FirstOrDefaultAsync(x => x.SourceResourceId == source 
                                       && x.DestinationResourceId == destination);

            if (dbEntity == null)
            {
                return null;
            }

            return TransitTimeMapper.FromDbToDto.Compile()(dbEntity);
        }

        public async Task<TransitTimeDto> CreateAsync(TransitTimeDto dto, string currentUser)
        {
            ValidateTransitTime(dto, isCreate: true);

            // The null-forgiving operators hold because validation with isCreate true has already
            // thrown for null or blank ids.
            var source = dto.SourceResourceId!.Trim();
            var destination = dto.DestinationResourceId!.Trim();

            // The pair is directed, so A→B and B→A are separate rows, and each can exist without
            // the other.
            var exists = await beasContext.TransitTimes.AnyAsync(x => 
                x.SourceResourceId == source 
                && x.DestinationResourceId == destination);

            if (exists)
            {
                throw new InvalidOperationException($"Transit time from '{source}' to '{destination}' already exists.");
            }

            var now = DateTime.Now;

            var dbEntity = new BeasBusiness.Models.Resource.TransitTime.TransitTimeDB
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

            return TransitTimeMapper.FromDbToDto.Compile()(dbEntity);
        }

        public async Task<TransitTimeDto> UpdateAsync(string sourceResourceId, string destinationResourceId, TransitTimeDto dto, string currentUser)
        {
            // Passing isCreate false skips the id checks, since the key comes from the method
            // arguments and the DTO ids are ignored. Only the non-negative time rule applies.
            ValidateTransitTime(dto, isCreate: false);

            var source = sourceResourceId.Trim();
            var destination = destinationResourceId.Trim();

            // This query tracks the row, so setting its properties below is enough for
            // SaveChangesAsync to write them.
            var dbEntity = await beasContext.TransitTimes
                .FirstOrDefaultAsync(x => x.SourceResourceId == source 
                                       && x.DestinationResourceId == destination);

            if (dbEntity == null)
            {
                throw new KeyNotFoundException($"Transit time from '{source}' to '{destination}' not found.");
            }

            dbEntity.TransitTime = dto.TransitTime;
            dbEntity.ModifiedTimestamp = DateTime.Now;
            dbEntity.ModifiedUser = currentUser;

            await beasContext.SaveChangesAsync();

            return TransitTimeMapper.FromDbToDto.Compile()(dbEntity);
        }

        public async Task DeleteAsync(string sourceResourceId, string destinationResourceId)
        {
            var source = sourceResourceId.Trim();
            var destination = destinationResourceId.Trim();

            var dbEntity = await beasContext.TransitTimes
                .FirstOrDefaultAsync(x => x.SourceResourceId == source 
                                       && x.DestinationResourceId == destination);

            if (dbEntity == null)
            {
                throw new KeyNotFoundException($"Transit time from '{source}' to '{destination}' not found.");
            }

            beasContext.TransitTimes.Remove(dbEntity);
            await beasContext.SaveChangesAsync();
        }

        public async Task<TransitTimeDefaultDto> GetTransitTimeDefaultsAsync()
        {
            // arbplatz_ubgz is the system-wide default transit time between work centres.
            // Read from Beas_Sys_Setup (user '', variable arbplatz_ubgz).
            var raw = await beasContext.BeasSysSetup
                .AsNoTracking()
                .Where(x => x.User.Trim() == "" && x.VariableId.Trim() == "arbplatz_ubgz")
                .Select(x => x.Value)
                .FirstOrDefaultAsync();

            // The value is parsed with the invariant culture and float style. So "0.25" yields
            // 0.25 for both default and minimum, while "0,25" or any other text that fails to
            // parse falls through to the fixed pair.
            if (!string.IsNullOrWhiteSpace(raw)
                && decimal.TryParse(raw.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var configured))
            {
                return new TransitTimeDefaultDto
                {
                    DefaultTransitTime = configured,
                    MinimumTransitTime = configured
                };
            }

            // The fallback is used when no setup row exists, its value is blank, or it fails to
            // parse.
            return new TransitTimeDefaultDto
            {
                DefaultTransitTime = 0.5m,
                MinimumTransitTime = 0m
            };
        }

        /// <summary>
        /// A null transit time passes validation and is stored as null. Zero is allowed, and -0.1
        /// throws.
        /// </summary>
        private static void ValidateTransitTime(TransitTimeDto dto, bool isCreate)
        {
            if (isCreate && string.IsNullOrWhiteSpace(dto.SourceResourceId))
            {
                throw new ArgumentException("Source resource is required.");
            }

            if (isCreate && string.IsNullOrWhiteSpace(dto.DestinationResourceId))
            {
                throw new ArgumentException("Destination resource is required.");
            }

            if (dto.TransitTime.HasValue)
            {
                if (dto.TransitTime.Value < 0)
                {
                    throw new ArgumentException("Transit time must be greater than or equal to 0.");
                }
            }
        }
    }
}
