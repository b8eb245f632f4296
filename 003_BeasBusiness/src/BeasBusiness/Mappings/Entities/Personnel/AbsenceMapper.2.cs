/*
 * Turns a stored absence row into its DTO, the DTO into a domain object, and that domain object
 * back onto an existing row. The caller resolves the reason and wage type descriptions and passes
 * them into ToDto. The row keeps text flags as "J"/"N" and numeric flags as 1/0, and ApplyFields
 * writes them in the same forms ToDto reads, so each edited flag survives the round trip.
 */
using BeasBusiness.Models.AbsenceTime;
using BeasBusiness.Models.Personnel;

namespace BeasBusiness.Mappings.Entities.Personnel
{
    // AbsenceTimeDB + resolved reason and wage type descriptions -> AbsenceDto.
    internal static class AbsenceMapper
    {
        /// <summary>
        /// Null, empty and whitespace-only text becomes null, and anything else loses its outer
        /// spaces, so "  U1 " becomes "U1".
        /// </summary>
        private static string? Trimmed(string? value)
        {
            return string.IsNullOrWhiteSpace(value) ? null : value.Trim();
        }

        // 'J'/'N' text flags are true only for "J"; the numeric flags are true only for 1,
        // a missing value reads false.
        public static AbsenceDto ToDto(
            AbsenceTimeDB db,
            string? reasonDescription,
            string? wageType1Description,
            string? wageType2Description) => new()
        {
            BuchNrId = db.BuchNrId,
            PersId = (db.PersId ?? string.Empty).Trim(),
            AbsenceReasonId = Trimmed(db.AbsenceReasonId),
            ReasonDescription = reasonDescription,
            Description = Trimmed(db.Description),
            Von = db.Von ?? default,
            Bis = db.Bis ?? default,
            Hours = db.Hours,
            WageType1 = Trimmed(db.WageType1),
            WageType1Pc = db.WageType1Pc,
            WageType2 = Trimmed(db.WageType2),
            WageType2Pc = db.WageType2Pc,
            WageType1Description = wageType1Description,
            WageType2Description = wageType2Description,

            PlanToActual = db.AddSollStd is not null && db.AddSollStd.Trim() == "J",
            ConsiderAttendance = (int?)db.AnwBeachtung == 1,
            DayOff = (int?)db.FreeOfWork == 1,
            Available = (int?)db.IfAvailable == 1,
            ConsiderTime = db.ZeitBeachtung is not null && db.ZeitBeachtung.Trim() == "J",

            CreatedTimestamp = db.CreatedTimestamp,
            CreatedUser = db.CreatedUser,
            ModifiedTimestamp = db.ModifiedTimestamp,
            ModifiedUser = db.ModifiedUser,
        };

        /// <summary>
        /// Copies only the editable values, so BuchNrId, the descriptions, the audit fields and
        /// ConsiderTime are not carried into the domain object.
        /// </summary>
        public static AbsenceDomain FromDtoToDomain(AbsenceDto dto) => new()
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
        };

        /// <summary>
        /// Overwrites the editable columns of a row the caller already holds, and leaves PersId,
        /// BuchNrId, the audit columns and ZeitBeachtung as they are.
        /// </summary>
        public static void ApplyFields(AbsenceDomain domain, AbsenceTimeDB db)
        {
            db.AbsenceReasonId = Trimmed(domain.AbsenceReasonId);
            db.Description = Trimmed(domain.Description);
            // Date drops the time of day, so an absence starting at 14:30 is stored as starting at
            // midnight of that day.
            db.Von = domain.Von.Date;
            db.Bis = domain.Bis.Date;
            db.Hours = domain.Hours;
            db.WageType1 = Trimmed(domain.WageType1);
            db.WageType1Pc = domain.WageType1Pc;
            db.WageType2 = Trimmed(domain.WageType2);
            db.WageType2Pc = domain.WageType2Pc;

            // ToDto counts only "J" as true after trimming, so true and false read back unchanged.
            db.AddSollStd = domain.PlanToActual ? "J" : "N";
            // A null ConsiderAttendance is written as 0 and so reads back as false.
            db.AnwBeachtung = domain.ConsiderAttendance is true ? (short)1 : (short)0;
            db.FreeOfWork = domain.DayOff is true ? (short)1 : (short)0;
            db.IfAvailable = domain.Available is true ? 1 : 0;
        }
    }
}
