using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.WeightUnit;

/// <summary>
/// Weight unit of measure. The backing table is <c>OWGT</c>.
/// </summary>
[Table("OWGT")]
[PrimaryKey(nameof(UnitCode))]
[NoPermissionResource("Covered by 'units-of-measure'")]
internal class WeightUnitDB
{
    /// <summary>
    /// Primary key is a short, so unit codes must fit in −32768 to 32767.
    /// </summary>
    [Key]
    [Column("UnitCode")]
    public required short UnitCode { get; set; }

    [Column("UnitName")]
    [StringLength(100)]
    public string? UnitName { get; set; }

    /// <summary>
    /// Abbreviated name (e.g. "kg", "lb").
    /// </summary>
    [Column("UnitDisply")]
    [StringLength(20)]
    public string? UnitDisplay { get; set; }
}
