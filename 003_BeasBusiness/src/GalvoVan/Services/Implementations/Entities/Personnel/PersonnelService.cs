/*
 * Maintains employee master records through Entity Framework Core: reads, creates (optionally
 * copying another employee's edit rights), updates and deletes personnel rows together with their
 * terminal menu group rows. Every write method follows the same path. It normalizes the incoming
 * DTO with defaults, derives a display name, validates the mapped domain object, and checks
 * uniqueness and referenced codes. It then stages all row changes on the shared context and
 * commits them with a single SaveChangesAsync. Deletion first refuses any employee still
 * referenced by bookings, orders or lines, then stages removal of owned rows before the person
 * row. The static expression helpers at the end keep the query filters translatable to SQL and
 * compare trimmed stored keys.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.MonthlyFigures;
using BeasBusiness.Models.Personnel;
using BeasBusiness.Models.ProductionTime;
using BeasBusiness.Models.AbsenceTime;
using BeasBusiness.Models.Complaint.ComplaintPersonnelLine;
using BeasBusiness.Models.PeriodRule;
using BeasBusiness.Models.PersonnelWageType;
using BeasBusiness.Models.QcOrder;
using BeasBusiness.Models.Resource;
using BeasBusiness.Models.ShiftDefinition;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting;
using BeasBusiness.Models.WorkOrder.WorkOrderTimeReceipt;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Mappings.Entities.Personnel;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
namespace BeasBusiness.Services.Implementations.Entities.Personnel
{
    public class PersonnelService : IPersonnelRepository
    {
        /// <summary>
        /// Returns a deferred, untracked query projected through the mapper expression, so callers
        /// can add filters or paging that still run in the database.
        /// </summary>
        public IQueryable<global::BeasBusiness.Models.Personnel.PersonnelDto> Get() => beasContext.Personnel.AsNoTracking().Select(global::BeasBusiness.Mappings.Entities.Personnel.PersonnelMapper.FromDbToDto);
        /// <summary>
        /// PROGRAM_ID value shared by menu group lookups and by the MENU_PERS rows this service
        /// stages, reads and replaces.
        /// </summary>
        private const string TerminalProgram = "terminal";
        private const string AccessGroupType = "P";        // MENU_GROUPS.PERS_TYP - desktop menu
        private const string WebTerminalGroupType = "T";   // MENU_GROUPS.PERS_TYP - web terminal menu
        private const string DefaultLanguage = "E";        // default SPR_ID
        /// <summary>
        /// The one context instance through which every method stages changes; nothing reaches the
        /// database until one of the public write methods calls SaveChangesAsync.
        /// </summary>
        private readonly BeasDbContext beasContext;

        public PersonnelService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }

        /// <summary>
        /// Both sides are trimmed because stored keys may carry padding; no match yields null
        /// rather than an exception.
        /// </summary>
        public async Task<PersonnelDto?> GetByKeyAsync(string persId)
        {
            string trimmed = persId.Trim();

            PersonnelDB? entity = await beasContext.Personnel.AsNoTracking().FirstOrDefaultAsync(x => x.PersId.Trim() == trimmed);
            if (entity == null)
                return null;

            return PersonnelMapper.CompiledFromDbToDto(entity);
        }

        /// <summary>
        /// The order matters: the copy source is checked before anything is staged, defaults run
        /// before the display name and validation, and all rows are committed by the single save at
        /// the end.
        /// </summary>
        public async Task<PersonnelDto> CreateAsync(PersonnelDto dto, string currentUser, string? copyFrom = null)
        {
            string? sourcePersId = string.IsNullOrWhiteSpace(copyFrom) ? null : copyFrom.Trim();

            // A blank copyFrom counts as no copy; a named source that does not exist aborts the
            // create with EntityNotFoundException.
            if (sourcePersId != null && !await beasContext.Personnel.AsNoTracking().AnyAsync(PersIdMatches(sourcePersId)))
                throw new EntityNotFoundException("PERSONNEL", sourcePersId);

            // A null key becomes an empty string so Trim and the later default card number never
            // see null.
            dto.PersId = (dto.PersId ?? string.Empty).Trim();
            // Runs before the display name is composed, so a card number defaulted from the key is
            // already present when validation and uniqueness run.
            await ApplyDesktopDefaultsAsync(dto, isCreate: true);
            if (string.IsNullOrWhiteSpace(dto.DisplayName))
                dto.DisplayName = ComposeDisplayName(dto);

            PersonnelDomain domain = PersonnelMapper.FromDtoToDomain(dto);
            domain.Validate();

            // Needed because EnsureUniqueAsync excludes rows with the record's own key, so a
            // duplicate key would otherwise pass unnoticed.
            if (await beasContext.Personnel.AnyAsync(x => x.PersId.Trim() == domain.PersId))
                throw new AlreadyExistsException("PERSONNEL", domain.PersId);

            await EnsureUniqueAsync(dto, domain.PersId);
            await EnsureReferencesExistAsync(domain);

            // One timestamp serves the created and modified columns of the person and of any
            // copied edit rights.
            DateTime now = DateTime.Now;
            PersonnelDB entity = PersonnelMapper.FromDomainToDb(domain);
            // KARTENNR is derived, never taken from the DTO: card "1042" stores 1042, card "A17"
            // stores 0.
            entity.Kartennr = ParseCardNumber(domain.CardNumber);
            entity.CreatedTimestamp = now;
            entity.CreatedUser = currentUser;
            entity.ModifiedTimestamp = now;
            entity.ModifiedUser = currentUser;
            beasContext.Personnel.Add(entity);

            // Staged after the person row is added so both are written by the same
            // SaveChangesAsync.
            await StageTerminalMenuGroupsAsync(domain.PersId, domain.MenuGroup, domain.MenuGroupWeb);

            // A copy inherits the source employee's edit rights.
            if (sourcePersId != null)
                await StageCopiedEditRightsAsync(sourcePersId, domain.PersId, currentUser, now);

            // The person row, menu group rows and copied edit rights are committed together here;
            // a failure leaves none of them saved.
            await beasContext.SaveChangesAsync();
            return PersonnelMapper.CompiledFromDbToDto(entity);
        }

        /// <summary>
        /// The entity is loaded with tracking, so the field assignments below are what
        /// SaveChangesAsync writes.
        /// </summary>
        public async Task<PersonnelDto> UpdateAsync(string persId, PersonnelDto dto, string currentUser)
        {
            string trimmed = persId.Trim();

            PersonnelDB? entity = await beasContext.Personnel.FirstOrDefaultAsync(x => x.PersId.Trim() == trimmed);
            if (entity == null)
                throw new EntityNotFoundException("PERSONNEL", trimmed);

            // The key from the call always wins over the DTO's key, so an update cannot rename an
            // employee.
            dto.PersId = trimmed;
            // With isCreate false only language, active flag and INTERNAL_K are normalized; the
            // create-only defaults are not re-applied.
            await ApplyDesktopDefaultsAsync(dto, isCreate: false);

            // An emptied DISPLAY_NAME re-derives, and so does a name edit while
            // the stored DISPLAY_NAME still holds the derived result - this is
            // how first/sur/postname edits keep DISPLAY_NAME in step. A
            // deliberately set DISPLAY_NAME survives the name edits.
            bool nameChanged = !NameEquals(entity.Name1, dto.Name1)
                               || !NameEquals(entity.Name2, dto.Name2)
                               || !NameEquals(entity.Name3, dto.Name3);
            // The && binds tighter than ||, so an empty DISPLAY_NAME always re-derives. A
            // non-empty one re-derives only when a name part changed, the incoming DISPLAY_NAME
            // equals the stored one, and the stored one equals the name derived from the stored parts.
            if (string.IsNullOrWhiteSpace(dto.DisplayName)
                || nameChanged && NameEquals(entity.DisplayName, dto.DisplayName)
                               && NameEquals(entity.DisplayName, ComposeDisplayName(entity.Name1, entity.Name2, entity.Name3)))
            {
                // Example: stored "Anna"/"Berg" with DISPLAY_NAME "Anna Berg"; changing Name2 to
                // "Lind" while sending "Anna Berg" yields "Anna Lind". A stored "Dr. Anna" is
                // kept.
                dto.DisplayName = ComposeDisplayName(dto);
            }

            PersonnelDomain domain = PersonnelMapper.FromDtoToDomain(dto);
            domain.Validate();

            // Excludes this record's own key, so unchanged card, login or INTERNAL_K values do not
            // conflict with themselves.
            await EnsureUniqueAsync(dto, trimmed);
            // Passing the tracked row lets only codes that differ from the stored ones be probed.
            await EnsureReferencesExistAsync(domain, entity);

            // A detached mapping used only as a source of column values; it is never added to the
            // context. Columns not assigned below, such as the key and created audit columns, keep
            // their stored values.
            PersonnelDB db = PersonnelMapper.FromDomainToDb(domain);

            entity.Name1 = db.Name1;
            entity.Name2 = db.Name2;
            entity.Name3 = db.Name3;
            entity.DisplayName = db.DisplayName;
            entity.SprId = db.SprId;
            entity.Aktiv = db.Aktiv;
            entity.InternalK = db.InternalK;
            entity.PersgrpId = db.PersgrpId;
            entity.KststId = db.KststId;
            entity.AngestelltenStatus = db.AngestelltenStatus;
            entity.Standort = db.Standort;
            entity.BplId = db.BplId;
            entity.BplName = db.BplName;
            entity.BplIds = db.BplIds;
            entity.BirthDate = db.BirthDate;
            entity.EntryDate = db.EntryDate;
            entity.ExitDate = db.ExitDate;
            entity.Vacation = db.Vacation;
            entity.Shift1Id = db.Shift1Id;
            entity.StdRglId = db.StdRglId;
            entity.Maart = db.Maart;
            entity.ReportName = db.ReportName;
            entity.WageType = db.WageType;
            entity.CardNumber = db.CardNumber;
            // Recomputed from the new card number on every update so KARTENNR follows CARD_NUMBER.
            entity.Kartennr = ParseCardNumber(domain.CardNumber);
            entity.MenuGroup = db.MenuGroup;
            entity.MenuGroupWeb = db.MenuGroupWeb;
            entity.Kostenfaktor = db.Kostenfaktor;
            entity.KostensatzVerwenden = db.KostensatzVerwenden;
            entity.Kostensatz = db.Kostensatz;
            entity.AsResource = db.AsResource;
            entity.AplatzId = db.AplatzId;
            entity.AplatzId2 = db.AplatzId2;
            entity.AplatzId3 = db.AplatzId3;
            entity.AplatzId4 = db.AplatzId4;
            entity.AplatzId5 = db.AplatzId5;
            entity.AplatzId6 = db.AplatzId6;
            entity.MachineGrouping = db.MachineGrouping;
            entity.WorkOrderGrouping = db.WorkOrderGrouping;
            entity.AllPoolsLoggable = db.AllPoolsLoggable;
            entity.ResourceSelectable = db.ResourceSelectable;
            entity.CostCenterSelectable = db.CostCenterSelectable;
            entity.CostElementSelectable = db.CostElementSelectable;
            entity.QcMeasurementRelease = db.QcMeasurementRelease;
            entity.TimeTypeSetup = db.TimeTypeSetup;
            entity.TimeTypeProcessing = db.TimeTypeProcessing;
            entity.TimeTypeQualityControl = db.TimeTypeQualityControl;
            entity.TimeTypeRework = db.TimeTypeRework;
            entity.Info = db.Info;

            entity.WebUser = db.WebUser;
            if (!string.IsNullOrEmpty(db.WebPwd))
                entity.WebPwd = db.WebPwd;  // an empty password means "unchanged"
            entity.WebPwdDateTo = db.WebPwdDateTo;

            entity.UDF1 = db.UDF1;
            entity.UDF2 = db.UDF2;
            entity.UDF3 = db.UDF3;
            entity.UDF4 = db.UDF4;

            // Only the modified audit columns change; created values stay as stored.
            entity.ModifiedTimestamp = DateTime.Now;
            entity.ModifiedUser = currentUser;

            // Uses the trimmed key from the call so menu rows match the row being updated.
            await StageTerminalMenuGroupsAsync(trimmed, domain.MenuGroup, domain.MenuGroupWeb);
            await beasContext.SaveChangesAsync();
            return PersonnelMapper.CompiledFromDbToDto(entity);
        }

        /// <summary>
        /// Steps run in a fixed order: find the row, refuse if referenced, stage removal of owned
        /// rows, stage removal of the person, then one save.
        /// </summary>
        public async Task DeleteAsync(string persId)
        {
            string trimmed = persId.Trim();

            PersonnelDB? entity = await beasContext.Personnel.FirstOrDefaultAsync(x => x.PersId.Trim() == trimmed);
            if (entity == null)
                throw new EntityNotFoundException("PERSONNEL", trimmed);

            // Refuse up front - a field hint beats an integrity violation.
            await EnsureNotReferencedAsync(trimmed);
            // Owned rows are only loaded and marked here; their deletes run in the same
            // SaveChangesAsync as the person's.
            await RemoveOwnedRowsAsync(trimmed);
            beasContext.Personnel.Remove(entity);
            await beasContext.SaveChangesAsync();
        }

        /// <summary>
        /// Probes each referencing table in turn and collects every table that still uses the key
        /// instead of stopping at the first, so one exception names all blockers.
        /// </summary>
        private async Task EnsureNotReferencedAsync(string persId)
        {
            List<string> usedBy = new();

            if (await beasContext.ProductionTimes.AsNoTracking().AnyAsync(ProductionTimeReferences(persId)))
                usedBy.Add("PRODUCTION_TIME");

            if (await beasContext.WorkOrderTimeReceipts.AsNoTracking().AnyAsync(TimeReceiptReferences(persId)))
                usedBy.Add("TIME_RECEIPT");

            if (await beasContext.AttendanceTimes.AsNoTracking().AnyAsync(AttendanceReferences(persId)))
                usedBy.Add("ATTENDANCE_BOOKING");

            if (await beasContext.AbsenceTimes.AsNoTracking().AnyAsync(AbsenceReferences(persId)))
                usedBy.Add("ABSENCE_BOOKING");

            if (await beasContext.AttendanceStamps.AsNoTracking().AnyAsync(AttendanceStampReferences(persId)))
                usedBy.Add("ATTENDANCE_STAMP");

            if (await beasContext.MonthlyFigures.AsNoTracking().AnyAsync(MonthlyFiguresReferences(persId)))
                usedBy.Add("MONTHLY_FIGURES");

            if (await beasContext.PersonnelWageTypes.AsNoTracking().AnyAsync(WageTypeRowsReference(persId)))
                usedBy.Add("PERSONNEL_WAGE_TYPE");

            if (await beasContext.WorkOrderRoutings.AsNoTracking().AnyAsync(OperationAssignmentReferences(persId)))
                usedBy.Add("WORK_ORDER_OPERATION");

            if (await beasContext.QcOrders.AsNoTracking().AnyAsync(QcOrderReferences(persId)))
                usedBy.Add("QC_ORDER");

            if (await beasContext.ComplaintPersonnelLines.AsNoTracking().AnyAsync(ComplaintCauserReferences(persId)))
                usedBy.Add("COMPLAINT_PERSONNEL_LINE");

            // The advice key points the caller to deactivating the employee instead of deleting
            // it.
            if (usedBy.Count > 0)
                throw new EntityInUseException("PERSONNEL", new object[] { persId }, [.. usedBy]) { AdviceKey = "ENTITY.PERSONNEL.MESSAGES.DEACTIVATE_INSTEAD" };
        }

        /// <summary>
        /// Each owned set is loaded into tracking and marked for removal; a set with no rows
        /// contributes nothing. Menu rows of every program are included, not only terminal ones.
        /// </summary>
        private async Task RemoveOwnedRowsAsync(string persId)
        {
            beasContext.PersonnelEditRights.RemoveRange(await beasContext.PersonnelEditRights.Where(EditRightsOwnedBy(persId)).ToListAsync());
            beasContext.PersonnelRuleWorkingTimes.RemoveRange(await beasContext.PersonnelRuleWorkingTimes.Where(ShiftModelsOwnedBy(persId)).ToListAsync());
            beasContext.PersonnelSpecialShifts.RemoveRange(await beasContext.PersonnelSpecialShifts.Where(SpecialShiftsOwnedBy(persId)).ToListAsync());
            beasContext.PersonnelAccountPlans.RemoveRange(await beasContext.PersonnelAccountPlans.Where(AccountPlansOwnedBy(persId)).ToListAsync());
            beasContext.BeasMenuPers.RemoveRange(await beasContext.BeasMenuPers.Where(MenuGroupsOwnedBy(persId)).ToListAsync());
            beasContext.PersonnelDayTimes.RemoveRange(await beasContext.PersonnelDayTimes.Where(DayTimesOwnedBy(persId)).ToListAsync());
        }

        /// <summary>
        /// Copies the edit rights of the source employee to the new one, for the
        /// same logins. USER_ID is CHAR, so the stored value is trimmed.
        /// </summary>
        private async Task StageCopiedEditRightsAsync(string sourcePersId, string targetPersId, string currentUser, DateTime now)
        {
            // Source rights are read untracked and each becomes a new row for the target with the
            // same login; audit columns are reset to the copying user and time. A source without
            // rights adds nothing.
            foreach (var right in await beasContext.PersonnelEditRights.AsNoTracking()
                                                    .Where(EditRightsOwnedBy(sourcePersId)).ToListAsync())
            {
                beasContext.PersonnelEditRights.Add(new PersonnelEditRightDB
                {
                    PersId = targetPersId,
                    UserCode = right.UserCode.Trim(),
                    MasterData = right.MasterData,
                    StandardWorkHours = right.StandardWorkHours,
                    ShiftSchedule = right.ShiftSchedule,
                    Attendance = right.Attendance,
                    Absence = right.Absence,
                    WorkOrders = right.WorkOrders,
                    MonthlyQuota = right.MonthlyQuota,
                    Documents = right.Documents,
                    CreatedTimestamp = now,
                    CreatedUser = currentUser,
                    ModifiedTimestamp = now,
                    ModifiedUser = currentUser
                });
            }
        }

        /// <summary>
        /// Fills gaps in the DTO in place. Only null or blank fields are set, so provided values
        /// are kept; on create a missing card number takes the key when no other row has that card.
        /// </summary>
        private async Task ApplyDesktopDefaultsAsync(PersonnelDto dto, bool isCreate)
        {
            if (string.IsNullOrWhiteSpace(dto.SprId))
                dto.SprId = DefaultLanguage;

            dto.Aktiv ??= 1;
            // Zero or negative values become null, so they never take part in the uniqueness
            // check.
            dto.InternalK = dto.InternalK > 0 ? dto.InternalK : null;  // 0 means "unassigned"

            if (!isCreate)
                return;

            // From here on, values apply only to new records; an update leaves nulls as sent.
            dto.Vacation ??= 0m;
            dto.Maart ??= 1;
            dto.Kostenfaktor ??= 100m;
            dto.MachineGrouping ??= 1;
            dto.WorkOrderGrouping ??= 1;
            dto.AllPoolsLoggable ??= 1;
            dto.ResourceSelectable ??= 1;
            dto.CostCenterSelectable ??= 1;
            dto.CostElementSelectable ??= 1;
            dto.TimeTypeSetup ??= 1;
            dto.TimeTypeProcessing ??= 1;
            dto.TimeTypeQualityControl ??= 1;
            dto.TimeTypeRework ??= 1;
            if (string.IsNullOrWhiteSpace(dto.ZeitEditierung))
                dto.ZeitEditierung = "N";

            // The badge defaults to the number when none was given and no one else holds that card.
            if (string.IsNullOrWhiteSpace(dto.CardNumber) && !await beasContext.Personnel.AsNoTracking().AnyAsync(CardNumberHolders(dto.PersId)))
                dto.CardNumber = dto.PersId;
        }

        /// <summary>
        /// Each probe is skipped when ChangedCode.Of returns null; a non-null code must exist or a
        /// ValidationException names the field.
        /// </summary>
        private async Task EnsureReferencesExistAsync(PersonnelDomain domain, PersonnelDB? stored = null)
        {
            // Only values the caller changed are probed: a stored value is existing
            // by construction, and an inactive reference in use must stay savable.
            string? shiftId = ChangedCode.Of(domain.Shift1Id, stored?.Shift1Id);
            if (shiftId != null && !await beasContext.ShiftDefinitions.AsNoTracking().AnyAsync(ShiftDefinitionMatches(shiftId)))
                throw new ValidationException($"Default shift '{shiftId}' does not exist.");

            string? periodRuleId = ChangedCode.Of(domain.StdRglId, stored?.StdRglId);
            if (periodRuleId != null && !await beasContext.PeriodRules.AsNoTracking().AnyAsync(PeriodRuleMatches(periodRuleId)))
                throw new ValidationException($"Period rule '{periodRuleId}' does not exist.");

            // FDC resource 1 is an exact reference; FDC resources 2-6 are '%' patterns.
            string? resourceId = ChangedCode.Of(domain.AplatzId, stored?.AplatzId);
            if (resourceId != null && !await beasContext.Resources.AsNoTracking().AnyAsync(ResourceMatches(resourceId)))
                throw new ValidationException($"FDC resource 1 '{resourceId}' does not exist.");

            // Gives the loop a stored value per index: on create an array of nulls as long as the
            // further resources, on update the five stored columns, so index 0 pairs with
            // AplatzId2 and on update at most five further entries fit.
            string[] storedFurther = stored == null
                ? new string[domain.FurtherFdcResources.Count]
                : [stored.AplatzId2, stored.AplatzId3, stored.AplatzId4, stored.AplatzId5, stored.AplatzId6];

            for (int index = 0; index < domain.FurtherFdcResources.Count; index++)
            {
                string? pattern = ChangedCode.Of(domain.FurtherFdcResources[index], storedFurther[index]);
                // Checked with SQL LIKE against trimmed codes: "CNC%" passes if any resource code
                // starts with CNC.
                if (pattern != null && !await beasContext.Resources.AsNoTracking().AnyAsync(ResourcePatternMatches(pattern)))
                    throw new ValidationException($"FDC resource {index + 2} '{pattern}' matches no resource (use % as wildcard).");
            }
        }

        /// <summary>
        /// The desktop's assignment is program + person + group type, so an
        /// employee's terminal menu groups are staged as MENU_PERS rows and
        /// are persisted with the person row in the one save operation.
        /// </summary>
        private async Task StageTerminalMenuGroupsAsync(string persId, string? menuGroup, string? menuGroupWeb)
        {
            // Loaded with tracking so MenuId changes and removals on these rows are saved.
            var rows = await beasContext.BeasMenuPers.Where(TerminalMenuGroupRows(persId)).ToListAsync();

            await StageTerminalMenuGroupAsync(rows, persId, AccessGroupType, menuGroup);
            await StageTerminalMenuGroupAsync(rows, persId, WebTerminalGroupType, menuGroupWeb);
        }

        /// <summary>
        /// Leads to one of three outcomes for a group type. A blank or unknown group removes the
        /// existing row, a valid group without a row adds one, and a valid group with a row
        /// replaces its MenuId.
        /// </summary>
        private async Task StageTerminalMenuGroupAsync(List<BeasMenuPersDB> rows, string persId, string persTyp, string? menuGroup)
        {
            // The stored type is trimmed before comparing, so padded values still match.
            BeasMenuPersDB? row = rows.FirstOrDefault(r => r.PersTyp.Trim() == persTyp);
            string? groupId = menuGroup?.Trim();
            bool keep = !string.IsNullOrEmpty(groupId)
                        && await beasContext.BeasMenuGroups.AsNoTracking()
                                             .AnyAsync(TerminalMenuGroupMatches(groupId!));

            if (!keep)
            {
                if (row != null)
                    beasContext.BeasMenuPers.Remove(row);
                return;
            }

            if (row == null)
            {
                beasContext.BeasMenuPers.Add(new BeasMenuPersDB
                {
                    ProgramId = TerminalProgram,
                    PersTyp = persTyp,
                    PersId = persId,
                    MenuId = groupId!
                });
                return;
            }

            // The row is tracked, so changing MenuId is enough for the save to update it.
            row.MenuId = groupId!;
        }

        private static string ComposeDisplayName(PersonnelDto dto)
            => ComposeDisplayName(dto.Name1, dto.Name2, dto.Name3);

        /// <summary>
        /// Joins first name, postname and surname with single spaces, dropping blank parts, then
        /// cuts to 100 characters: " Anna ", "Berg", "Maria" gives "Anna Maria Berg".
        /// </summary>
        private static string ComposeDisplayName(string? name1, string? name2, string? name3)
        {
            string?[] parts = [name1, name3, name2];  // first, postname, sur
            string composed = string.Join(" ", parts.Select(p => (p ?? string.Empty).Trim()).Where(p => p.Length > 0));
            return composed.Length <= 100
                       ? composed
                       : composed[..100];
        }

        /// <summary>
        /// Treats null, empty and whitespace-only as equal and compares trimmed values ordinally,
        /// so case differences count as changes.
        /// </summary>
        private static bool NameEquals(string? left, string? right)
            => string.Equals((left ?? string.Empty).Trim(), (right ?? string.Empty).Trim(), StringComparison.Ordinal);

        /// <summary>
        /// INTERNAL_K (active employees only), non-empty cards and web logins
        /// name their holder - a typed field hint instead of a unique index violation.
        /// </summary>
        private async Task EnsureUniqueAsync(PersonnelDto dto, string selfPersId)
        {
            // Collects every conflict first and throws once at the end, so the caller sees all
            // clashing fields together.
            FieldErrors errors = new();

            // The record itself is excluded by key; on create this excludes nothing because the
            // key is new.
            IQueryable<PersonnelDB> others = beasContext.Personnel.Where(x => x.PersId.Trim() != selfPersId);

            // Only positive values are checked, and only against active employees (Aktiv == 1);
            // inactive holders do not block reuse.
            if (dto.InternalK is > 0 and int internalK)
            {
                string? holder = await HolderAsync(others.Where(x => x.Aktiv == 1 && x.InternalK == internalK));
                if (holder != null)
                    errors.AlreadyUsed(nameof(dto.InternalK), internalK, holder);
            }

            string card = dto.CardNumber?.Trim() ?? string.Empty;
            if (card.Length > 0)
            {
                // The trimmed card is compared directly with the stored column.
                string? holder = await HolderAsync(others.Where(x => x.CardNumber == card));
                if (holder != null)
                    errors.AlreadyUsed(nameof(dto.CardNumber), card, holder);
            }

            string webUser = dto.WebUser?.Trim() ?? string.Empty;
            if (webUser.Length > 0)
            {
                string? holder = await HolderAsync(others.Where(x => x.WebUser == webUser));
                if (holder != null)
                    errors.AlreadyUsed(nameof(dto.WebUser), webUser, holder);
            }

            errors.ThrowIfAny();
        }

        /// <summary>
        /// Ordering by key makes the reported holder deterministic when several rows clash; the
        /// result reads "1042 (Anna Berg)", or just "1042" without a display name.
        /// </summary>
        private static async Task<string?> HolderAsync(IQueryable<PersonnelDB> holders)
        {
            PersonnelHolder? match = await holders.OrderBy(x => x.PersId)
                .Select(x => new PersonnelHolder(x.PersId, x.DisplayName)).FirstOrDefaultAsync();
            if (match == null)
                return null;
            string persId = match.PersId.Trim();
            string displayName = match.DisplayName?.Trim() ?? string.Empty;
            return displayName.Length > 0 ? $"{persId} ({displayName})" : persId;
        }

        /// <summary>
        /// Projection target so the holder lookup fetches only two columns.
        /// </summary>
        private sealed record PersonnelHolder(string PersId, string? DisplayName);

        /// <summary>
        /// KARTENNR holds the card number as an integer; a non-numeric card stores 0.
        /// </summary>
        private static int ParseCardNumber(string? cardNumber)
            => int.TryParse(cardNumber, out int value) ? value : 0;

        /// <summary>
        /// Filters are expressions rather than delegates so EF Core translates them to SQL; stored
        /// keys are trimmed to match the trimmed arguments.
        /// </summary>
        internal static Expression<Func<PersonnelDB, bool>> PersIdMatches(string persId)
            => person => person.PersId.Trim() == persId;

        /// <summary>
        /// Compares the stored card without trimming.
        /// </summary>
        internal static Expression<Func<PersonnelDB, bool>> CardNumberHolders(string cardNumber)
            => person => person.CardNumber == cardNumber;

        internal static Expression<Func<ShiftDefinitionDB, bool>> ShiftDefinitionMatches(string shiftId)
            => shift => shift.SchichtId.Trim() == shiftId;

        internal static Expression<Func<PeriodRuleDB, bool>> PeriodRuleMatches(string periodRuleId)
            => rule => rule.StdRglId.Trim() == periodRuleId;

        internal static Expression<Func<ResourceDB, bool>> ResourceMatches(string resourceId)
            => resource => resource.Code.Trim() == resourceId;

        /// <summary>
        /// EF.Functions.Like makes "%" and "_" in the pattern act as SQL wildcards.
        /// </summary>
        internal static Expression<Func<ResourceDB, bool>> ResourcePatternMatches(string pattern)
            => resource => EF.Functions.Like(resource.Code.Trim(), pattern);

        /// <summary>
        /// Restricts lookups to groups of the terminal program.
        /// </summary>
        internal static Expression<Func<BeasMenuGroupDB, bool>> TerminalMenuGroupMatches(string groupId)
            => group => group.ProgramId == TerminalProgram && group.MenuId.Trim() == groupId;

        /// <summary>
        /// Selects only the desktop and web terminal rows of this employee, leaving other group
        /// types untouched.
        /// </summary>
        internal static Expression<Func<BeasMenuPersDB, bool>> TerminalMenuGroupRows(string persId)
            => row => row.ProgramId == TerminalProgram
                      && row.PersId.Trim() == persId
                      && (row.PersTyp == AccessGroupType || row.PersTyp == WebTerminalGroupType);

        /// <summary>
        /// The null test precedes Trim because this column is nullable, as it is for the other
        /// booking and order references below.
        /// </summary>
        internal static Expression<Func<ProductionTimeDB, bool>> ProductionTimeReferences(string persId)
            => booking => booking.PersId != null && booking.PersId.Trim() == persId;

        internal static Expression<Func<WorkOrderTimeReceiptDB, bool>> TimeReceiptReferences(string persId)
            => receipt => receipt.PersId != null && receipt.PersId.Trim() == persId;

        internal static Expression<Func<AttendanceTimeDB, bool>> AttendanceReferences(string persId)
            => booking => booking.PersId != null && booking.PersId.Trim() == persId;

        internal static Expression<Func<AbsenceTimeDB, bool>> AbsenceReferences(string persId)
            => booking => booking.PersId != null && booking.PersId.Trim() == persId;

        internal static Expression<Func<AttendanceStampDB, bool>> AttendanceStampReferences(string persId)
            => stamp => stamp.PersId != null && stamp.PersId.Trim() == persId;

        /// <summary>
        /// No null test here; the filter expects every monthly row to carry a key.
        /// </summary>
        internal static Expression<Func<MonthlyFiguresDB, bool>> MonthlyFiguresReferences(string persId)
            => month => month.PersId.Trim() == persId;

        internal static Expression<Func<PersonnelWageTypeDB, bool>> WageTypeRowsReference(string persId)
            => row => row.PersId.Trim() == persId;

        internal static Expression<Func<WorkOrderRoutingDB, bool>> OperationAssignmentReferences(string persId)
            => operation => operation.PersonId != null && operation.PersonId.Trim() == persId;

        internal static Expression<Func<QcOrderDB, bool>> QcOrderReferences(string persId)
            => order => order.PersonId != null && order.PersonId.Trim() == persId;

        internal static Expression<Func<ComplaintPersonnelLineDB, bool>> ComplaintCauserReferences(string persId)
            => line => line.PersonnelCode != null && line.PersonnelCode.Trim() == persId;

        /// <summary>
        /// Used both to delete an employee's edit rights and to read a source employee's rights for
        /// copying.
        /// </summary>
        internal static Expression<Func<PersonnelEditRightDB, bool>> EditRightsOwnedBy(string persId)
            => right => right.PersId.Trim() == persId;

        internal static Expression<Func<PersonnelRuleWorkingTimeDB, bool>> ShiftModelsOwnedBy(string persId)
            => model => model.PersId.Trim() == persId;

        internal static Expression<Func<PersonnelSpecialShiftDB, bool>> SpecialShiftsOwnedBy(string persId)
            => specialShift => specialShift.PersId.Trim() == persId;

        internal static Expression<Func<PersonnelAccountPlanDB, bool>> AccountPlansOwnedBy(string persId)
            => plan => plan.PersId.Trim() == persId;

        /// <summary>
        /// Matches rows of every program, unlike TerminalMenuGroupRows, so deletion removes all
        /// menu assignments.
        /// </summary>
        internal static Expression<Func<BeasMenuPersDB, bool>> MenuGroupsOwnedBy(string persId)
            => row => row.PersId.Trim() == persId;

        /// <summary>
        /// Last of the owned-row filters used by RemoveOwnedRowsAsync; all compare the trimmed
        /// stored key.
        /// </summary>
        internal static Expression<Func<PersonnelDayTimeDB, bool>> DayTimesOwnedBy(string persId)
            => dayTime => dayTime.PersId.Trim() == persId;
    }
}
