/*
 * Maps SAP activity rows from OCLG and activity-type lookup rows from OCLT as EF Core entities.
 * ActivityDB.ContactType is a short, the same type as ActivityTypeDB.Code, so a type name is found
 * by matching the two values. No navigation property links the classes here, so a query that needs
 * the name must join them itself.
 */
using BeasBusiness.Models.Permission;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BeasBusiness.Models.Activity
{
    #region DB Models

    /// <summary>
    /// SAP activities (OCLG)
    /// </summary>
    [Table("OCLG")]
    [NoPermissionResource("Covered by 'qc-orders'")]
    internal class ActivityDB
    {
        [Key]
        [Column("ClgCode")]
        public int ClgCode { get; set; }

        [Column("CardCode"), StringLength(15)]
        public string? CardCode { get; set; }

        [Column("CntctDate")]
        public DateTime? ContactDate { get; set; }

        /// <summary>
        /// Kept as the raw int from CntctTime; nothing here turns it into a time of day or merges
        /// it with ContactDate.
        /// </summary>
        [Column("CntctTime")]
        public int? ContactTime { get; set; }

        /// <summary>
        /// Closed and Action hold single-character codes as strings; this class neither parses nor
        /// checks them.
        /// </summary>
        [Column("Closed"), StringLength(1)]
        public string? Closed { get; set; }

        [Column("Action"), StringLength(1)]
        public string? Action { get; set; }

        [Column("CntctType")]
        public short? ContactType { get; set; }

        [Column("Details"), StringLength(60)]
        public string? Details { get; set; }

        [Column("Notes")]
        public string? Notes { get; set; }

        // UDFs
        [Column("U_beas_basetype"), StringLength(2)]
        public string? BeasBaseType { get; set; }

        [Column("U_beas_prjcode"), StringLength(20)]
        public string? BeasProjectCode { get; set; }

        [Column("U_beas_prjuid")]
        public int? BeasProjectUid { get; set; }
    }

    /// <summary>
    /// SAP ActivityType_C — Lookup table for activity types
    /// </summary>
    [Table("OCLT")]
    [NoPermissionResource("Covered by 'qc-orders'")]
    internal class ActivityTypeDB
    {
        [Key]
        [Column("Code")]
        public short Code { get; set; }

        [Column("Name"), StringLength(50)]
        public string? Name { get; set; }
    }

    #endregion
}
