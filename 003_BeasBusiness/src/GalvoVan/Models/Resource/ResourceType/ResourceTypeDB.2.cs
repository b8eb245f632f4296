/*
 * Maps BEAS_APLATZ_TYPE for Entity Framework Core, with one row per resource type code holding a
 * description and creation and change stamps.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;

namespace BeasBusiness.Models.Resource.ResourceType
{
    /// <summary>
    /// The other resource tables here are marked NoPermissionResource. This class instead declares
    /// its own permission resource, resource-types, with ReadOnly set to true.
    /// </summary>
    [PermissionResource("resource-types", Module = "Resources", Category = "Master Data", ReadOnly = true)]
    [Table("BEAS_APLATZ_TYPE")]
    [Auditable("ResourceType", Category = "MasterData")]
    internal class ResourceTypeDB
    {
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
}
