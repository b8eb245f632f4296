/*
 * Manages wage type records keyed by a trimmed code, moving data through DTO, domain and database
 * shapes via WageTypeMapper. Create and update map the DTO to a domain object and call Validate on
 * it before building the database entity. Both stamp audit fields with local time and the given
 * user. Deletion first confirms the row exists, then refuses if any personnel record, attendance
 * stamp or presence type still uses the code, and only then removes it.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.WageType;
using BeasBusiness.Models.Personnel;
using BeasBusiness.Models.WageType;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.WageTypes
{
    /// <summary>
    /// Service implementation for Wage Type entity. Referential integrity against
    /// personnel/attendance/presence records is enforced in-code.
    /// </summary>
    public class WageTypesService : IWageTypesRepository
    {
        private readonly BeasDbContext beasContext;

        public WageTypesService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }

        public async Task<WageTypeDto?> GetByKeyAsync(string wageType)
        {
            string trimmed = wageType.Trim();
            WageTypeDB? dbEntity = await beasContext.WageTypes
                .AsNoTracking()
                .FirstOrDefaultAsync(x => x.WageType == trimmed);

            if (dbEntity == null) return null;

            return WageTypeMapper.CompiledFromDbToDto(dbEntity);
        }

        public async Task<WageTypeDto> CreateAsync(WageTypeDto dto, string currentUser)
        {
            string trimmed = dto.WageType.Trim();

            // Duplicate check on the trimmed code, so "W1 " is rejected when "W1" exists.
            bool exists = await beasContext.WageTypes
                .AnyAsync(x => x.WageType == trimmed);

            if (exists)
            {
                throw new InvalidOperationException($"Wage type '{trimmed}' already exists.");
            }

            // Writes the trimmed code back into the caller's DTO before mapping, so the stored key
            // has no padding and the caller sees the change.
            dto.WageType = trimmed;

            WageTypeDomain domainEntity = WageTypeMapper.FromDtoToDomain(dto);
            // Validate runs before any database entity is built, so whatever it rejects stops the
            // create before anything is added to the context.
            domainEntity.Validate();

            // One local-time value fills both created and modified fields, so a new row starts
            // with them equal.
            DateTime now = DateTime.Now;
            WageTypeDB dbEntity = WageTypeMapper.FromDomainToDb(domainEntity);
            dbEntity.CreatedTimestamp = now;
            dbEntity.CreatedUser = currentUser;
            dbEntity.ModifiedTimestamp = now;
            dbEntity.ModifiedUser = currentUser;

            beasContext.WageTypes.Add(dbEntity);
            await beasContext.SaveChangesAsync();

            return WageTypeMapper.CompiledFromDbToDto(dbEntity);
        }

        public async Task<WageTypeDto?> UpdateAsync(string wageType, WageTypeDto dto, string currentUser)
        {
            string trimmed = wageType.Trim();

            WageTypeDB? dbEntity = await beasContext.WageTypes
                .FirstOrDefaultAsync(x => x.WageType == trimmed);

            // A missing key throws instead of returning null.
            if (dbEntity == null)
            {
                throw new KeyNotFoundException($"Wage type '{trimmed}' not found.");
            }

            // The key from the argument replaces whatever key the DTO carries, so an update cannot
            // rename a wage type.
            dto.WageType = trimmed;

            WageTypeDomain domainEntity = WageTypeMapper.FromDtoToDomain(dto);
            domainEntity.Validate();

            // Built only as a source of validated values; this new entity is never added to the
            // context.
            WageTypeDB updated = WageTypeMapper.FromDomainToDb(domainEntity);

            // Only the mutable columns are copied; the key itself is not changed.
            dbEntity.Description = updated.Description;
            dbEntity.KststId = updated.KststId;
            dbEntity.CostCarrier = updated.CostCarrier;
            dbEntity.Color = updated.Color;
            dbEntity.BitmapId = updated.BitmapId;
            dbEntity.UDF1 = updated.UDF1;
            dbEntity.UDF2 = updated.UDF2;
            dbEntity.UDF3 = updated.UDF3;
            dbEntity.UDF4 = updated.UDF4;
            // Created fields are left untouched; only the modified pair is refreshed.
            dbEntity.ModifiedTimestamp = DateTime.Now;
            dbEntity.ModifiedUser = currentUser;

            await beasContext.SaveChangesAsync();

            return WageTypeMapper.CompiledFromDbToDto(dbEntity);
        }

        public async Task DeleteAsync(string wageType)
        {
            string trimmed = wageType.Trim();

            WageTypeDB? dbEntity = await beasContext.WageTypes
                .FirstOrDefaultAsync(x => x.WageType == trimmed);

            if (dbEntity == null)
            {
                throw new KeyNotFoundException($"Wage type '{trimmed}' not found.");
            }

            // Runs after the existence check, so a missing code reports not found before any
            // reference query.
            await EnsureNotReferencedAsync(trimmed);

            beasContext.WageTypes.Remove(dbEntity);
            await beasContext.SaveChangesAsync();
        }

        /// <summary>
        /// Checks personnel, attendance stamps and presence types in that order and throws
        /// InvalidOperationException on the first table that uses the code; the later queries are
        /// then not run.
        /// </summary>
        private async Task EnsureNotReferencedAsync(string wageType)
        {
            bool referencedByPersonnel = await beasContext.Personnel
                .AnyAsync(x => x.WageType == wageType);

            if (referencedByPersonnel)
            {
                throw new InvalidOperationException(
                    $"Wage type '{wageType}' is referenced by a personnel record and cannot be deleted.");
            }

            bool referencedByAttendance = await beasContext.AttendanceStamps
                .AnyAsync(x => x.WageType == wageType);

            if (referencedByAttendance)
            {
                throw new InvalidOperationException(
                    $"Wage type '{wageType}' is referenced by an attendance stamp and cannot be deleted.");
            }

            bool referencedByPresenceType = await beasContext.PresenceTypes
                .AnyAsync(x => x.WageType == wageType);

            if (referencedByPresenceType)
            {
                throw new InvalidOperationException(
                    $"Wage type '{wageType}' is referenced by a presence type and cannot be deleted.");
            }
        }
    }
}
