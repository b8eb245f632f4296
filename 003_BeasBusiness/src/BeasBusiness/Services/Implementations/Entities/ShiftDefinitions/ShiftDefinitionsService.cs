/*
 * Reads and writes shift definition headers and their work hour rows through BeasDbContext. Keys
 * are always matched on trimmed values, and CreateAsync also rejects duplicates
 * case-insensitively. Create and update share one path: map the DTO to a domain object, default
 * Berechnungab, validate, stamp audit fields, and stage header and row changes. They then save
 * once and return a fresh read through GetByKeyAsync. Update reconciles rows by TagmusterId.
 * Delete refuses while any of several tables still points at the shift, then removes rows and
 * header in one save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.ShiftDefinition;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Models.Personnel;
using BeasBusiness.Models.ShiftDefinition;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.ShiftDefinitions
{
    /// <summary>
    /// EF Core repository for shift definitions (Schicht) and their work hour
    /// lines (Schicht_AZ).
    /// </summary>
    public class ShiftDefinitionsService : IShiftDefinitionsRepository
    {
        /// <summary>
        /// Every write method stages all of its header and row changes on this one context and
        /// commits them with a single SaveChangesAsync call.
        /// </summary>
        private readonly BeasDbContext beasContext;

        public ShiftDefinitionsService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }

        // =============================================================================
        // Read
        // =============================================================================

        public IQueryable<ShiftDefinitionDto> Get()
        {
            // Sorting runs in the database, but AsEnumerable pulls every header into memory before
            // mapping. Any filter a caller adds to the returned IQueryable therefore runs in
            // memory, not as SQL, and WorkHours are not loaded here.
            return beasContext.ShiftDefinitions
                .AsNoTracking()
                .OrderBy(x => x.Sortierung)
                .ThenBy(x => x.SchichtId)
                .AsEnumerable()
                .Select(ShiftDefinitionMapper.HeaderToDto)
                .AsQueryable();
        }

        public async Task<ShiftDefinitionDto?> GetByKeyAsync(string schichtId)
        {
            // A null schichtId throws here before any query runs; the trimmed value is reused for
            // the work hour lookup.
            string trimmed = schichtId.Trim();

            // Only the column side is trimmed in SQL and the argument was trimmed above, so ' A1 '
            // and 'A1' match; case handling is left to the database comparison.
            ShiftDefinitionDB? header = await beasContext.ShiftDefinitions
                .AsNoTracking()
                .FirstOrDefaultAsync(x => x.SchichtId.Trim() == trimmed);

            if (header == null)
            {
                return null;
            }

            ShiftDefinitionDto dto = ShiftDefinitionMapper.HeaderToDto(header);
            // Rows come from a second query on the same trimmed key, ordered by TagmusterId.
            dto.WorkHours = await LoadWorkHoursAsync(trimmed);
            return dto;
        }

        // =============================================================================
        // Create
        // =============================================================================

        public async Task<ShiftDefinitionDto> CreateAsync(ShiftDefinitionDto dto, string currentUser)
        {
            string trimmed = dto.SchichtId.Trim();
            // The duplicate check compares upper-cased trimmed ids on both sides, so creating 'a1'
            // fails when 'A1 ' already exists.
            string upper = trimmed.ToUpperInvariant();

            bool duplicate = await beasContext.ShiftDefinitions
                .AnyAsync(x => x.SchichtId.Trim().ToUpper() == upper);
            if (duplicate)
            {
                throw new AlreadyExistsException("SHIFT", new object[] { trimmed });
            }

            // The trimmed id is written back into the DTO before mapping, so the domain object,
            // the header and every row carry the same key.
            dto.SchichtId = trimmed;
            ShiftDefinitionDomain domain = ShiftDefinitionMapper.FromDtoToDomain(dto);
            // Defaults run before Validate, so a blank Berechnungab with a nonzero
            // Berechnungsdatum is validated as '00:00'.
            ApplyDesktopDefaults(domain);
            domain.Validate();

            // One local timestamp is shared by the header and all rows, so every record in this
            // save gets identical created and modified times.
            DateTime now = DateTime.Now;

            ShiftDefinitionDB headerDb = new ShiftDefinitionDB
            {
                SchichtId = trimmed
            };
            // The key is set in the initializer; ApplyHeaderFields then copies the other header
            // fields from the validated domain object.
            ShiftDefinitionMapper.ApplyHeaderFields(domain, headerDb);
            headerDb.CreatedTimestamp = now;
            headerDb.CreatedUser = currentUser;
            headerDb.ModifiedTimestamp = now;
            headerDb.ModifiedUser = currentUser;

            beasContext.ShiftDefinitions.Add(headerDb);

            // Rows are taken from the domain object, not the raw DTO; each TagmusterId is trimmed
            // before it is stored.
            foreach (ShiftWorkHourDto row in domain.WorkHours)
            {
                ShiftWorkHourDB rowDb = new ShiftWorkHourDB
                {
                    TagmusterId = row.TagmusterId.Trim(),
                    SchichtId = trimmed,
                    CreatedTimestamp = now,
                    CreatedUser = currentUser,
                    ModifiedTimestamp = now,
                    ModifiedUser = currentUser
                };
                ShiftDefinitionMapper.ApplyWorkHourFields(row, rowDb);
                beasContext.ShiftWorkHours.Add(rowDb);
            }

            // Header and rows are inserted together in this one call.
            await beasContext.SaveChangesAsync();

            // Re-reading returns what the database holds after the save, with rows ordered. The
            // null-forgiving operator relies on the header just saved being found under the
            // trimmed key.
            return (await GetByKeyAsync(trimmed))!;
        }

        // =============================================================================
        // Update
        // =============================================================================

        public async Task<ShiftDefinitionDto> UpdateAsync(string schichtId, ShiftDefinitionDto dto, string currentUser)
        {
            string trimmed = schichtId.Trim();
            // The header is loaded with tracking, so the field changes made below are written by
            // the later SaveChangesAsync.
            ShiftDefinitionDB? headerDb = await beasContext.ShiftDefinitions
                .FirstOrDefaultAsync(x => x.SchichtId.Trim() == trimmed);
            if (headerDb == null)
            {
                throw new EntityNotFoundException("SHIFT", new object[] { trimmed });
            }

            // The key from the argument replaces any id in the body, so an update cannot rename a
            // shift.
            dto.SchichtId = trimmed;
            ShiftDefinitionDomain domain = ShiftDefinitionMapper.FromDtoToDomain(dto);
            ApplyDesktopDefaults(domain);
            domain.Validate();

            DateTime now = DateTime.Now;

            // Created fields are left untouched; only the modified stamp is refreshed.
            ShiftDefinitionMapper.ApplyHeaderFields(domain, headerDb);
            headerDb.ModifiedTimestamp = now;
            headerDb.ModifiedUser = currentUser;

            // Row sync only stages changes; nothing is written until the SaveChangesAsync below,
            // so header and rows commit together.
            await SyncWorkHoursAsync(trimmed, domain.WorkHours, currentUser, now);

            await beasContext.SaveChangesAsync();

            return (await GetByKeyAsync(trimmed))!;
        }

        // =============================================================================
        // Delete
        // =============================================================================

        public async Task DeleteAsync(string schichtId)
        {
            string trimmed = schichtId.Trim();
            ShiftDefinitionDB? header = await beasContext.ShiftDefinitions
                .FirstOrDefaultAsync(x => x.SchichtId.Trim() == trimmed);
            if (header == null)
            {
                throw new EntityNotFoundException("SHIFT", new object[] { trimmed });
            }

            // Reference checks run before anything is removed, so a shift that is still in use
            // keeps its header and rows.
            await EnsureNotReferencedAsync(trimmed);

            List<ShiftWorkHourDB> rows = await beasContext.ShiftWorkHours
                .Where(d => d.SchichtId.Trim() == trimmed)
                .ToListAsync();
            // Rows are removed explicitly in the same save as the header.
            beasContext.ShiftWorkHours.RemoveRange(rows);
            beasContext.ShiftDefinitions.Remove(header);
            await beasContext.SaveChangesAsync();
        }

        // =============================================================================
        // Helpers
        // =============================================================================

        private async Task<List<ShiftWorkHourDto>> LoadWorkHoursAsync(string trimmedSchichtId)
        {
            // Ordering uses the stored TagmusterId as it is, not the trimmed one.
            List<ShiftWorkHourDB> rows = await beasContext.ShiftWorkHours
                .AsNoTracking()
                .Where(d => d.SchichtId.Trim() == trimmedSchichtId)
                .OrderBy(d => d.TagmusterId)
                .ToListAsync();
            return rows.Select(ShiftDefinitionMapper.WorkHourToDto).ToList();
        }

        /// <summary>
        /// Reconciles stored rows with the incoming list by trimmed TagmusterId. Stored rows
        /// missing from the list are removed, matches are updated in place and keep their created
        /// stamp, and new keys are added. Example: stored A and B with incoming B and C removes A,
        /// updates B and adds C.
        /// </summary>
        private async Task SyncWorkHoursAsync(string trimmedSchichtId, List<ShiftWorkHourDto> incoming, string currentUser, DateTime now)
        {
            List<ShiftWorkHourDB> existing = await beasContext.ShiftWorkHours
                .Where(d => d.SchichtId.Trim() == trimmedSchichtId)
                .ToListAsync();

            // Repeated incoming keys collapse into one entry here, which only affects the removal
            // pass.
            HashSet<string> incomingKeys = incoming.Select(r => r.TagmusterId.Trim()).ToHashSet();

            foreach (ShiftWorkHourDB row in existing.Where(e => !incomingKeys.Contains(e.TagmusterId.Trim())))
            {
                beasContext.ShiftWorkHours.Remove(row);
            }

            foreach (ShiftWorkHourDto row in incoming)
            {
                string key = row.TagmusterId.Trim();
                // Lookups run against the list loaded above, so matching needs no further queries.
                ShiftWorkHourDB? match = existing.FirstOrDefault(e => e.TagmusterId.Trim() == key);

                if (match != null)
                {
                    ShiftDefinitionMapper.ApplyWorkHourFields(row, match);
                    match.ModifiedTimestamp = now;
                    match.ModifiedUser = currentUser;
                }
                else
                {
                    // New rows store the trimmed key, matching how CreateAsync writes rows.
                    ShiftWorkHourDB created = new ShiftWorkHourDB
                    {
                        TagmusterId = key,
                        SchichtId = trimmedSchichtId,
                        CreatedTimestamp = now,
                        CreatedUser = currentUser,
                        ModifiedTimestamp = now,
                        ModifiedUser = currentUser
                    };
                    ShiftDefinitionMapper.ApplyWorkHourFields(row, created);
                    beasContext.ShiftWorkHours.Add(created);
                }
            }
        }

        /// <summary>
        /// When Berechnungsdatum is not 0 and no Berechnungab is given,
        /// Berechnungab defaults to 00:00.
        /// </summary>
        private static void ApplyDesktopDefaults(ShiftDefinitionDomain domain)
        {
            // When Berechnungsdatum is 0, Berechnungab stays as given, even if blank; a
            // whitespace-only value counts as blank and is replaced.
            if (domain.Berechnungsdatum != 0 && string.IsNullOrWhiteSpace(domain.Berechnungab))
            {
                domain.Berechnungab = "00:00";
            }
        }

        /// <summary>
        /// Throws when the shift is still referenced by other records.
        /// </summary>
        private async Task EnsureNotReferencedAsync(string schichtId)
        {
            // Checks run in a fixed order, and each one is a separate AnyAsync query. The first
            // hit throws, so the exception names only that first referencing table.
            if (await beasContext.AttendanceTimes.AsNoTracking().AnyAsync(AttendanceBookingReferences(schichtId)))
            {
                throw new EntityInUseException("SHIFT", new object[] { schichtId }, new string[] { "ATTENDANCE_BOOKING" });
            }

            if (await beasContext.Personnel.AsNoTracking().AnyAsync(PersonnelReferences(schichtId)))
            {
                throw new EntityInUseException("SHIFT", new object[] { schichtId }, new string[] { "PERSONNEL" });
            }

            // This check uses RechSchichtId, while the first check uses SchichtId; both report
            // ATTENDANCE_BOOKING.
            if (await beasContext.AttendanceTimes.AsNoTracking().AnyAsync(AttendanceEvaluationReferences(schichtId)))
            {
                throw new EntityInUseException("SHIFT", new object[] { schichtId }, new string[] { "ATTENDANCE_BOOKING" });
            }

            if (await beasContext.PersonnelRuleWorkingTimes.AsNoTracking().AnyAsync(ShiftModelReferences(schichtId)))
            {
                throw new EntityInUseException("SHIFT", new object[] { schichtId }, new string[] { "PERSONNEL_SHIFT_MODEL" });
            }

            if (await beasContext.PersonnelSpecialShifts.AsNoTracking().AnyAsync(SpecialShiftReferences(schichtId)))
            {
                throw new EntityInUseException("SHIFT", new object[] { schichtId }, new string[] { "PERSONNEL_SPECIAL_SHIFT" });
            }

            if (await beasContext.AttendanceStamps.AsNoTracking().AnyAsync(AttendanceStampReferences(schichtId)))
            {
                throw new EntityInUseException("SHIFT", new object[] { schichtId }, new string[] { "ATTENDANCE_STAMP" });
            }

            if (await beasContext.PersonnelDayTimes.AsNoTracking().AnyAsync(PersonnelDayTimeReferences(schichtId)))
            {
                throw new EntityInUseException("SHIFT", new object[] { schichtId }, new string[] { "PERSONNEL_DAY_TIME" });
            }
        }

        /// <summary>Attendance bookings that reference the shift.</summary>
        internal static global::System.Linq.Expressions.Expression<Func<AttendanceTimeDB, bool>> AttendanceBookingReferences(string schichtId) =>
            booking => booking.SchichtId != null && booking.SchichtId.Trim() == schichtId;

        /// <summary>
        /// Only Shift1Id is checked on personnel records. Each predicate tests for null before
        /// calling Trim, and the argument it receives has already been trimmed.
        /// </summary>
        internal static global::System.Linq.Expressions.Expression<Func<PersonnelDB, bool>> PersonnelReferences(string schichtId) =>
            person => person.Shift1Id != null && person.Shift1Id.Trim() == schichtId;

        internal static global::System.Linq.Expressions.Expression<Func<AttendanceTimeDB, bool>> AttendanceEvaluationReferences(string schichtId) =>
            booking => booking.RechSchichtId != null && booking.RechSchichtId.Trim() == schichtId;

        /// <summary>
        /// A working-time rule counts as a reference when any of its seventeen Rgl columns matches:
        /// RglMo through RglSo, RglRotier1 to 4, and RglAusw1 to 6.
        /// </summary>
        internal static global::System.Linq.Expressions.Expression<Func<PersonnelRuleWorkingTimeDB, bool>> ShiftModelReferences(string schichtId) =>
            model =>
                (model.RglMo != null && model.RglMo.Trim() == schichtId) ||
                (model.RglDi != null && model.RglDi.Trim() == schichtId) ||
                (model.RglMi != null && model.RglMi.Trim() == schichtId) ||
                (model.RglDo != null && model.RglDo.Trim() == schichtId) ||
                (model.RglFr != null && model.RglFr.Trim() == schichtId) ||
                (model.RglSa != null && model.RglSa.Trim() == schichtId) ||
                (model.RglSo != null && model.RglSo.Trim() == schichtId) ||
                (model.RglRotier1 != null && model.RglRotier1.Trim() == schichtId) ||
                (model.RglRotier2 != null && model.RglRotier2.Trim() == schichtId) ||
                (model.RglRotier3 != null && model.RglRotier3.Trim() == schichtId) ||
                (model.RglRotier4 != null && model.RglRotier4.Trim() == schichtId) ||
                (model.RglAusw1 != null && model.RglAusw1.Trim() == schichtId) ||
                (model.RglAusw2 != null && model.RglAusw2.Trim() == schichtId) ||
                (model.RglAusw3 != null && model.RglAusw3.Trim() == schichtId) ||
                (model.RglAusw4 != null && model.RglAusw4.Trim() == schichtId) ||
                (model.RglAusw5 != null && model.RglAusw5.Trim() == schichtId) ||
                (model.RglAusw6 != null && model.RglAusw6.Trim() == schichtId);

        /// <summary>
        /// Special shifts are matched on SchichtId, with the same null check and trim as the other
        /// predicates.
        /// </summary>
        internal static global::System.Linq.Expressions.Expression<Func<PersonnelSpecialShiftDB, bool>> SpecialShiftReferences(string schichtId) =>
            specialShift => specialShift.SchichtId != null && specialShift.SchichtId.Trim() == schichtId;

        internal static global::System.Linq.Expressions.Expression<Func<AttendanceStampDB, bool>> AttendanceStampReferences(string schichtId) =>
            stamp => stamp.SchichtId != null && stamp.SchichtId.Trim() == schichtId;

        /// <summary>
        /// Day time records use a column named ShiftId rather than SchichtId; the match is the same
        /// null check and trimmed comparison.
        /// </summary>
        internal static global::System.Linq.Expressions.Expression<Func<PersonnelDayTimeDB, bool>> PersonnelDayTimeReferences(string schichtId) =>
            dayTime => dayTime.ShiftId != null && dayTime.ShiftId.Trim() == schichtId;
    }
}
