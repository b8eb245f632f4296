using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Personnel {

    /// <summary>
    /// Maps to BEAS_PERS_STDKONTONR — a personnel's on-account assignment (1 or 2) per date range.
    /// Composite PK (PersId, VonDat).
    /// </summary>
    [Table("BEAS_PERS_STDKONTONR")]
    [PrimaryKey(nameof(PersId), nameof(VonDat))]
    [Auditable("PersonnelAccountPlan", Category = "Attendance")]
    [NoPermissionResource("Covered by 'personnel'")]
    internal class PersonnelAccountPlanDB
    {
        /// <summary>
        /// Keyed by person and start date: one person cannot have two plans starting on the same
        /// day, although the key alone does not stop ranges from overlapping.
        /// </summary>
        [Column("PERS_ID"), StringLength(20)] public string? PersId { get; set; }
        [Column("VON_DAT")] public DateTime VonDat { get; set; }
        /// <summary>
        /// BisDat is non-nullable here, so every plan has an end date; there are no open-ended
        /// assignments.
        /// </summary>
        [Column("BIS_DAT")] public DateTime BisDat { get; set; }
        /// <summary>
        /// The column is nullable, but the domain class requires 1 or 2 before a save.
        /// </summary>
        [Column("NUMMER")] public short? Nummer { get; set; }
        [Column("INFO"), StringLength(50)] public string? Info { get; set; }
        [Column("ERFTSTAMP")] public DateTime? CreatedTimestamp { get; set; }
        [Column("ERFUSER"), StringLength(25)] public string? CreatedUser { get; set; }
        [Column("ANDTSTAMP")] public DateTime? ModifiedTimestamp { get; set; }
        [Column("ANDUSER"), StringLength(25)] public string? ModifiedUser { get; set; }
    }

    /// <summary>
    /// Domain validation for a personnel on-account assignment: account must be 1 or 2,
    /// the personnel is required, and the date range must be non-default and ordered
    /// (To on or after From).
    /// </summary>
    internal class PersonnelAccountPlanDomain
    {
        public required string PersId { get; set; }
        public DateTime VonDat { get; set; }
        public DateTime BisDat { get; set; }
        public short Nummer { get; set; }
        public string? Info { get; set; }

        /// <summary>Throws a <see cref="ValidationException"/> collecting all violated rules.</summary>
        public void Validate()
        {
            var errors = new List<string>();
            // All rules are collected before the throw so the caller sees every violation in one
            // message.
            if (string.IsNullOrWhiteSpace(PersId)) errors.Add("Personnel is required.");
            if (VonDat == default) errors.Add("From date is required.");
            if (BisDat == default) errors.Add("To date is required.");
            // Only compared when both dates are set, so a missing date yields just its "required"
            // message. Equal dates pass, e.g. From = To = the same day is a one-day plan.
            if (VonDat != default && BisDat != default && BisDat < VonDat) errors.Add("To date must be on or after the From date.");
            // Any value other than 1 or 2 fails, including 0, which is what an unset short holds.
            if (Nummer != 1 && Nummer != 2) errors.Add("On Account must be 1 or 2.");
            if (Info != null && Info.Length > 50) errors.Add("Info must not exceed 50 characters.");
            if (errors.Count > 0) throw new ValidationException(string.Join(" ", errors));
        }
    }

    /// <summary>
    /// Transport shape for a personnel's on-account assignment.
    /// </summary>
    public class PersonnelAccountPlanDto
    {
        /// <summary>Personnel ID.</summary>
        public required string PersId { get; set; }
        /// <summary>Start of the on-account assignment — UI label "From".</summary>
        public DateTime VonDat { get; set; }
        /// <summary>End of the on-account assignment — UI label "To".</summary>
        public DateTime BisDat { get; set; }
        /// <summary>Account number (1 or 2).</summary>
        public short? Nummer { get; set; }
        /// <summary>Free comment.</summary>
        public string? Info { get; set; }
        public DateTime? CreatedTimestamp { get; set; }
        public string? CreatedUser { get; set; }
        public DateTime? ModifiedTimestamp { get; set; }
        public string? ModifiedUser { get; set; }
    }
}
