/*
 * Maps formula rows of the table BEAS_CAFT_FORMEL for Entity Framework Core, keyed by the formula
 * code alone, so codes are unique. Each row holds a description, a definition text and a
 * one-character column type with an optional length.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Configurator.ConfiguratorFormula;

/// <summary>
/// A model's formula (COLFORMEL).
/// </summary>
[Table("BEAS_CAFT_FORMEL")]
[PrimaryKey(nameof(Formula))]
[Auditable("ConfiguratorFormula", Category = "MasterData")]
[NoPermissionResource("Covered by 'work-order-positions'")]
internal class ConfiguratorFormulaDB
{
	[Key]
	[Column("FORMEL")]
	[StringLength(20)]
	public required string Formula { get; set; }

	[Column("BESCHREIBUNG")]
	[StringLength(255)]
	public string? Description { get; set; }

	[Column("FORMELDEF")]
	[StringLength(255)]
	public string? FormulaDefinition { get; set; }

	[Column("COLTYP")]
	[StringLength(1)]
	public string? ColumnType { get; set; }

	/// <summary>
	/// Nullable, so a formula row may omit its length.
	/// </summary>
	[Column("COLLEN")]
	public int? ColumnLength { get; set; }
}
