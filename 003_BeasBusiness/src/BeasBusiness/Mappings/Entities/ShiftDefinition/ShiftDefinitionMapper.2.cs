/*
 * Converts shift definitions and their work-hour rows between database rows, wire DTOs and the
 * domain object. Times are stored as dates on 1900-01-01, so ToHhmm formats them as "HH:mm"
 * strings on the way out and FromHhmm rebuilds them on the way in. Reads go through HeaderToDto
 * and WorkHourToDto, while writes go DTO to FromDtoToDomain to ApplyHeaderFields, with
 * ApplyWorkHourFields handling each work-hour row.
 */
using System.Globalization;
using BeasBusiness.Models.ShiftDefinition;

namespace BeasBusiness.Mappings.Entities.ShiftDefinition;

/// <summary>
/// Converts between the database models and the HTTP wire DTOs + domain object.
///
/// The DB stores every shift time as a date value (time-of-day encoded as an offset
/// from 1900-01-01), so the mapper round-trips "HH:mm" strings through <see cref="TimeBaseDate"/>.
/// </summary>
internal static class ShiftDefinitionMapper
{
    /// <summary>
    /// Fixed date part shared by every written time, so only the hours and minutes added by
    /// FromHhmm carry meaning.
    /// </summary>
    private static readonly DateTime TimeBaseDate = new(1900, 1, 1);

