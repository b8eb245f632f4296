/*
 * Read-only manufacturer lookup over table OMRC.
 */
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BeasBusiness.Models.Manufacturer;

[PermissionResource("manufacturers", Category = "Master Data", Module = "Lookups", ReadOnly = true)]
[Table("OMRC")]
[PrimaryKey(nameof(Code))]
internal class ManufacturerDB
{
    /// <summary>
    /// Stored as short, while ManufacturerDto.Code is int, so copying widens without loss.
    /// </summary>
    [Key]
    [Column("FirmCode")]
    public short Code { get; set; }

    [Column("FirmName")]
    [StringLength(30)]
    public required string ManufacturerName { get; set; }

    /// <summary>
    /// DataSource and UserSign are mapped here but not exposed by ManufacturerDto.
    /// </summary>
    [Column("DataSource")]
    [StringLength(1)]
    public string? DataSource { get; set; }

    [Column("UserSign")]
    public short? UserSign { get; set; }
}

public class ManufacturerDto
{
    public int Code { get; set; }
    public required string ManufacturerName { get; set; }
}
