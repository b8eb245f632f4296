/*
 * Maps parameter values of variants from BEAS_CAFT_VARIANTE for Entity Framework Core. The key is
 * the pair of variant number and parameter name, so one variant holds at most one row per
 * parameter. The content column has no length limit.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Configurator.ConfiguratorVariantParameter;

/// <summary>
/// A variant's datum for one of its own variables.
/// </summary>
[Table("BEAS_CAFT_VARIANTE")]
[PrimaryKey(nameof(Variant), nameof(Parameter))]
[Auditable("ConfiguratorVariantParameter", Category = "MasterData")]
[NoPermissionResource("Covered by 'work-order-positions'")]
internal class ConfiguratorVariantParameterDB
{
	[Key]
	[Column("VARIANTE")]
	public int Variant { get; set; }

	[Key]
	[Column("Parameter")]
	[StringLength(50)]
	public required string Parameter { get; set; }

	[Column("BEZEICHNUNG")]
	[StringLength(512)]
	public string? Description { get; set; }

	[Column("INHALT")]
	public string? Content { get; set; }
}
