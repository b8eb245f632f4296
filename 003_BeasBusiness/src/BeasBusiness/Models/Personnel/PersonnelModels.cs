/*
 * Validation, transport and mapping types for attendance bookings in the BEAS_ANWSTMP log.
 * AttendanceDomain holds the editable fields of one booking. Its Validate gathers every broken
 * rule before throwing a single ValidationException whose message joins them with spaces, so a
 * caller sees all problems at once. AttendanceDto carries a booking plus recalculated values,
 * joined descriptions and bitmap ids. AttendanceStampDB maps only the key, personnel, stamp time,
 * shift, presence type and wage type columns, with navigations to the personnel and presence-type
 * entities.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Personnel {

    /// <summary>
    /// Domain validation for an attendance booking (the BEAS_ANWSTMP row behind a punch/manual
    /// stamp).
    /// </summary>
    internal class AttendanceDomain
    {
        /// <summary>
        /// Marked required, so an object initialiser must set it, but it may still be set to a
        /// blank string, which Validate rejects.
        /// </summary>
        public required string PersId { get; set; }
        public DateTime VonDat { get; set; }
        public DateTime? BisDat { get; set; }
        public decimal? DauerMin { get; set; }
        public bool Manual { get; set; }
        public string? SchichtId { get; set; }
        public string? StdRglId { get; set; }
        public string? WageType { get; set; }
        public string? KststId { get; set; }
        public int? BplId { get; set; }
        public string? BplName { get; set; }
        public string? Info { get; set; }

        /// <summary>Throws a <see cref="ValidationException"/> collecting all violated rules.</summary>
        public void Validate()
        {
            var errors = new List<string>();

            // The required and length checks run independently, so a string of 21 spaces adds both
            // messages.
            if (string.IsNullOrWhiteSpace(PersId)) errors.Add("Personnel is required.");
            if (PersId != null && PersId.Length > 20)
                errors.Add("Personnel ID must not exceed 20 characters.");
            // default(DateTime) is 0001-01-01 00:00, so an unset VonDat is caught here.
            if (VonDat == default)
                errors.Add("From date/time is required.");
            // A null BisDat passes. When both dates are given, equal values pass, so a zero-length
            // window is accepted.
            if (BisDat.HasValue && BisDat.Value < VonDat)
                errors.Add("To must not be earlier than From.");
            // These two duration rules overlap. A manual entry with DauerMin -5 gets both
            // messages, while a non-manual entry with 0 or null passes both.
            if (Manual && (DauerMin is null || DauerMin <= 0))
                errors.Add("A manual entry requires a duration greater than zero.");
            if (DauerMin.HasValue && DauerMin.Value < 0)
                errors.Add("Duration must not be negative.");
            // These optional ids are only length-checked. KststId, BplId and BplName are not
            // checked at all.
            if (SchichtId != null && SchichtId.Length > 20) errors.Add("Shift ID must not exceed 20 characters.");
            if (StdRglId != null && StdRglId.Length > 20) errors.Add("Period rule ID must not exceed 20 characters.");
            if (WageType != null && WageType.Length > 20) errors.Add("Wage type must not exceed 20 characters.");
            if (Info != null && Info.Length > 50) errors.Add("Info must not exceed 50 characters.");

            // Messages appear in the order the checks run, for example "Personnel is required.
            // From date/time is required." for a blank id with no From date.
            if (errors.Count > 0)
                throw new ValidationException(string.Join(" ", errors));
        }
    }

    /// <summary>
    /// Transport shape for an attendance booking (BEAS_ANWSTMP).
    /// </summary>
    public class AttendanceDto
    {
        /// <summary>
        /// BuchNrId is a double here, the same type as the BUCHNR_ID key of AttendanceStampDB.
        /// </summary>
        public double BuchNrId { get; set; }
        public required string PersId { get; set; }
        public DateTime VonDat { get; set; }
        public DateTime? BisDat { get; set; }
        public decimal? DauerMin { get; set; }
        public bool Manual { get; set; }
        public bool Changed { get; set; }
        public string? OrginalZeit { get; set; }
        public string? SchichtId { get; set; }
        public string? StdRglId { get; set; }
        public string? WageType { get; set; }
        public string? KststId { get; set; }
        public int? BplId { get; set; }
        public string? BplName { get; set; }
        public string? Info { get; set; }
        // --- recalculated window and codes ---
        public DateTime? VonRechDat { get; set; }
        /// <summary>
        /// The Rech-prefixed fields hold the recalculated window, duration, shift, rule and wage
        /// type beside the booked ones. AttendanceDomain has no counterpart for them, so Validate
        /// never checks them.
        /// </summary>
        public DateTime? BisRechDat { get; set; }
        public decimal? RechDauerMin { get; set; }
        /// <summary>Assessment (evaluation) timestamp.</summary>
        public DateTime? BewertungDat { get; set; }
        public string? RechSchichtId { get; set; }
        public string? RechStdRglId { get; set; }
        public string? RechWageType { get; set; }
        // --- joined descriptions/layout ids ---
        public string? ShiftDescription { get; set; }
        public string? PeriodRuleDescription { get; set; }
        public string? WageTypeDescription { get; set; }
        /// <summary>
        /// Bitmap ids sit beside the joined descriptions, one pair each for shift, period rule and
        /// wage type.
        /// </summary>
        public string? ShiftBitmapId { get; set; }
        public string? PeriodRuleBitmapId { get; set; }
        public string? WageTypeBitmapId { get; set; }
        public DateTime? CreatedTimestamp { get; set; }
        public string? CreatedUser { get; set; }
        public DateTime? ModifiedTimestamp { get; set; }
        public string? ModifiedUser { get; set; }
    }

    /// <summary>
    /// Maps to BEAS_ANWSTMP — the raw attendance booking log.
    /// </summary>
    [Table("BEAS_ANWSTMP")]
    [NotAuditable("Append-only attendance stamp log")]
    [NoPermissionResource("Covered by 'personnel'")]
    internal class AttendanceStampDB
    {
        /// <summary>
        /// BuchNrId is the only key, stored as a double. This class maps none of the To, duration,
        /// manual or info fields that AttendanceDto carries.
        /// </summary>
        [Key, Column("BUCHNR_ID")] public double BuchNrId { get; set; }
        [Column("PERS_ID"), StringLength(20)] public string? PersId { get; set; }
        /// <summary>
        /// StampDateTime is nullable here, while AttendanceDomain requires a non-default VonDat.
        /// </summary>
        [Column("STMPDATZT")] public DateTime? StampDateTime { get; set; }
        [Column("SCHICHT_ID"), StringLength(20)] public string? SchichtId { get; set; }
        [Column("PRESENCETYPE"), StringLength(20)] public string? PresenceTypeCode { get; set; }
        [Column("WAGETYPE"), StringLength(20)] public string? WageType { get; set; }

        /// <summary>
        /// Both navigations are virtual, so lazy-loading proxies can override them if enabled. No
        /// foreign-key attribute here ties them to PersId or PresenceTypeCode.
        /// </summary>
        public virtual PersonnelDB? Personnel { get; set; }
        public virtual PresenceTypeDB? PresenceTypeNav { get; set; }
    }
}
