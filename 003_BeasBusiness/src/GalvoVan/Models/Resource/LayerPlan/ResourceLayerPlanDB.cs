/*
 * Entity Framework Core mapping of one layer plan header, keyed by a code of up to 20 characters.
 * No navigation property joins it to ResourceLayerPlanPosDB, so positions are found by matching
 * the same LAYERPLAN string.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Resource.LayerPlan
{
    /// <summary>
    /// Layer plan header; its day-pattern positions live in BEAS_RESOURCE_LAYERPLANPOS under the
    /// same LAYERPLAN value.
    /// </summary>
    [Table("BEAS_RESOURCE_LAYERPLAN")]
    [PrimaryKey(nameof(LayerPlan))]
    [Auditable("ResourceLayerPlan", Category = "MasterData")]
    [NoPermissionResource("Covered by 'resources'")]
    internal class ResourceLayerPlanDB
    {
        #region PrimaryKey

        /// <summary>
        /// The required modifier forces every new instance to set the code.
        /// </summary>
        [Key]
        [Column("LAYERPLAN")]
        [StringLength(20)]
        public required string LayerPlan { get; set; }

        #endregion PrimaryKey

        #region Header

        [Column("DESCRIPTION")]
        [StringLength(255)]
        public string? Description { get; set; }

        /// <summary>
        /// Nullable, so a plan can exist with no calendar; the column name keeps the database
        /// spelling CALENDER_ID and must match it exactly.
        /// </summary>
        [Column("CALENDER_ID")]
        public int? CalendarId { get; set; }

        #endregion Header

        #region StandardProps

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

        #endregion StandardProps
    }
}
