/*
 * Maps the OLGT table of length units, keyed by a short UnitCode; UnitDisplay reads the column
 * spelled UnitDisply, and the class has no permission resource of its own.
 */
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BeasBusiness.Models.LengthUnit;

[NoPermissionResource("Covered by 'units-of-measure'")]
[Table("OLGT")]
[Microsoft.EntityFrameworkCore.PrimaryKey(nameof(UnitCode))]
internal class LengthUnitDB
{
	[Key]
	[Column("UnitCode")]
	public required short UnitCode { get; set; }

	[StringLength(100)]
	[Column("UnitName")]
	public string? UnitName { get; set; }

	[StringLength(20)]
	[Column("UnitDisply")]
	public string? UnitDisplay { get; set; }
}
