/*
 * Maps allowed values of user fields from UFD1, keyed by table id, field number and index. The
 * first two key parts match the key of the field catalog, so a field's values are the rows that
 * share its table id and field number, one per index.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.CustomField;

/// <summary>
/// SAP Business One USER FIELDS valid-value catalog (UFD1).
/// </summary>
[PrimaryKey(nameof(TableId), nameof(FieldId), nameof(IndexId))]
[Table("UFD1")]
[NotAuditable("SAP user-field catalog, read-only in the web client")]
[NoPermissionResource("Covered by 'grid-custom-fields'")]
internal class UserFieldValidValueDB
{
	[Column("TableID")]
	[StringLength(21)]
	public required string TableId { get; set; }

	[Column("FieldID")]
	public short FieldId { get; set; }

	[Column("IndexID")]
	public short IndexId { get; set; }

	[Column("FldValue")]
	[StringLength(254)]
	public required string Value { get; set; }

	[Column("Descr")]
	[StringLength(254)]
	public string? Description { get; set; }
}
