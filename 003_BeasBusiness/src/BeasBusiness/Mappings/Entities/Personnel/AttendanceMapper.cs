using BeasBusiness.Models.Personnel;
using BeasBusiness.Models.ShiftDefinition;

namespace BeasBusiness.Mappings.Entities.Personnel;

/// <summary>
/// Hand-written mapper between <see cref="AttendanceTimeDB"/> and the wire contracts.
/// A <c>Select</c> projection cannot resolve the
/// shift / period-rule / wage-type lookups or translate the <c>M</c>/<c>J</c> flags, so
/// the read paths hydrate the database row here instead.
/// </summary>
internal static class AttendanceMapper
{
    /// <summary>
    /// Same blank-to-null trimming rule as the absence mapper, so both read and write paths agree
    /// on what counts as empty.
    /// </summary>
    private static string? Trimmed(string? value) =>
        string.IsNullOrWhiteSpace(value) ? null : value.Trim();

    /// <summary>Manual entries carry <c>M</c>; automatic capture carries <c>N</c>.</summary>
    private static bool IsM(string? flag) =>
        flag != null && flag.Trim().Equals("M", StringComparison.OrdinalIgnoreCase);

    /// <summary>The change flag the capture plan sets once an entry was edited afterwards.</summary>
    private static bool IsJ(string? flag) =>
        flag != null && flag.Trim().Equals("J", StringComparison.OrdinalIgnoreCase);

    /// <summary>Hydrates one attendance row for reading. Lookups arrive pre-resolved.</summary>
    public static AttendanceDto ToDto(
        AttendanceTimeDB db,
        (string? Description, string? BitmapId, int? Color) shift,
        (string? Description, string? BitmapId, int? Color) periodRule,
        (string? Description, string? BitmapId, int? Color) wageType,
        bool locked = false) =>
        new()
        {
            BuchNrId = db.BuchNrId,
            PersId = (db.PersId ?? string.Empty).Trim(),
            VonDat = db.VonDat,
            BisDat = db.BisDat,
            DauerMin = db.DauerMin,
            Manual = IsM(db.Manuell),
            Changed = IsJ(db.Geaendert),
            OrginalZeit = Trimmed(db.OrginalZeit),
            Locked = locked,
            SchichtId = Trimmed(db.SchichtId),
            StdRglId = Trimmed(db.StdRglId),
            WageType = Trimmed(db.WageType),
            KststId = Trimmed(db.KststId),
            BplId = db.BplId,
            BplName = Trimmed(db.BplName),
            Info = Trimmed(db.Info),
            UDF1 = db.UDF1,
            UDF2 = db.UDF2,
            UDF3 = db.UDF3,
            UDF4 = db.UDF4,
            VonRechDat = db.VonRechDat,
            BisRechDat = db.BisRechDat,
            RechDauerMin = db.RechDauerMin,
            BewertungDat = db.BewertungDat,
            RechSchichtId = Trimmed(db.RechSchichtId),
            RechStdRglId = Trimmed(db.RechStdRglId),
            RechWageType = Trimmed(db.RechWageType),
            ShiftDescription = shift.Description,
            PeriodRuleDescription = periodRule.Description,
            WageTypeDescription = wageType.Description,
            ShiftBitmapId = shift.BitmapId,
            PeriodRuleBitmapId = periodRule.BitmapId,
            WageTypeBitmapId = wageType.BitmapId,
            ShiftColor = shift.Color,
            PeriodRuleColor = periodRule.Color,
            WageTypeColor = wageType.Color,
            CreatedTimestamp = db.CreatedTimestamp,
            CreatedUser = db.CreatedUser,
            ModifiedTimestamp = db.ModifiedTimestamp,
            ModifiedUser = db.ModifiedUser
        };

    /// <summary>Carries the write fields of an attendance wire contract onto its domain.</summary>
    public static AttendanceDomain FromDtoToDomain(AttendanceDto dto) =>
        new()
        {
            PersId = dto.PersId,
            VonDat = dto.VonDat,
            BisDat = dto.BisDat,
            DauerMin = dto.DauerMin,
            Manual = dto.Manual,
            SchichtId = dto.SchichtId,
            StdRglId = dto.StdRglId,
            WageType = dto.WageType,
            KststId = dto.KststId,
            BplId = dto.BplId,
            BplName = dto.BplName,
            Info = dto.Info,
            UDF1 = dto.UDF1,
            UDF2 = dto.UDF2,
            UDF3 = dto.UDF3,
            UDF4 = dto.UDF4
        };

    /// <summary>
    /// Writes the domain's mutable fields onto an existing row. <c>PersId</c> and the
    /// creation columns are set on insert and never touched here; the <c>*Rech*</c>
    /// clock-in evaluation columns are owned by the separate evaluation job.
    /// The SAP TIME <c>Dauer</c> column is recalculated alongside the minute count.
    /// </summary>
    public static void ApplyFields(AttendanceDomain domain, AttendanceTimeDB db)
    {
        // Manuell is always written as M or N, while Geaendert, OrginalZeit and the Rech columns
        // are left untouched by this method.
        db.VonDat = domain.VonDat;
        db.BisDat = domain.BisDat;
        db.DauerMin = domain.DauerMin;
        // Dauer must be recomputed together with DauerMin, or the two columns drift apart.
        db.Dauer = DurationToDatetime(domain.DauerMin);
        // IsM ignores case and surrounding blanks on read, so any row written here reads back with
        // the same Manual value.
        db.Manuell = domain.Manual ? "M" : "N";
        db.SchichtId = Trimmed(domain.SchichtId);
        db.StdRglId = Trimmed(domain.StdRglId);
        db.WageType = Trimmed(domain.WageType);
        db.KststId = Trimmed(domain.KststId);
        db.BplId = domain.BplId;
        db.BplName = Trimmed(domain.BplName);
        db.Info = Trimmed(domain.Info);
        db.UDF1 = Trimmed(domain.UDF1);
        db.UDF2 = Trimmed(domain.UDF2);
        db.UDF3 = Trimmed(domain.UDF3);
        db.UDF4 = Trimmed(domain.UDF4);
    }

    /// <summary>Converts a minute count into the SAP TIME duration column value.</summary>
    internal static DateTime? DurationToDatetime(decimal? durationMin) =>
        durationMin.HasValue
            ? DateTime.Today.AddMinutes((double)durationMin.Value)
            : null;
}
