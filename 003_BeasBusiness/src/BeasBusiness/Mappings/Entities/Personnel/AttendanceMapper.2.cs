/*
 * Builds an attendance DTO from a stored row plus shift, period rule and wage type lookups,
 * narrows the DTO to a domain object, and writes that object onto an existing row. The caller
 * finds each lookup and passes it in as a description and bitmap id pair. The calculated values
 * (the Rech fields, BewertungDat, OrginalZeit) and the Changed flag go only into the DTO.
 * FromDtoToDomain and ApplyFields do not carry them, so saving leaves those columns untouched.
 */
using BeasBusiness.Models.Personnel;
using BeasBusiness.Models.ShiftDefinition;

namespace BeasBusiness.Mappings.Entities.Personnel
{
    // AttendanceTimeDB + shift, period rule and wage type lookups -> AttendanceDto.
    internal static class AttendanceMapper
    {
        /// <summary>
        /// Null, empty and whitespace-only text becomes null, and anything else is trimmed.
        /// </summary>
        private static string? Trimmed(string? value)
        {
            return string.IsNullOrWhiteSpace(value) ? null : value.Trim();
        }

        // Case-insensitive truth tests for the persisted 'M'/'J' flags.
        private static bool IsM(string? flag) =>
            flag is not null && flag.Trim().Equals("M", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// As with IsM, " j " and "J" both count as true, while null and any other text count as
        /// false.
        /// </summary>
        private static bool IsJ(string? flag) =>
            flag is not null && flag.Trim().Equals("J", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// BplId and the date and minute values are copied unchanged, and only the text columns
        /// pass through Trimmed, so blank ids reach the DTO as null.
        /// </summary>
        public static AttendanceDto ToDto(
            AttendanceTimeDB db,
            (string? Description, string? BitmapId) shift,
            (string? Description, string? BitmapId) periodRule,
            (string? Description, string? BitmapId) wageType) => new()
            {
                BuchNrId = db.BuchNrId,
                PersId = (db.PersId ?? string.Empty).Trim(),
                VonDat = db.VonDat,
                BisDat = db.BisDat,
                DauerMin = db.DauerMin,
                Manual = IsM(db.Manuell),
                Changed = IsJ(db.Geaendert),
                OrginalZeit = Trimmed(db.OrginalZeit),
                SchichtId = Trimmed(db.SchichtId),
                StdRglId = Trimmed(db.StdRglId),
                WageType = Trimmed(db.WageType),
                KststId = Trimmed(db.KststId),
                BplId = db.BplId,
                BplName = Trimmed(db.BplName),
                Info = Trimmed(db.Info),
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

                CreatedTimestamp = db.CreatedTimestamp,
                CreatedUser = db.CreatedUser,
                ModifiedTimestamp = db.ModifiedTimestamp,
                ModifiedUser = db.ModifiedUser,
            };

        /// <summary>
        /// Keeps only the values the user edits and drops the lookup descriptions, bitmap ids,
        /// BuchNrId and audit fields.
        /// </summary>
        public static AttendanceDomain FromDtoToDomain(AttendanceDto dto) => new()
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
        };

        /// <summary>
        /// Overwrites the editable columns of a row the caller already holds, and leaves PersId,
        /// Geaendert and OrginalZeit as they are.
        /// </summary>
        public static void ApplyFields(AttendanceDomain domain, AttendanceTimeDB db)
        {
            db.VonDat = domain.VonDat;
            db.BisDat = domain.BisDat;
            db.DauerMin = domain.DauerMin;
            // DurationToDatetime turns 90 minutes into today at 01:30 and a null duration into
            // null, so the date part of Dauer is the day the save runs.
            db.Dauer = DurationToDatetime(domain.DauerMin);
            // Stored as "M" or "N", and IsM reads "M" back as true, so the flag survives the round
            // trip.
            db.Manuell = domain.Manual ? "M" : "N";
            db.SchichtId = Trimmed(domain.SchichtId);
            db.StdRglId = Trimmed(domain.StdRglId);
            db.WageType = Trimmed(domain.WageType);
            db.KststId = Trimmed(domain.KststId);
            db.BplId = domain.BplId;
            db.BplName = Trimmed(domain.BplName);
            db.Info = Trimmed(domain.Info);
        }

        // A duration in minutes expressed as today's date plus that many minutes.
        internal static DateTime? DurationToDatetime(decimal? durationMin) =>
            durationMin is null ? null : DateTime.Today.AddMinutes((double)durationMin.Value);
    }
}
