/*
 * Read-only location lookup over table OLCT with an int key.
 */
using BeasBusiness.Models.Permission;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BeasBusiness.Models.Location;

[PermissionResource("locations", Category = "Master Data", Module = "SAP Lookups", ReadOnly = true)]
[Table("OLCT")]
internal class LocationDB
{
    [Key]
    [Column("Code")]
    public int Code { get; set; }

    [Column("Location")]
    [StringLength(100)]
    public required string Location { get; set; }
}

public class LocationDto
{
    /// <summary>
    /// Code is a string here while the entity's key is int, so filling it needs a conversion.
    /// </summary>
    public required string Code { get; set; }
}
