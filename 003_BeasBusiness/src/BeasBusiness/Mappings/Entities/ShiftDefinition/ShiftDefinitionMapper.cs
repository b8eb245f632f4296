/*
 * Converts shift definitions and their work-hour rows between database entities, DTOs and the
 * domain model. Reads go from entity to DTO through HeaderToDto and WorkHourToDto, then from DTO
 * to domain through FromDtoToDomain. Writes copy domain header fields and DTO work-hour fields
 * onto an existing entity with the two Apply methods. Times round-trip through ToHhmm and
 * FromHhmm, and the 1/0 integer flags become booleans and back again.
 */
using System.Globalization;
using BeasBusiness.Models.ShiftDefinition;

namespace BeasBusiness.Mappings.Entities.ShiftDefinition;

/// <summary>
/// Mapping helpers for shift definitions.
/// Converts between DB entities (DateTime times) and DTOs (HH:mm strings).
/// </summary>
internal static class ShiftDefinitionMapper
{
    /// <summary>
    /// Date that parsed times are anchored to; only its time of day matters, since ToHhmm prints
    /// just hours and minutes.
    /// </summary>
    private static readonly DateTime TimeBaseDate = new(1900, 1, 1);

    public static string? ToHhmm(DateTime? value)
    {
        // Invariant culture with HH gives a 24-hour, zero-padded result: 7:05 PM becomes "19:05".
        // Seconds are dropped, and null stays null.
        return value.HasValue
            ? value.Value.ToString("HH:mm", CultureInfo.InvariantCulture)
            : null;
    }

    public static DateTime? FromHhmm(string? value)
    {
        // Blank or null input yields null, which the Apply methods then write to the column.
        if (string.IsNullOrWhiteSpace(value))
            return null;

        // Parts after the second are ignored, so "08:30:15" is read as 08:30.
        var parts = value.Trim().Split(':');
        // Malformed or out-of-range input returns null instead of throwing: "24:00" and "8" fail,
        // while "8:5" is read as 08:05.
        if (parts.Length < 2 ||
            !int.TryParse(parts[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out var hours) ||
            !int.TryParse(parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out var minutes) ||
            hours < 0 || hours > 23 || minutes < 0 || minutes > 59)
        {
            return null;
        }

        // For example, "07:45" gives the base date plus 7 hours and 45 minutes.
        return TimeBaseDate.AddHours(hours).AddMinutes(minutes);
    }

    /// <summary>
    /// SchichtId is trimmed without a null check, so it must be set. The flags are true only when
    /// stored as exactly 1, so null or 2 read as false.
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
            SplittMidnight = (db.SplittMidnight ?? 0) == 1,
            Locked = (db.Locked ?? 0) == 1,
            Color = db.Color,
            BitmapId = db.BitmapId,
            CreatedTimestamp = db.CreatedTimestamp,
            CreatedUser = db.CreatedUser,
            ModifiedTimestamp = db.ModifiedTimestamp,
            ModifiedUser = db.ModifiedUser,
        };
    }

    /// <summary>
    /// Both id columns are trimmed directly and must be non-null; Wagetype is trimmed only when
    /// present.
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
            ModifiedUser = db.ModifiedUser,
        };
    }

    /// <summary>Convert read DTO → domain model.</summary>
    public static ShiftDefinitionDomain FromDtoToDomain(ShiftDefinitionDto dto)
    {
        // A missing Berechnungsdatum becomes 0, and the audit fields are not carried into the
        // domain model.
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
            WorkHours = dto.WorkHours,
        };
    }

    /// <summary>Apply header fields from domain to existing DB entity.</summary>
    public static void ApplyHeaderFields(ShiftDefinitionDomain domain, ShiftDefinitionDB db)
    {
        // SchichtId and the audit fields are not written. Gruppe and StdRglId are stored
        // untrimmed, unlike on read.
        db.Gruppe = domain.Gruppe;
        db.Sortierung = domain.Sortierung;
        db.StdRglId = domain.StdRglId;
        db.Bez = domain.Bez;
        // An invalid or blank time string clears the column rather than keeping the old value.
        db.BdeStart = FromHhmm(domain.BdeStart);
        db.BdeEnde = FromHhmm(domain.BdeEnde);
        db.BdeTyp = domain.BdeTyp;
        db.MittagVon = FromHhmm(domain.MittagVon);
        db.MittagBis = FromHhmm(domain.MittagBis);
        db.MittagDauer = FromHhmm(domain.MittagDauer);
        db.Berechnungsdatum = domain.Berechnungsdatum;
        db.Berechnungab = FromHhmm(domain.Berechnungab);
        // Reverses the read mapping: true is stored as 1 and false as 0.
        db.SplittMidnight = domain.SplittMidnight ? 1 : 0;
        db.Locked = domain.Locked ? 1 : 0;
        db.Color = domain.Color;
        db.BitmapId = domain.BitmapId;
    }

    /// <summary>Apply work-hour fields from DTO to existing DB entity.</summary>
    public static void ApplyWorkHourFields(ShiftWorkHourDto dto, ShiftWorkHourDB db)
    {
        // Ids and audit fields stay as they are. Each time goes through FromHhmm, so bad input
        // becomes null.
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
        // A whitespace-only wage type is stored as null; any other value is trimmed.
        db.Wagetype = string.IsNullOrWhiteSpace(dto.Wagetype) ? null : dto.Wagetype.Trim();
    }
}
