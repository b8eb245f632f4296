/*
 * Maps one row of the BEAS_WST table for EF Core, keyed by the Code held in column WST_ID. Code
 * and Description are C# required members, so any code creating an instance must set both. The
 * rest are optional: four numeric property columns, four 50-character user-defined text columns
 * and created/modified audit stamps. The PermissionResource and Auditable attributes register the
 * class as 'raw-materials' and 'RawMaterial'.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Item.RawMaterial;

[PermissionResource("raw-materials", Category = "Master Data", Module = "Items")]
[Table("BEAS_WST")]
[PrimaryKey(nameof(Code))]
[Auditable("RawMaterial", Category = "MasterData")]
internal class RawMaterialDB
{
    /// <summary>
    /// Both [Key] and [PrimaryKey] name Code, and StringLength(20) also sets the column's maximum
    /// length in the EF model.
    /// </summary>
    [Key]
    [Column("WST_ID")]
    [StringLength(20)]
    public required string Code { get; set; }

    [Column("BEZ")]
    [StringLength(100)]
    public required string Description { get; set; }

    [Column("GROUPID")]
    [StringLength(100)]
    public string? GroupId { get; set; }

    [Column("DICHTE")]
    public decimal? Density { get; set; }

    [Column("PRICE1")]
    public decimal? Price { get; set; }

    [Column("PROPERTIE1")]
    public decimal? Property1 { get; set; }

    [Column("PROPERTIE2")]
    public decimal? Property2 { get; set; }

    [Column("PROPERTIE3")]
    public decimal? Property3 { get; set; }

    [Column("PROPERTIE4")]
    public decimal? Property4 { get; set; }

    [Column("UDF1")]
    [StringLength(50)]
    public string? UDF1 { get; set; }

    [Column("UDF2")]
    [StringLength(50)]
    public string? UDF2 { get; set; }

    [Column("UDF3")]
    [StringLength(50)]
    public string? UDF3 { get; set; }

    [Column("UDF4")]
    [StringLength(50)]
    public string? UDF4 { get; set; }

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
