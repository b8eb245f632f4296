/*
 * Maps two tables onto entity classes through data-annotation attributes: attendance time bookings
 * and day templates. The attendance row stores each booking twice, once as raw columns and once as
 * a parallel "Rech" set, plus shift, rule, wage type, cost centre, user fields and audit columns.
 * For day templates, an entity class, a domain class that checks itself and a DTO carry the same
 * fields. The entity stores Locked as a nullable int while the domain class and the DTO use bool,
 * so any copy between them has to convert.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;

namespace BeasBusiness.Models.ShiftDefinition
{
    /// <summary>
    /// The attendance entity declares no permission resource of its own. The attribute's text names
    /// the resource that governs access instead.
    /// </summary>
    [NoPermissionResource("Covered by 'personnel'")]

    [Auditable("Attendance", Category = "Attendance")]
    [Table("BEAS_ANWZEIT")]
    internal class AttendanceTimeDB
    {
        /// <summary>
        /// Single-column primary key of a booking row, typed as double.
        /// </summary>
        [Key]
        [Column("BUCHNR_ID")]
        public double BuchNrId { get; set; }

        [Column("PERS_ID")]
        [StringLength(20)]
        public string? PersId { get; set; }

        /// <summary>
        /// VonDat is the only non-nullable date on the row. Every other date and duration column
        /// may be null.
        /// </summary>
        [Column("VONDAT")]
        public DateTime VonDat { get; set; }

        [Column("BISDAT")]
        public DateTime? BisDat { get; set; }

        /// <summary>
        /// The duration is held twice, as a DateTime in Dauer and as a decimal in DauerMin. Nothing
        /// here keeps the two in step.
        /// </summary>
        [Column("DAUER")]
        public DateTime? Dauer { get; set; }

        [Column("DAUER_MIN")]
        public decimal? DauerMin { get; set; }

        /// <summary>
        /// The Rech columns mirror VonDat, BisDat, Dauer and DauerMin as a second set of values.
        /// The entity does not derive them from the raw columns.
        /// </summary>
        [Column("VONRECHDAT")]
        public DateTime? VonRechDat { get; set; }

        [Column("BISRECHDAT")]
        public DateTime? BisRechDat { get; set; }

        [Column("RECHDAUER")]
        public DateTime? RechDauer { get; set; }

        [Column("RECHDAUER_MIN")]
        public decimal? RechDauerMin { get; set; }

        /// <summary>
        /// Manuell and Geaendert are one-character flag columns kept as strings. Their allowed
        /// values are not defined here.
        /// </summary>
        [Column("MANUELL")]
        [StringLength(1)]
        public string? Manuell { get; set; }

        [Column("GEAENDERT")]
        [StringLength(1)]
        public string? Geaendert { get; set; }

        [Column("ORGINALZEIT")]
        [StringLength(30)]
        public string? OrginalZeit { get; set; }

        /// <summary>
        /// SchichtId, StdRglId and WageType have Rech counterparts further down, following the same
        /// pairing as the times.
        /// </summary>
        [Column("SCHICHT_ID")]
        [StringLength(20)]
        public string? SchichtId { get; set; }

        [Column("STDRGL_ID")]
        [StringLength(20)]
        public string? StdRglId { get; set; }

        [Column("WAGETYPE")]
        [StringLength(20)]
        public string? WageType { get; set; }

        [Column("RECH_SCHICHT_ID")]
        [StringLength(20)]
        public string? RechSchichtId { get; set; }

        [Column("RECH_STDRGL_ID")]
        [StringLength(20)]
        public string? RechStdRglId { get; set; }

        [Column("RECHWAGETYPE")]
        [StringLength(20)]
        public string? RechWageType { get; set; }

        [Column("KSTST_ID")]
        [StringLength(20)]
        public string? KststId { get; set; }

        [Column("INFO")]
        [StringLength(50)]
        public string? Info { get; set; }

        [Column("UDF1")]
        [StringLength(50)]
        public string? UDF1 { get; set; }

        [Column("UDF2")]
        [StringLength(50)]
        public string? UDF2 { get; set; }

        [Column("UDF3")]
        [StringLength(50)]
        public string? UDF3 { get; set; }

        [Column("UDF4")]
        [StringLength(50)]
        public string? UDF4 { get; set; }

        [Column("BPLId")]
        public int? BplId { get; set; }

        [Column("BPLName")]
        [StringLength(100)]
        public string? BplName { get; set; }

        [Column("BEWERTUNGDAT")]
        public DateTime? BewertungDat { get; set; }

        /// <summary>
        /// These four audit columns repeat on every auditable entity in these files. This class
        /// only maps them and does not fill them.
        /// </summary>
        [Column("ERFTSTAMP")]
        public DateTime? CreatedTimestamp { get; set; }

        [Column("ERFUSER")]
        [StringLength(25)]
        public string? CreatedUser { get; set; }

        [Column("ANDTSTAMP")]
        public DateTime? ModifiedTimestamp { get; set; }

        [Column("ANDUSER")]
        [StringLength(25)]
        public string? ModifiedUser { get; set; }
    }

    [PermissionResource("day-templates", Category = "Attendance", Module = "Master Data")]

    [Auditable("DayTemplate", Category = "Attendance")]
    [Table("BEAS_TAGMUSTER")]
    internal class DayTemplateDB
    {
        /// <summary>
        /// The key property is declared nullable on the entity, while DayTemplateDomain and
        /// DayTemplateDto mark it required and non-nullable.
        /// </summary>
        [Key]
        [Column("TAGMUSTER_ID")]
        [StringLength(20)]
        public string? TagmusterId { get; set; }

        [Column("BEZ")]
        [StringLength(30)]
        public string? Bez { get; set; }

        [Column("BITMAPID")]
        [StringLength(50)]
        public string? BitmapId { get; set; }

        [Column("COLOR_ID")]
        public int? ColorId { get; set; }

        /// <summary>
        /// Locked is an int column here but a bool in the domain and DTO classes.
        /// </summary>
        [Column("Locked")]
        public int? Locked { get; set; }

        [Column("ERFTSTAMP")]
        public DateTime? CreatedTimestamp { get; set; }

        [Column("ERFUSER")]
        [StringLength(25)]
        public string? CreatedUser { get; set; }

        [Column("ANDTSTAMP")]
        public DateTime? ModifiedTimestamp { get; set; }

        [Column("ANDUSER")]
        [StringLength(25)]
        public string? ModifiedUser { get; set; }
    }

    /// <summary>
    /// Domain form of a day template. Its lengths are checked by Validate rather than by
    /// attributes.
    /// </summary>
    internal class DayTemplateDomain
    {
        public required string TagmusterId { get; set; }
        public string? Bez { get; set; }
        public string? BitmapId { get; set; }
        public int? ColorId { get; set; }
        public bool Locked { get; set; }

        /// <summary>
        /// Collects every failed rule before throwing, so a caller gets all messages at once in one
        /// ValidationException, joined by spaces. Returns normally when the list stays empty. For
        /// example, a 25-character id with a 31-character Bez yields the id-length message, the
        /// description message, and the identifier message if BeasIdentifier.IsValid also rejects
        /// that id.
        /// </summary>
        public void Validate()
        {
            var errors = new global::System.Collections.Generic.List<string>();
            if (string.IsNullOrWhiteSpace(TagmusterId)) errors.Add("Day template is required.");
            // The checks do not short-circuit, so this null guard is needed even after the
            // whitespace check above.
            if (TagmusterId != null && TagmusterId.Length > 20) errors.Add("Day template must not exceed 20 characters.");
            // IsValid also runs on null or blank ids, so its own handling of such input decides
            // whether a second message follows "required".
            if (!BeasBusiness.Models.Validation.BeasIdentifier.IsValid(TagmusterId))
                errors.Add(BeasBusiness.Models.Validation.BeasIdentifier.ErrorMessageFor("Day template") + ".");
            // The limits of 20, 30 and 50 match the StringLength values on DayTemplateDB.
            if (Bez != null && Bez.Length > 30) errors.Add("Description must not exceed 30 characters.");
            if (BitmapId != null && BitmapId.Length > 50) errors.Add("Bitmap id must not exceed 50 characters.");
            if (errors.Count > 0)
                throw new global::System.ComponentModel.DataAnnotations.ValidationException(string.Join(" ", errors));
        }
    }

    public class DayTemplateDto
    {
        /// <summary>
        /// The DTO applies only the identifier attribute. The Bez and BitmapId length limits are
        /// enforced through DayTemplateDomain.Validate, not here.
        /// </summary>
        [BeasBusiness.Models.Validation.BeasIdentifier]
        public required string TagmusterId { get; set; }
        public string? Bez { get; set; }
        public string? BitmapId { get; set; }
        public int? ColorId { get; set; }
        public bool Locked { get; set; }
        public DateTime? CreatedTimestamp { get; set; }
        public string? CreatedUser { get; set; }
        public DateTime? ModifiedTimestamp { get; set; }
        public string? ModifiedUser { get; set; }
    }
}
