/*
 * Maps table BEAS_RGLARBZEIT_HEADER to a plain entity keyed by SCHICHT_ID, guarded by the
 * "shift-definitions" permission resource and marked auditable. Every column is nullable,
 * including the key property, and no relations to other entities are declared.
 */
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BeasBusiness.Models.ShiftDefinition
{
    // Maps to BEAS_RGLARBZEIT_HEADER
    [PermissionResource("shift-definitions", Category = "Master Data", Module = "Attendance")]
    [Table("BEAS_RGLARBZEIT_HEADER")]
    [Auditable("ShiftDefinition", Category = "Attendance")]
    internal class ShiftDefinitionDB
    {
        [Key, Column("SCHICHT_ID"), StringLength(20)]
        public string? SchichtId { get; set; }

        [Column("GRUPPE"), StringLength(20)]
        public string? Gruppe { get; set; }

        [Column("SORTIERUNG")]
        public int? Sortierung { get; set; }

        [Column("STDRGL_ID"), StringLength(20)]
        public string? StdRglId { get; set; }

        [Column("BEZ"), StringLength(100)]
        public string? Bez { get; set; }

        [Column("BDE_START")]
        public DateTime? BdeStart { get; set; }

        [Column("BDE_ENDE")]
        public DateTime? BdeEnde { get; set; }

        /// <summary>
        /// BDE_TYP is a short code whose allowed values are not defined here.
        /// </summary>
        [Column("BDE_TYP")]
        public short? BdeTyp { get; set; }

        /// <summary>
        /// MITTAG_VON, MITTAG_BIS and MITTAG_DAUER are all DateTime columns; nothing here derives
        /// the third from the first two.
        /// </summary>
        [Column("MITTAG_VON")]
        public DateTime? MittagVon { get; set; }

        [Column("MITTAG_BIS")]
        public DateTime? MittagBis { get; set; }

        [Column("MITTAG_DAUER")]
        public DateTime? MittagDauer { get; set; }

        /// <summary>
        /// Despite their similar names, BERECHNUNGSDATUM is an int and BERECHNUNGAB is a DateTime.
        /// </summary>
        [Column("BERECHNUNGSDATUM")]
        public int? Berechnungsdatum { get; set; }

        [Column("BERECHNUNGAB")]
        public DateTime? Berechnungab { get; set; }

        /// <summary>
        /// SplittMidnight, Locked and Color are int columns. Color maps to a column named "Color",
        /// not COLOR_ID as in DayTemplateDB.
        /// </summary>
        [Column("SplittMidnight")]
        public int? SplittMidnight { get; set; }

        [Column("Locked")]
        public int? Locked { get; set; }

        [Column("Color")]
        public int? Color { get; set; }

        [Column("BITMAP_ID"), StringLength(50)]
        public string? BitmapId { get; set; }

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
