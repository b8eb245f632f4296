/*
 * Maps configurator variable rows of BEAS_CAFT_VAR for Entity Framework Core, keyed by the
 * variable code only. Besides description and unit, each row stores where the value comes from as
 * a one-character origin type and a name, plus a choices text, column type and length, and
 * validity. Every column except the key is nullable.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Configurator.ConfiguratorVariable;

/// <summary>
/// A model's variable (COLVARIABLE).
/// </summary>
[Table("BEAS_CAFT_VAR")]
[PrimaryKey(nameof(Variable))]
[Auditable("ConfiguratorVariable", Category = "MasterData")]
[NoPermissionResource("Covered by 'work-order-positions'")]
internal class ConfiguratorVariableDB
{
	[Key]
	[Column("VARIABLE")]
	[StringLength(20)]
	public required string Variable { get; set; }

	[Column("BEZEICHNUNG")]
	[StringLength(50)]
	public string? Description { get; set; }

	[Column("ME")]
	[StringLength(20)]
	public string? Unit { get; set; }

	[Column("HERKUNFTART")]
	[StringLength(1)]
	public string? OriginType { get; set; }

	[Column("HERKUNFTNAME")]
	[StringLength(255)]
	public string? OriginName { get; set; }

	[Column("AUSWAHL")]
	[StringLength(255)]
	public string? Choices { get; set; }

	[Column("COLTYP")]
	[StringLength(1)]
	public string? ColumnType { get; set; }

	[Column("COLLEN")]
	public int? ColumnLength { get; set; }

	/// <summary>
	/// Column AENDERUNG is read into AlwaysAsk as a one-character string, not as a bool.
	/// </summary>
	[Column("AENDERUNG")]
	[StringLength(1)]
	public string? AlwaysAsk { get; set; }

	[Column("GUELTIGKEIT")]
	[StringLength(10)]
	public string? Validity { get; set; }
}
