/*
 * Entity class for resource types in BEAS_APLATZ_TYPE, keyed by a single type code. Unlike the
 * other resource tables here, it declares its own read-only permission resource, resource-types,
 * instead of relying on the resources permission. It is audited as master data.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;

namespace BeasBusiness.Models.Resource.ResourceType;

[PermissionResource("resource-types", Category = "Master Data", Module = "Resources", ReadOnly = true)]
[Table("BEAS_APLATZ_TYPE")]
[Auditable("ResourceType", Category = "MasterData")]
internal class ResourceTypeDB
{
    /// <summary>
    /// This is the single key column, up to 20 characters.
    /// </summary>
    [Key]
    [Column("RESOURCETYPE")]
    [StringLength(20)]
    public required string Code { get; set; }

    [Column("DESCRIPTION")]
    [StringLength(100)]
    public string? Description { get; set; }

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
