/*
 * Converts personnel edit-right rows between the database, DTO and domain shapes. Reading turns
 * each stored one-character flag into a bool. Writing goes through ApplyFlags, which
 * FromDomainToDb uses on a new row and which can also be applied to a loaded row to learn whether
 * anything differs.
 */
using BeasBusiness.Models.Personnel;

namespace BeasBusiness.Mappings.Entities.Personnel;

/// <summary>
/// Maps edit-right rows: each area is a one-character column, "J" when granted and "N" when not
/// (written from the callers in PersonnelEditRightsService).
/// </summary>
internal static class PersonnelEditRightMapper
{
    /// <summary>
    /// Only "J" counts as granted, and only after trimming, so "J " is true while null, "N", "Y"
    /// and lowercase "j" are all false.
    /// </summary>
    private static bool IsSet(string? flag) => flag != null && flag.Trim() == "J";

    private static string Flag(bool value) => value ? "J" : "N";

    /// <summary>
    /// Held as a Func field, so it can be used directly as a projection delegate; the two key
    /// columns are trimmed and each flag is read through IsSet.
    /// </summary>
    public static readonly Func<PersonnelEditRightDB, PersonnelEditRightDto> CompiledFromDbToDto = db => new PersonnelEditRightDto
    {
        PersId = db.PersId.Trim(),
        UserCode = db.UserCode.Trim(),
        MasterData = IsSet(db.MasterData),
        StandardWorkHours = IsSet(db.StandardWorkHours),
        ShiftSchedule = IsSet(db.ShiftSchedule),
        Attendance = IsSet(db.Attendance),
        Absence = IsSet(db.Absence),
        WorkOrders = IsSet(db.WorkOrders),
        MonthlyQuota = IsSet(db.MonthlyQuota),
        Documents = IsSet(db.Documents),
    };

    public static PersonnelEditRightDomain FromDtoToDomain(PersonnelEditRightDto dto) => new()
    {
        PersId = dto.PersId,
        UserCode = dto.UserCode,
        MasterData = dto.MasterData,
        StandardWorkHours = dto.StandardWorkHours,
        ShiftSchedule = dto.ShiftSchedule,
        Attendance = dto.Attendance,
        Absence = dto.Absence,
        WorkOrders = dto.WorkOrders,
        MonthlyQuota = dto.MonthlyQuota,
        Documents = dto.Documents,
    };

    /// <summary>
    /// The row is new, so the bool that ApplyFlags returns is dropped; every flag column ends up
    /// "J" or "N", never null.
    /// </summary>
    public static PersonnelEditRightDB FromDomainToDb(PersonnelEditRightDomain domain)
    {
        var db = new PersonnelEditRightDB { PersId = domain.PersId, UserCode = domain.UserCode };
        ApplyFlags(db, domain);
        return db;
    }

    /// <summary>Writes the domain's flags onto the row; true when any stored flag changed.</summary>
    public static bool ApplyFlags(PersonnelEditRightDB db, PersonnelEditRightDomain domain)
    {
        bool changed = false;
        // Every column is reassigned, but changed is raised only when the trimmed stored value
        // differs from the new flag: a stored "J " with a granted right leaves it false, while a
        // null column always counts as a change.
        string Set(string? current, bool value)
        {
            string next = Flag(value);
            if (current?.Trim() != next) changed = true;
            return next;
        }
        db.MasterData = Set(db.MasterData, domain.MasterData);
        db.StandardWorkHours = Set(db.StandardWorkHours, domain.StandardWorkHours);
        db.ShiftSchedule = Set(db.ShiftSchedule, domain.ShiftSchedule);
        db.Attendance = Set(db.Attendance, domain.Attendance);
        db.Absence = Set(db.Absence, domain.Absence);
        db.WorkOrders = Set(db.WorkOrders, domain.WorkOrders);
        db.MonthlyQuota = Set(db.MonthlyQuota, domain.MonthlyQuota);
        db.Documents = Set(db.Documents, domain.Documents);
        return changed;
    }
}