    /// <summary>
    /// Returns null for null input, keeping empty columns empty, and drops the date part entirely,
    /// so 1900-01-01 07:05 becomes "07:05".
    /// </summary>
    public static string? ToHhmm(DateTime? value)
    {
        return value?.ToString("HH:mm", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Builds the DATE column value (TimeBaseDate + hours and minutes) for an "HH:mm" string. Returns null if parsing fails.
    /// </summary>
    public static DateTime? FromHhmm(string? value)
    {
        // Blank, malformed or out-of-range input all give null, which the Apply methods then write
        // to the column.
        if (string.IsNullOrWhiteSpace(value)) return null;
        var parts = value.Trim().Split(':');
        // Anything after the second colon is ignored, so "08:30:15" still maps to 08:30.
        if (parts.Length < 2) return null;
        if (!int.TryParse(parts[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out var hours)) return null;
        if (!int.TryParse(parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out var minutes)) return null;
        // Rejects hours of 24 or more and minutes of 60 or more, for example "24:00";
        // NumberStyles.Integer accepts a sign, so "-1:00" parses and is rejected only here.
        if (hours is < 0 or > 23 || minutes is < 0 or > 59) return null;
        // For example, "7:05" splits into 7 and 5 and yields 1900-01-01 07:05, which ToHhmm turns
        // back into "07:05".
        return TimeBaseDate.AddHours(hours).AddMinutes(minutes);
    }

    /// <summary>
    /// Key columns are trimmed, which the code expects to be non-null for SchichtId. Flag columns
    /// count as true only when they equal 1, so null and 0 both read as false.
    /// </summary>
    public static ShiftDefinitionDto HeaderToDto(ShiftDefinitionDB db)
    {
        return new ShiftDefinitionDto
        {
            SchichtId = db.SchichtId.Trim(),
            Gruppe = db.Gruppe?.Trim(),
            Sortierung = db.Sortierung,
            StdRglId = db.StdRglId?.Trim(),
            Bez = db.Bez,
            BdeStart = ToHhmm(db.BdeStart),
            BdeEnde = ToHhmm(db.BdeEnde),
            BdeTyp = db.BdeTyp,
            MittagVon = ToHhmm(db.MittagVon),
            MittagBis = ToHhmm(db.MittagBis),
            MittagDauer = ToHhmm(db.MittagDauer),
            Berechnungsdatum = db.Berechnungsdatum,
            Berechnungab = ToHhmm(db.Berechnungab),
            SplittMidnight = db.SplittMidnight.GetValueOrDefault() == 1,
            Locked = db.Locked.GetValueOrDefault() == 1,
            Color = db.Color,
            BitmapId = db.BitmapId,
            CreatedTimestamp = db.CreatedTimestamp,
            CreatedUser = db.CreatedUser,
            ModifiedTimestamp = db.ModifiedTimestamp,
            ModifiedUser = db.ModifiedUser
        };
    }

    /// <summary>
    /// Both key columns are trimmed and every time column is reduced to "HH:mm" or null.
    /// </summary>
    public static ShiftWorkHourDto WorkHourToDto(ShiftWorkHourDB db)
    {
        return new ShiftWorkHourDto
        {
            TagmusterId = db.TagmusterId.Trim(),
            SchichtId = db.SchichtId.Trim(),
            AnfVon = ToHhmm(db.AnfVon),
            AnfBis = ToHhmm(db.AnfBis),
            Pause1Von = ToHhmm(db.Pause1Von),
            Pause1Bis = ToHhmm(db.Pause1Bis),
            Pause2Von = ToHhmm(db.Pause2Von),
            Pause2Bis = ToHhmm(db.Pause2Bis),
            Pause3Von = ToHhmm(db.Pause3Von),
            Pause3Bis = ToHhmm(db.Pause3Bis),
            EndeVon = ToHhmm(db.EndeVon),
            EndeBis = ToHhmm(db.EndeBis),
            TagStd = ToHhmm(db.TagStd),
            TagStd2 = ToHhmm(db.TagStd2),
            TagStd3 = ToHhmm(db.TagStd3),
            Wagetype = db.Wagetype?.Trim(),
            CreatedTimestamp = db.CreatedTimestamp,
            CreatedUser = db.CreatedUser,
            ModifiedTimestamp = db.ModifiedTimestamp,
            ModifiedUser = db.ModifiedUser
        };
    }

    /// <summary>
    /// A missing Berechnungsdatum becomes 0. Time values stay as strings here and are converted
    /// only when applied to the row.
    /// </summary>
    public static ShiftDefinitionDomain FromDtoToDomain(ShiftDefinitionDto dto)
    {
        return new ShiftDefinitionDomain
        {
            SchichtId = dto.SchichtId,
            Gruppe = dto.Gruppe,
            Sortierung = dto.Sortierung,
            StdRglId = dto.StdRglId,
            Bez = dto.Bez,
            BdeStart = dto.BdeStart,
            BdeEnde = dto.BdeEnde,
            BdeTyp = dto.BdeTyp,
            MittagVon = dto.MittagVon,
            MittagBis = dto.MittagBis,
            MittagDauer = dto.MittagDauer,
            Berechnungsdatum = dto.Berechnungsdatum ?? 0,
            Berechnungab = dto.Berechnungab,
            SplittMidnight = dto.SplittMidnight,
            Locked = dto.Locked,
            Color = dto.Color,
            BitmapId = dto.BitmapId,
            WorkHours = dto.WorkHours
        };
    }

    /// <summary>
    /// Leaves SchichtId and the created and modified audit columns untouched, so the caller keeps
    /// ownership of the key and audit data. An unparseable time string clears its column instead of
    /// keeping the old value.
    /// </summary>
    public static void ApplyHeaderFields(ShiftDefinitionDomain domain, ShiftDefinitionDB db)
    {
        db.Gruppe = domain.Gruppe;
        db.Sortierung = domain.Sortierung;
        db.StdRglId = domain.StdRglId;
        db.Bez = domain.Bez;
        db.BdeStart = FromHhmm(domain.BdeStart);
        db.BdeEnde = FromHhmm(domain.BdeEnde);
        db.BdeTyp = domain.BdeTyp;
        db.MittagVon = FromHhmm(domain.MittagVon);
        db.MittagBis = FromHhmm(domain.MittagBis);
        db.MittagDauer = FromHhmm(domain.MittagDauer);
        db.Berechnungsdatum = domain.Berechnungsdatum;
        db.Berechnungab = FromHhmm(domain.Berechnungab);
        // Booleans go back as 1 or 0, which HeaderToDto reads as true or false.
        db.SplittMidnight = domain.SplittMidnight ? 1 : 0;
        db.Locked = domain.Locked ? 1 : 0;
        db.Color = domain.Color;
        db.BitmapId = domain.BitmapId;
    }

    /// <summary>
    /// Only time columns and Wagetype are written. TagmusterId and SchichtId stay as the caller set
    /// them.
    /// </summary>
    public static void ApplyWorkHourFields(ShiftWorkHourDto dto, ShiftWorkHourDB db)
    {
        db.AnfVon = FromHhmm(dto.AnfVon);
        db.AnfBis = FromHhmm(dto.AnfBis);
        db.Pause1Von = FromHhmm(dto.Pause1Von);
        db.Pause1Bis = FromHhmm(dto.Pause1Bis);
        db.Pause2Von = FromHhmm(dto.Pause2Von);
        db.Pause2Bis = FromHhmm(dto.Pause2Bis);
        db.Pause3Von = FromHhmm(dto.Pause3Von);
        db.Pause3Bis = FromHhmm(dto.Pause3Bis);
        db.EndeVon = FromHhmm(dto.EndeVon);
        db.EndeBis = FromHhmm(dto.EndeBis);
        db.TagStd = FromHhmm(dto.TagStd);
        db.TagStd2 = FromHhmm(dto.TagStd2);
        db.TagStd3 = FromHhmm(dto.TagStd3);
        // A blank wage type is stored as null rather than as an empty or whitespace string.
        db.Wagetype = string.IsNullOrWhiteSpace(dto.Wagetype) ? null : dto.Wagetype.Trim();
    }
}
