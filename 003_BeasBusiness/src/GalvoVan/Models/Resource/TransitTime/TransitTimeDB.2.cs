/*
 * Maps BEAS_APLATZ_UEBGZEIT for Entity Framework Core. Each row holds one transit time amount
 * between a source and a destination resource, with creation and change stamps.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Resource.TransitTime
{
    /// <summary>
    /// The key is the ordered pair (SourceResourceId, DestinationResourceId). So A to B and B to A
    /// are separate rows and can hold different times.
    /// </summary>
    [Table("BEAS_APLATZ_UEBGZEIT")]
    [PrimaryKey(nameof(SourceResourceId), nameof(DestinationResourceId))]
    [Auditable("TransitTime", Category = "MasterData")]
    [NoPermissionResource("Covered by 'resources'")]
    internal class TransitTimeDB
    {
        [Key]
        [Column("APLATZ_ID", Order = 0)]
        [StringLength(20)]
        public required string SourceResourceId { get; set; }

        [Key]
        [Column("APLATZ2_ID", Order = 1)]
        [StringLength(20)]
        public required string DestinationResourceId { get; set; }

        /// <summary>
        /// Stored with 6 decimal places and up to 13 digits before the point.
        /// </summary>
        [Column("UEBGZEIT")]
        [Precision(19, 6)]
        public decimal? TransitTime { get; set; }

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
