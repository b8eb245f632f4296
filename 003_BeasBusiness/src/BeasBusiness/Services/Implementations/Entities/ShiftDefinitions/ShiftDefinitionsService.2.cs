/*
 * Manages shift definitions, each a header row in ShiftDefinitions with child work-hour rows in
 * ShiftWorkHours keyed by SchichtId plus TagmusterId. Every lookup trims both the stored column
 * and the argument, so padded keys still match. Create and update both map the DTO to a domain
 * object, validate it, stamp the audit fields, and save header and rows in a single
 * SaveChangesAsync. They then re-read the result through GetByKeyAsync. Delete first refuses
 * shifts still referenced by attendance or personnel records, then removes rows and header
 * together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.ShiftDefinition;
using BeasBusiness.Models.Personnel;
using BeasBusiness.Models.ShiftDefinition;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.ShiftDefinitions
{
    public class ShiftDefinitionsService : IShiftDefinitionsRepository
    {
        private readonly BeasDbContext beasContext;

        public ShiftDefinitionsService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }

        /// <summary>
        /// Sorting runs in the database, but AsEnumerable switches to in-memory mapping, so any
        /// filter a caller adds to the returned IQueryable runs in memory, not in SQL; only header
        /// fields are mapped here, as work hours are loaded only by GetByKeyAsync.
        /// </summary>
        public IQueryable<ShiftDefinitionDto> Get()
        {
            return beasContext.ShiftDefinitions
                .AsNoTracking()
                .OrderBy(x => x.Sortierung).ThenBy(x => x.SchichtId)
                .AsEnumerable()
                .Select(ShiftDefinitionMapper.HeaderToDto)
                .AsQueryable();
        }

        public async Task<ShiftDefinitionDto> GetByKeyAsync(string schichtId)
        {
            // A null schichtId throws here; the trimmed key is reused for the work-hour lookup so
            // both queries match the same padded values.
            var trimmed = schichtId.Trim();

            var header = await beasContext.ShiftDefinitions
                .AsNoTracking()
                .FirstOrDefaultAsync(x => x.SchichtId.Trim() == trimmed);

            if (header == null)
            {
                return null;
            }

            var dto = ShiftDefinitionMapper.HeaderToDto(header);
            dto.WorkHours = await LoadWorkHoursAsync(trimmed);
            return dto;
        }

        public async Task<ShiftDefinitionDto> CreateAsync(ShiftDefinitionDto dto, string currentUser)
        {
            // Comparing trimmed keys means " A1" is rejected as a duplicate of a stored "A1 ", and
            // the check runs before any validation.
            var trimmed = dto.SchichtId.Trim();

            var exists = await beasContext.ShiftDefinitions
                .AnyAsync(x => x.SchichtId.Trim() == trimmed);
            if (exists)
            {
                throw new InvalidOperationException($"Shift '{trimmed}' already exists.");
            }

            // Writing the trimmed key back into the DTO makes the domain object, and through it
            // the header, carry the trimmed value.
            dto.SchichtId = trimmed;
            var domain = ShiftDefinitionMapper.FromDtoToDomain(dto);
            domain.Validate();

            // One timestamp is shared by the header and every work-hour row, so on insert the
            // created and modified values are identical.
            var now = DateTime.Now;

            var header = new ShiftDefinitionDB { SchichtId = trimmed };
            ShiftDefinitionMapper.ApplyHeaderFields(domain, header);
            header.CreatedTimestamp = now;
            header.CreatedUser = currentUser;
            header.ModifiedTimestamp = now;
            header.ModifiedUser = currentUser;
            beasContext.ShiftDefinitions.Add(header);

            foreach (var wh in domain.WorkHours)
            {
                var row = new ShiftWorkHourDB
                {
                    TagmusterId = wh.TagmusterId.Trim(),
                    SchichtId = trimmed,
                    CreatedTimestamp = now,
                    CreatedUser = currentUser,
                    ModifiedTimestamp = now,
                    ModifiedUser = currentUser
                };
                ShiftDefinitionMapper.ApplyWorkHourFields(wh, row);
                beasContext.ShiftWorkHours.Add(row);
            }

            // Header and rows are committed in one save, and re-reading returns the stored state
            // with work hours ordered by TagmusterId.
            await beasContext.SaveChangesAsync();

            return await GetByKeyAsync(trimmed);
        }

        public async Task<ShiftDefinitionDto> UpdateAsync(string schichtId, ShiftDefinitionDto dto, string currentUser)
        {
            var trimmed = schichtId.Trim();

            // Loaded with tracking so the field changes applied below are persisted; the created
            // user and timestamp are left untouched.
            var existing = await beasContext.ShiftDefinitions
                .FirstOrDefaultAsync(x => x.SchichtId.Trim() == trimmed);
            if (existing == null)
            {
                throw new KeyNotFoundException($"Shift '{trimmed}' not found.");
            }

            dto.SchichtId = trimmed;
            var domain = ShiftDefinitionMapper.FromDtoToDomain(dto);
            domain.Validate();

            var now = DateTime.Now;

            ShiftDefinitionMapper.ApplyHeaderFields(domain, existing);
            existing.ModifiedTimestamp = now;
            existing.ModifiedUser = currentUser;

            // Work-hour changes are only staged here, so they commit in the same save as the
            // header changes.
            await SyncWorkHoursAsync(trimmed, domain.WorkHours, currentUser, now);

            await beasContext.SaveChangesAsync();

            return await GetByKeyAsync(trimmed);
        }

        public async Task DeleteAsync(string schichtId)
        {
            var trimmed = schichtId.Trim();

            var header = await beasContext.ShiftDefinitions
                .FirstOrDefaultAsync(x => x.SchichtId.Trim() == trimmed);
            if (header == null)
            {
                throw new KeyNotFoundException($"Shift '{trimmed}' not found.");
            }

            // Runs before anything is removed, so a referenced shift throws and leaves the
            // database unchanged.
            await EnsureNotReferencedAsync(trimmed);

            var rows = await beasContext.ShiftWorkHours
                .Where(d => d.SchichtId.Trim() == trimmed)
                .ToListAsync();

            beasContext.ShiftWorkHours.RemoveRange(rows);
            beasContext.ShiftDefinitions.Remove(header);

            await beasContext.SaveChangesAsync();
        }

        private async Task<List<ShiftWorkHourDto>> LoadWorkHoursAsync(string trimmedSchichtId)
        {
            // Read without tracking because the rows are only mapped to DTOs.
            var rows = await beasContext.ShiftWorkHours
                .AsNoTracking()
                .Where(d => d.SchichtId.Trim() == trimmedSchichtId)
                .OrderBy(d => d.TagmusterId)
                .ToListAsync();

            return rows.Select(ShiftDefinitionMapper.WorkHourToDto).ToList();
        }

        /// <summary>
        /// Reconciles stored rows with the incoming list by trimmed TagmusterId: for stored {A, B}
        /// and incoming {B, C}, A is removed, B is updated with new modified stamps, and C is
        /// inserted with created stamps set to now.
        /// </summary>
        private async Task SyncWorkHoursAsync(
            string trimmedSchichtId,
            List<ShiftWorkHourDto> incoming,
            string currentUser,
            DateTime now)
        {
            var existing = await beasContext.ShiftWorkHours
                .Where(d => d.SchichtId.Trim() == trimmedSchichtId)
                .ToListAsync();

            var incomingKeys = incoming.Select(r => r.TagmusterId.Trim()).ToHashSet();

            // Stored keys are trimmed too, so a padded stored key still counts as present in the
            // incoming set.
            foreach (var row in existing.Where(e => !incomingKeys.Contains(e.TagmusterId.Trim())))
            {
                beasContext.ShiftWorkHours.Remove(row);
            }

            foreach (var dto in incoming)
            {
                var key = dto.TagmusterId.Trim();
                // A linear search over the stored rows, one per incoming row; the result decides
                // between updating and inserting.
                var row = existing.FirstOrDefault(e => e.TagmusterId.Trim() == key);
                if (row != null)
                {
                    ShiftDefinitionMapper.ApplyWorkHourFields(dto, row);
                    row.ModifiedTimestamp = now;
                    row.ModifiedUser = currentUser;
                }
                else
                {
                    var newRow = new ShiftWorkHourDB
                    {
                        TagmusterId = key,
                        SchichtId = trimmedSchichtId,
                        CreatedTimestamp = now,
                        CreatedUser = currentUser,
                        ModifiedTimestamp = now,
                        ModifiedUser = currentUser
                    };
                    ShiftDefinitionMapper.ApplyWorkHourFields(dto, newRow);
                    beasContext.ShiftWorkHours.Add(newRow);
                }
            }
        }

        /// <summary>
        /// Rows with a null shift id are skipped; attendance is checked before the employees'
        /// default shift, and the first match throws, so its message names that reference.
        /// </summary>
        private async Task EnsureNotReferencedAsync(string schichtId)
        {
            var inAttendance = await beasContext.AttendanceTimes
                .AnyAsync(x => x.SchichtId != null && x.SchichtId.Trim() == schichtId);
            if (inAttendance)
            {
                throw new InvalidOperationException(
                    $"Shift '{schichtId}' is referenced by recorded attendance and cannot be deleted.");
            }

            var inPersonnel = await beasContext.Personnel
                .AnyAsync(x => x.Shift1Id != null && x.Shift1Id.Trim() == schichtId);
            if (inPersonnel)
            {
                throw new InvalidOperationException(
                    $"Shift '{schichtId}' is in use as an employee's default shift and cannot be deleted.");
            }
        }
    }
}
