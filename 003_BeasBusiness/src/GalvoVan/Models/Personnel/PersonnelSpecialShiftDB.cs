/*
 * Maps BEAS_PERS_SCHICHTPLAN rows through EF Core, keyed by personnel ID and start date. Each row
 * has a required shift code, an optional end date and up to 100 characters of information. Changes
 * are audited as PersonnelSpecialShift under Attendance.
 */
namespace BeasBusiness.Models.Personnel
{
    using BeasBusiness.Models.Audit;
    using BeasBusiness.Models.Permission;
    using Microsoft.EntityFrameworkCore;
    using System;
    using global::System.ComponentModel.DataAnnotations;
    using global::System.ComponentModel.DataAnnotations.Schema;

    [Table("BEAS_PERS_SCHICHTPLAN")]
    [PrimaryKey(nameof(PersId), nameof(DatumId))]
    [NoPermissionResource("Covered by 'personnel'")]
    [Auditable("PersonnelSpecialShift", Category = "Attendance")]
    internal class PersonnelSpecialShiftDB
    {
        public PersonnelSpecialShiftDB()
        {
        }

        [Column("PERS_ID")]
        [StringLength(20)]
        public string PersId { get; set; } = null!;

        /// <summary>
        /// With PersId, forms the key, so one person can have at most one row per start date. Rows
        /// with different start dates may still overlap.
        /// </summary>
        [Column("DATUM_ID")]
        public DateTime DatumId { get; set; }

        [Column("DATE_TO")]
        public DateTime? DateTo { get; set; }

        /// <summary>
        /// Non-nullable column. null! only silences compiler warnings, so a value must be assigned
        /// before saving.
        /// </summary>
        [Column("SCHICHT_ID")]
        [StringLength(20)]
        public string SchichtId { get; set; } = null!;

        [Column("INFORMATION")]
        [StringLength(100)]
        public string? Information { get; set; }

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
}
