/*
 * Stores each person's dated working-time rule rows, keyed by trimmed person id plus start date,
 * and maps them to DTOs and to a domain object that validates itself. Create, update and delete
 * each save through the shared context first, then ask the attendance repository to recalculate
 * that person from the affected date. Before a create or update is saved, the referenced period
 * rule, shift codes, absence codes and report are checked against their tables. Results are
 * re-read through GetByKeyAsync, so callers always get a freshly mapped DTO.
 */
using System.ComponentModel.DataAnnotations;
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.Personnel;
using BeasBusiness.Models.AbsenceType;
using BeasBusiness.Models.AttendanceReport;
using BeasBusiness.Models.Personnel;
using BeasBusiness.Models.PeriodRule;
using BeasBusiness.Models.ShiftDefinition;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Personnel
{
    /// <summary>
    /// CRUD over the effective-dated shift-model plan.
    /// </summary>
    public class PersonnelShiftModelsService : IPersonnelShiftModelsRepository
    {
        private readonly BeasDbContext beasContext;
        private readonly IAttendanceRepository attendance;

        public PersonnelShiftModelsService(BeasDbContext beasContext, IAttendanceRepository attendance)
        {
            this.beasContext = beasContext;
            this.attendance = attendance;
        }

        /// <summary>
        /// A blank or null persId skips the filter and returns every row. Rows are mapped and
        /// sorted newest first in memory after AsEnumerable, so anything a caller adds to the
        /// returned IQueryable also runs in memory, not in the database.
        /// </summary>
        public IQueryable<PersonnelShiftModelDto> Get(string persId)
        {
            var query = beasContext.PersonnelRuleWorkingTimes.AsNoTracking();

            if (!string.IsNullOrWhiteSpace(persId))
                query = query.Where(PersonnelService.ShiftModelsOwnedBy(persId.Trim()));

            return query
                .AsEnumerable()
                .Select(PersonnelShiftModelMapper.ToDto)
                .OrderByDescending(dto => dto.VonDatum)
                .AsQueryable();
        }

        public async Task<PersonnelShiftModelDto> GetByKeyAsync(string persId, DateTime vonDatum)
        {
            // Only the stored id is trimmed in the query, so a padded stored id still matches the
            // trimmed input; a null persId throws before the query runs.
            string trimmed = persId.Trim();

            var model = await beasContext.PersonnelRuleWorkingTimes.AsNoTracking()
                .FirstOrDefaultAsync(x => x.PersId.Trim() == trimmed && x.VonDatum == vonDatum);

            // Returns null when no row has this id and date.
            return model == null ? null : PersonnelShiftModelMapper.ToDto(model);
        }

        public async Task<PersonnelShiftModelDto> CreateAsync(PersonnelShiftModelDto dto, string currentUser)
        {
            // The trimmed id is written back into the caller's DTO, so the mapped domain object
            // and the new row both carry the trimmed key.
            string trimmed = dto.PersId.Trim();
            dto.PersId = trimmed;

            bool exists = await beasContext.PersonnelRuleWorkingTimes.AnyAsync(
                x => x.PersId.Trim() == trimmed && x.VonDatum == dto.VonDatum);

            // The duplicate check runs before validation, so a repeated key is reported even when
            // the payload is also invalid.
            if (exists)
                throw new AlreadyExistsException("PERSONNEL_SHIFT_MODEL", trimmed, $"{dto.VonDatum:yyyy-MM-dd}");

            var domain = PersonnelShiftModelMapper.FromDtoToDomain(dto);
            domain.Validate();
            await EnsureReferencesExistAsync(domain);

            // One timestamp is shared, so a new row's created and modified values are equal.
            var now = DateTime.Now;
            var model = new PersonnelRuleWorkingTimeDB
            {
                PersId = trimmed,
                VonDatum = domain.VonDatum,
                CreatedTimestamp = now,
                CreatedUser = currentUser,
                ModifiedTimestamp = now,
                ModifiedUser = currentUser
            };

            // Only the key and audit fields are set above; ApplyFields copies the remaining fields
            // from the validated domain object.
            PersonnelShiftModelMapper.ApplyFields(domain, model);
            beasContext.PersonnelRuleWorkingTimes.Add(model);
            await beasContext.SaveChangesAsync();

            // Recalculation runs after SaveChangesAsync so the attendance repository sees the new
            // row.
            await RecalculateWindowAsync(trimmed, domain.VonDatum);

            // The null-forgiving operator relies on the row having just been saved under this key.
            return (await GetByKeyAsync(trimmed, domain.VonDatum))!;
        }

        public async Task<PersonnelShiftModelDto> UpdateAsync(string persId, DateTime vonDatum,
            PersonnelShiftModelDto dto, string currentUser)
        {
            string trimmed = persId.Trim();

            // This query is tracked, unlike the reads, so the field changes applied below are
            // persisted by SaveChangesAsync.
            var model = await beasContext.PersonnelRuleWorkingTimes
                .FirstOrDefaultAsync(x => x.PersId.Trim() == trimmed && x.VonDatum == vonDatum);

            if (model == null)
                throw new EntityNotFoundException("PERSONNEL_SHIFT_MODEL", trimmed, $"{vonDatum:yyyy-MM-dd}");

            // The key from the parameters overrides whatever the DTO carries, so an update can
            // never move a row to another person or date.
            dto.PersId = trimmed;
            dto.VonDatum = vonDatum;

            var domain = PersonnelShiftModelMapper.FromDtoToDomain(dto);
            domain.Validate();
            // Passing the stored row lets the reference check compare new codes with the current
            // ones.
            await EnsureReferencesExistAsync(domain, model);

            PersonnelShiftModelMapper.ApplyFields(domain, model);
            model.ModifiedTimestamp = DateTime.Now;
            model.ModifiedUser = currentUser;

            await beasContext.SaveChangesAsync();

            await RecalculateWindowAsync(trimmed, vonDatum);

            return (await GetByKeyAsync(trimmed, vonDatum))!;
        }

        public async Task DeleteAsync(string persId, DateTime vonDatum)
        {
            string trimmed = persId.Trim();

            var model = await beasContext.PersonnelRuleWorkingTimes
                .FirstOrDefaultAsync(x => x.PersId.Trim() == trimmed && x.VonDatum == vonDatum);

            if (model == null)
                throw new EntityNotFoundException("PERSONNEL_SHIFT_MODEL", trimmed, $"{vonDatum:yyyy-MM-dd}");

            beasContext.PersonnelRuleWorkingTimes.Remove(model);
            await beasContext.SaveChangesAsync();

            // Recalculation starts at the deleted row's date, so attendance from that date onward
            // is rebuilt without it.
            await RecalculateWindowAsync(trimmed, vonDatum);
        }

        private Task<int> RecalculateWindowAsync(string persId, DateTime vonDatum)
        {
            // The window always ends 90 days after today, whatever vonDatum is; callers in this
            // class ignore the returned count.
            return attendance.RecalculatePersonAsync(persId, vonDatum, DateTime.Today.AddDays(90));
        }

        private async Task EnsureReferencesExistAsync(
            PersonnelShiftModelDomain domain, PersonnelRuleWorkingTimeDB? storedRow = null)
        {
            // The stored row goes through ToDto and FromDtoToDomain so its codes come out in the
            // same labelled shape as the incoming domain object.
            var stored = storedRow == null
                ? null
                : PersonnelShiftModelMapper.FromDtoToDomain(PersonnelShiftModelMapper.ToDto(storedRow));

            // On create there is no stored row, so these maps are empty and every lookup below
            // yields null.
            var storedShifts = stored?.ShiftCodes().ToDictionary(c => c.Label, c => c.Code)
                ?? new Dictionary<string, string>();
            var storedAbsences = stored?.AbsenceCodes().ToDictionary(c => c.Label, c => c.Code)
                ?? new Dictionary<string, string>();

            // Each code is passed with its stored counterpart to ChangedCode.Of; a null result
            // skips the existence check.
            string? stdRglId = ChangedCode.Of(domain.StdRglId, stored?.StdRglId);

            if (stdRglId != null
                && !await beasContext.PeriodRules.AsNoTracking().AnyAsync(PersonnelService.PeriodRuleMatches(stdRglId)))
            {
                throw new ValidationException($"Period rule '{stdRglId}' does not exist.");
            }

            // The set is ordinal, so each distinct code is queried once even when several fields
            // use it; two fields holding the same code cost one query.
            var checkedShifts = new HashSet<string>(StringComparer.Ordinal);

            foreach ((string field, string rawCode) in domain.ShiftCodes())
            {
                // Stored codes are matched by field label, not by position.
                string? code = ChangedCode.Of(rawCode, storedShifts.GetValueOrDefault(field));
                if (code == null || checkedShifts.Contains(code))
                    continue;

                if (!await beasContext.ShiftDefinitions.AsNoTracking()
                    .AnyAsync(PersonnelService.ShiftDefinitionMatches(code)))
                {
                    throw new ValidationException($"Shift '{code}' does not exist ({field}).");
                }

                checkedShifts.Add(code);
            }

            var checkedAbsences = new HashSet<string>(StringComparer.Ordinal);

            foreach ((string field, string rawCode) in domain.AbsenceCodes())
            {
                string? code = ChangedCode.Of(rawCode, storedAbsences.GetValueOrDefault(field));
                if (code == null || checkedAbsences.Contains(code))
                    continue;

                if (!await beasContext.AbsenceTypes.AsNoTracking()
                    .AnyAsync(AbsenceTypeMatches(code)))
                {
                    throw new ValidationException($"Absence type '{code}' does not exist ({field}).");
                }

                checkedAbsences.Add(code);
            }

            // The report name follows the same pattern as the period rule: checked only when
            // ChangedCode.Of returns a value.
            string? reportName = ChangedCode.Of(domain.ReportName, stored?.ReportName);

            if (reportName != null
                && !await beasContext.AttendanceReports.AsNoTracking()
                    .AnyAsync(AttendanceReportMatches(reportName)))
            {
                throw new ValidationException($"Report '{reportName}' does not exist.");
            }
        }

        /// <summary>
        /// Built as expressions so EF Core can translate them to SQL; only the stored column is
        /// trimmed, and the argument is compared exactly as passed.
        /// </summary>
        internal static global::System.Linq.Expressions.Expression<Func<AbsenceTypeDB, bool>> AbsenceTypeMatches(string absenceId)
        {
            return absenceType => absenceType.AbsenceReasonId.Trim() == absenceId;
        }

        internal static global::System.Linq.Expressions.Expression<Func<AttendanceReportDB, bool>> AttendanceReportMatches(string reportName)
        {
            return report => report.ReportName.Trim() == reportName;
        }
    }
}
