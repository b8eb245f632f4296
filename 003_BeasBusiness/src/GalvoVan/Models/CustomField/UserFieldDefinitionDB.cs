/*
 * Maps the user field catalog CUFD for Entity Framework Core and is marked not auditable. A field
 * is identified by the pair of table id and field number, so the same field number can recur
 * across tables. Each row names the field by alias and gives its type, edit type and size,
 * default, mandatory flag and four kinds of link target.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.CustomField;

/// <summary>
/// SAP Business One USER FIELDS catalog (CUFD).
/// </summary>
[PrimaryKey(nameof(TableId), nameof(FieldId))]
[Table("CUFD")]
[NotAuditable("SAP user-field catalog, read-only in the web client")]
[NoPermissionResource("Covered by 'grid-custom-fields'")]
internal class UserFieldDefinitionDB
{
	[Column("TableID")]
	[StringLength(21)]
	public required string TableId { get; set; }

	[Column("FieldID")]
	public short FieldId { get; set; }

	/// <summary>
	/// Required, so every row must name its field, though the alias is not part of the key.
	/// </summary>
	[Column("AliasID")]
	[StringLength(50)]
	public required string AliasId { get; set; }

	[Column("Descr")]
	[StringLength(80)]
	public string? Description { get; set; }

	[Column("TypeID")]
	[StringLength(1)]
	public string? TypeId { get; set; }

	[Column("EditType")]
	[StringLength(1)]
	public string? EditType { get; set; }

	[Column("EditSize")]
	public short? EditSize { get; set; }

	[Column("Dflt")]
	[StringLength(254)]
	public string? DefaultValue { get; set; }

	[Column("NotNull")]
	[StringLength(1)]
	public string? Mandatory { get; set; }

	[Column("RTable")]
	[StringLength(21)]
	public string? LinkedTable { get; set; }

	[Column("RelUDO")]
	[StringLength(20)]
	public string? LinkedUdo { get; set; }

	[Column("RelSO")]
	[StringLength(20)]
	public string? LinkedSystemObject { get; set; }

	[Column("RThrdPTab")]
	[StringLength(100)]
	public string? LinkedThirdPartyTable { get; set; }
}
