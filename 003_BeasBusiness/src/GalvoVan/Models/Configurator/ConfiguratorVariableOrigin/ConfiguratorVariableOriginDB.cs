/*
 * Maps named variable origins of BEAS_CAFT_HERKUNFT for Entity Framework Core, keyed by the origin
 * name. Each origin stores a one-character kind, a value and a script.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Configurator.ConfiguratorVariableOrigin;

/// <summary>
/// A named, reusable variable origin (COLOHERKUNFT).
/// </summary>
[Table("BEAS_CAFT_HERKUNFT")]
[PrimaryKey(nameof(OriginName))]
[Auditable("ConfiguratorVariableOrigin", Category = "MasterData")]
[NoPermissionResource("Covered by 'work-order-positions'")]
internal class ConfiguratorVariableOriginDB
{
	[Key]
	[Column("HERKUNFTNAME")]
	[StringLength(50)]
	public required string OriginName { get; set; }

	[Column("TYP")]
	[StringLength(1)]
	public string? OriginKind { get; set; }

	[Column("HERKUNFTWERT")]
	[StringLength(255)]
	public string? OriginValue { get; set; }

	/// <summary>
	/// Has no StringLength, so unlike the other text columns it carries no length limit in the
	/// model.
	/// </summary>
	[Column("HERKUNFTSCRIPT")]
	public string? OriginScript { get; set; }
}
