using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Permission;

namespace BeasBusiness.Models.UnitOfMeasure
{
  /// <summary>
  /// Read-only mapping of the ERP unit table; the permission attribute marks this resource as not
  /// writable.
  /// </summary>
  [Table("OUOM")]
  [PrimaryKey(nameof(UomEntry))]
  [PermissionResource("units-of-measure", Category = "Master Data", Module = "Lookups", ReadOnly = true)]
  internal class UnitOfMeasureSapDB
  {
    [Key]
    [Column("UomEntry")]
    public required int UomEntry { get; set; }

    /// <summary>
    /// UomCode has to be mapped to the beas-table separatly because sometimes it is null in OUOM.
    /// When it is null EF Core cannot map multipliers to a group via the UomEntry.
    /// the beastable is set by the master data import so they are always filled.
    /// </summary>
    [Column("UomCode"), StringLength(20)]
    public required string UomCode { get; set; }

    /// <summary>
    /// Joins on UomCode rather than UomEntry, so a row whose code has no matching row in the other
    /// table leaves this navigation empty.
    /// </summary>
    [ForeignKey(nameof(UomCode))]
    internal virtual UomConversion.UnitOfMeasureBeasDB UnitOfMeasureBeas { get; set; }

    [Column("UomName"), StringLength(100)]
    public string? UomName { get; set; }

    [Column("Locked"), StringLength(1)]
    public string? Locked { get; set; }

    [Column("Length1"), Precision(19, 6)]
    public decimal? Length1 { get; set; }

    [Column("Width1"), Precision(19, 6)]
    public decimal? Width1 { get; set; }

    [Column("Height1"), Precision(19, 6)]
    public decimal? Height1 { get; set; }

    [Column("Volume"), Precision(19, 6)]
    public decimal? Volume { get; set; }

    [Column("Weight1"), Precision(19, 6)]
    public decimal? Weight1 { get; set; }

    /// <summary>
    /// Group lines that reference this unit by UomEntry; one unit can appear in several groups.
    /// </summary>
    internal virtual ICollection<UomGroup.UomGroupLine.UomGroupLineDB> Groups { get; set; } = [];
  }
}
