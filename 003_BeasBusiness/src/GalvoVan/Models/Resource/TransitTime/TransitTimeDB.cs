/*
 * Entity class for the transit time between two resources in BEAS_APLATZ_UEBGZEIT. It is keyed by
 * a source and destination pair, so each direction is its own row. The class is audited as master
 * data, and access goes through the resources permission.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;

namespace BeasBusiness.Models.Resource.TransitTime;

[Table("BEAS_APLATZ_UEBGZEIT")]
[PrimaryKey(nameof(SourceResourceId), nameof(DestinationResourceId))]
[Auditable("TransitTime", Category = "MasterData")]
[NoPermissionResource("Covered by 'resources'")]
internal class TransitTimeDB
{
    /// <summary>
    /// Source and destination together form the key. A→B and B→A are separate rows and can hold
    /// different times.
    /// </summary>
    [Key]
    [Column("APLATZ_ID", Order = 0)]
    [StringLength(20)]
    public required string SourceResourceId { get; set; }

    [Key]
    [Column("APLATZ2_ID", Order = 1)]
    [StringLength(20)]
    public required string DestinationResourceId { get; set; }

    /// <summary>
    /// The transit time may be null, and it keeps up to 19 digits, 6 of them after the decimal
    /// point.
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
