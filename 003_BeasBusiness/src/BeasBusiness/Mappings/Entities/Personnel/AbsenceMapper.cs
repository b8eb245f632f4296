/*
 * Converts absence rows between the database row, the wire contract and the domain model. On the
 * read path, ToDto takes the row plus three lookups resolved by the caller (reason, wage type 1,
 * wage type 2), trims the text codes and turns the J and 1 flags into booleans. On the write path,
 * FromDtoToDomain copies the writable fields into a domain object. ApplyFields then writes that
 * domain object onto an existing row, encoding the booleans back into the stored flag values.
 */
using BeasBusiness.Models.AbsenceTime;
using BeasBusiness.Models.Personnel;

namespace BeasBusiness.Mappings.Entities.Personnel;

/// <summary>
/// Hand-written mapper between <see cref="AbsenceTimeDB"/> and the wire contracts.
/// A <c>Select</c> projection cannot resolve the
/// reason / wage type lookups or translate the <c>N</c>/<c>J</c> flags, so the read path
/// hydrates the database row here.
/// </summary>
internal static class AbsenceMapper
{
    /// <summary>
    /// Blank or null text becomes null, and any other text is trimmed: "  AB " becomes "AB" and "
    /// " becomes null. Both the read and the write paths use it, so a whitespace-only code is never
    /// returned or stored as text.
    /// </summary>
    private static string? Trimmed(string? value) =>
        string.IsNullOrWhiteSpace(value) ? null : value.Trim();

    /// <summary>Hydrates one absence row for reading. Lookups arrive pre-resolved.</summary>
    public static AbsenceDto ToDto(
        AbsenceTimeDB db,
        (string? Description, string? BitmapId, int? Color) reason,
        (string? Description, string? BitmapId, int? Color) wageType1,
        (string? Description, string? BitmapId, int? Color) wageType2) =>
        new()
        {
            BuchNrId = db.BuchNrId,
            PersId = (db.PersId ?? string.Empty).Trim(),
            AbsenceReasonId = Trimmed(db.AbsenceReasonId),
            ReasonDescription = reason.Description,
            AbsenceReasonBitmapId = reason.BitmapId,
            AbsenceReasonColor = reason.Color,
            Description = Trimmed(db.Description),
            Von = db.Von ?? default,
            Bis = db.Bis ?? default,
            Hours = db.Hours,
            WageType1 = Trimmed(db.WageType1),
            WageType1Pc = db.WageType1Pc,
            WageType2 = Trimmed(db.WageType2),
            WageType2Pc = db.WageType2Pc,
            WageType1Description = wageType1.Description,
            WageType1BitmapId = wageType1.BitmapId,
            WageType2Description = wageType2.Description,
            WageType2BitmapId = wageType2.BitmapId,
            WageType1Color = wageType1.Color,
            WageType2Color = wageType2.Color,
            PlanToActual = db.AddSollStd != null && db.AddSollStd.Trim() == "J",
            ConsiderAttendance = db.AnwBeachtung == 1,
            DayOff = db.FreeOfWork == 1,
            Available = db.IfAvailable == 1,
            ConsiderTime = db.ZeitBeachtung != null && db.ZeitBeachtung.Trim() == "J",
            UDF1 = db.UDF1,
            UDF2 = db.UDF2,
            UDF3 = db.UDF3,
            UDF4 = db.UDF4,
            CreatedTimestamp = db.CreatedTimestamp,
            CreatedUser = db.CreatedUser,
            ModifiedTimestamp = db.ModifiedTimestamp,
            ModifiedUser = db.ModifiedUser
        };

    /// <summary>Carries the write fields of an absence wire contract onto its domain.</summary>
    public static AbsenceDomain FromDtoToDomain(AbsenceDto dto) =>
        new()
        {
            PersId = dto.PersId,
            AbsenceReasonId = dto.AbsenceReasonId,
            Description = dto.Description,
            Von = dto.Von,
            Bis = dto.Bis,
            Hours = dto.Hours,
            WageType1 = dto.WageType1,
            WageType1Pc = dto.WageType1Pc,
            WageType2 = dto.WageType2,
            WageType2Pc = dto.WageType2Pc,
            PlanToActual = dto.PlanToActual,
            ConsiderAttendance = dto.ConsiderAttendance,
            DayOff = dto.DayOff,
            Available = dto.Available,
            UDF1 = dto.UDF1,
            UDF2 = dto.UDF2,
            UDF3 = dto.UDF3,
            UDF4 = dto.UDF4
        };

    /// <summary>
    /// Writes the domain's mutable fields onto an existing row. <c>PersId</c> and the
    /// creation columns are set on insert and never touched here.
    /// </summary>
    public static void ApplyFields(AbsenceDomain domain, AbsenceTimeDB db)
    {
        db.AbsenceReasonId = Trimmed(domain.AbsenceReasonId);
        db.Description = Trimmed(domain.Description);
        // Date drops the time of day, so a Von at 14:30 on some day is stored as midnight of that
        // day; any time part sent by the caller is lost.
        db.Von = domain.Von.Date;
        db.Bis = domain.Bis.Date;
        db.Hours = domain.Hours;
        db.WageType1 = Trimmed(domain.WageType1);
        db.WageType1Pc = domain.WageType1Pc;
        db.WageType2 = Trimmed(domain.WageType2);
        db.WageType2Pc = domain.WageType2Pc;
        // ToDto reads only a value that trims to "J" as true, so the stored "N", or anything else,
        // reads back as false.
        db.AddSollStd = domain.PlanToActual ? "J" : "N";
        // AnwBeachtung and FreeOfWork take a short, while IfAvailable takes an int; ToDto compares
        // each one with 1, so only the value 1 reads back as true.
        db.AnwBeachtung = (short)(domain.ConsiderAttendance ? 1 : 0);
        db.FreeOfWork = (short)(domain.DayOff ? 1 : 0);
        db.IfAvailable = domain.Available ? 1 : 0;
        // The UDF fields are trimmed and blank-to-null on write, but ToDto returns them exactly as
        // stored, without trimming.
        db.UDF1 = Trimmed(domain.UDF1);
        db.UDF2 = Trimmed(domain.UDF2);
        db.UDF3 = Trimmed(domain.UDF3);
        db.UDF4 = Trimmed(domain.UDF4);
    }
}
