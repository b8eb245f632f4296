/*
 * Maps the OUOM unit-of-measure row, keyed by the integer UomEntry, to an Entity Framework Core
 * entity. The row reaches its BEAS_ME counterpart through UomCode and the group lines that use it
 * through Groups.
 */
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.UnitOfMeasure.UomGroup.UomGroupLine;

using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.UnitOfMeasure;

[Table("OUOM")]
[PrimaryKey(nameof(UomEntry))]
[PermissionResource("units-of-measure", Category = "Master Data", Module = "Lookups")]
internal class UnitOfMeasureSapDB
{
    [Key]
    [Column("UomEntry")]
    public required int UomEntry { get; set; }

    [Column("UomCode")]
    [StringLength(20)]
    public required string UomCode { get; set; }

    /// <summary>
    /// The foreign key is UomCode, not the integer key, so the BEAS_ME row is matched by code.
    /// </summary>
    [ForeignKey(nameof(UomCode))]
    internal virtual UnitOfMeasureBeasDB? UnitOfMeasureBeas { get; set; }

    [Column("UomName")]
    [StringLength(100)]
    public string? UomName { get; set; }

    /// <summary>
    /// A single-character column. The entity does not restrict its values.
    /// </summary>
    [Column("Locked")]
    [StringLength(1)]
    public string? Locked { get; set; }

    /// <summary>
    /// Length, width, height, volume and weight all use precision (19,6). Only
    /// UnitOfMeasureDomain.Validate rejects negative values.
    /// </summary>
    [Column("Length1")]
    [Precision(19, 6)]
    public decimal? Length1 { get; set; }

    [Column("Width1")]
    [Precision(19, 6)]
    public decimal? Width1 { get; set; }

    [Column("Height1")]
    [Precision(19, 6)]
    public decimal? Height1 { get; set; }

    [Column("Volume")]
    [Precision(19, 6)]
    public decimal? Volume { get; set; }

    [Column("Weight1")]
    [Precision(19, 6)]
    public decimal? Weight1 { get; set; }

    // Navigation property (optional)
    internal virtual ICollection<UomGroupLineDB> Groups { get; set; } = new HashSet<UomGroupLineDB>();
}
