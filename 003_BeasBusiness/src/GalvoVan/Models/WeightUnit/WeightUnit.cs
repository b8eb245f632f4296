using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using BeasBusiness.Models.Permission;

namespace BeasBusiness.Models.WeightUnit;

/// <summary>
/// UnitCode is a short, so codes above 32767 cannot be represented.
/// </summary>
[Table("OWGT")]
[PrimaryKey(nameof(UnitCode))]
[NoPermissionResource("Covered by 'units-of-measure'")]
internal class WeightUnitDB
{
    [Key]
    [Column("UnitCode")]
    public required short UnitCode { get; set; }

    [Column("UnitName")]
    [StringLength(100)]
    public string? UnitName { get; set; }

    [Column("UnitDisply")]
    [StringLength(20)]
    public string? UnitDisplay { get; set; }

    /// <summary>
    /// Conversion to milligrams: how many mg one unit is worth.
    /// Null when the unit has no weight relation.
    /// </summary>
    [Column("WightInMG")]
    [Precision(19, 6)]
    public decimal? WeightInMg { get; set; }
}

/// <summary>
/// Only code and name are exposed; UnitDisplay is not part of the DTO.
/// </summary>
public class WeightUnitDto
{
    public short Code { get; set; }
    public string? Name { get; set; }
}
