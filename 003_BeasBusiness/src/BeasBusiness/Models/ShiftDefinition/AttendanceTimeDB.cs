/*
 * Maps one row of table BEAS_ANWZEIT to an entity with no behavior of its own. Every column except
 * the double key and VonDat is nullable, so readers must expect missing values throughout. The
 * columns form two parallel groups, the plain ones and the Rech ones. Each group has the same
 * shapes: a start, an end, a DateTime duration column, a decimal minute column, and shift, STDRGL
 * and wage type ids. Nothing here keeps either group consistent. Its attribute text gives it no
 * permission resource of its own, but it is marked auditable.
 */
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BeasBusiness.Models.ShiftDefinition
{
    [NoPermissionResource("Covered by 'personnel'")]
    [Table("BEAS_ANWZEIT")]
    [Auditable("Attendance", Category = "Attendance")]
    internal class AttendanceTimeDB
    {
        /// <summary>
        /// The key is a double rather than an integer or string, so lookups by it compare exact
        /// double values.
        /// </summary>
        [Key, Column("BUCHNR_ID")]
        public double BuchNrId { get; set; }

        [Column("PERS_ID"), StringLength(20)]
        public string? PersId { get; set; }

        [Column("VONDAT")]
        public DateTime VonDat { get; set; }

        [Column("BISDAT")]
        public DateTime? BisDat { get; set; }

        /// <summary>
        /// DAUER is typed as a DateTime and DAUER_MIN as a decimal; neither is set from the other
        /// in this class.
        /// </summary>
        [Column("DAUER")]
        public DateTime? Dauer { get; set; }

        [Column("DAUER_MIN")]
        public decimal? DauerMin { get; set; }

        [Column("VONRECHDAT")]
        public DateTime? VonRechDat { get; set; }

        [Column("BISRECHDAT")]
        public DateTime? BisRechDat { get; set; }

        [Column("RECHDAUER")]
        public DateTime? RechDauer { get; set; }

        [Column("RECHDAUER_MIN")]
        public decimal? RechDauerMin { get; set; }

        /// <summary>
        /// MANUELL and GEAENDERT are one-character flag columns, and the characters they accept are
        /// not defined in this class.
        /// </summary>
        [Column("MANUELL"), StringLength(1)]
        public string? Manuell { get; set; }

        [Column("GEAENDERT"), StringLength(1)]
        public string? Geaendert { get; set; }

        [Column("ORGINALZEIT"), StringLength(30)]
        public string? OrginalZeit { get; set; }

        /// <summary>
        /// Uses the same column name and 20-character length as the key of ShiftDefinitionDB, but
        /// no navigation or foreign key is declared.
        /// </summary>
        [Column("SCHICHT_ID"), StringLength(20)]
        public string? SchichtId { get; set; }

        [Column("STDRGL_ID"), StringLength(20)]
        public string? StdRglId { get; set; }

        [Column("WAGETYPE"), StringLength(20)]
        public string? WageType { get; set; }

        [Column("RECH_SCHICHT_ID"), StringLength(20)]
        public string? RechSchichtId { get; set; }

        [Column("RECH_STDRGL_ID"), StringLength(20)]
        public string? RechStdRglId { get; set; }

        [Column("RECHWAGETYPE"), StringLength(20)]
        public string? RechWageType { get; set; }

        [Column("KSTST_ID"), StringLength(20)]
        public string? KststId { get; set; }

        [Column("INFO"), StringLength(50)]
        public string? Info { get; set; }

        [Column("BPLId")]
        public int? BplId { get; set; }

        [Column("BPLName"), StringLength(100)]
        public string? BplName { get; set; }

        [Column("BEWERTUNGDAT")]
        public DateTime? BewertungDat { get; set; }

        [Column("ERFTSTAMP")]
        public DateTime? CreatedTimestamp { get; set; }

        [Column("ERFUSER"), StringLength(25)]
        public string? CreatedUser { get; set; }

        [Column("ANDTSTAMP")]
        public DateTime? ModifiedTimestamp { get; set; }

        [Column("ANDUSER"), StringLength(25)]
        public string? ModifiedUser { get; set; }
    }
}
