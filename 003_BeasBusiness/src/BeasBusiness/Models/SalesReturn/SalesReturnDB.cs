/*
 * Maps ORDN rows to an EF Core entity keyed through the Key attribute on DocEntry, exposing the
 * document number, second reference, comments and the U_beas_ personnel, station and version
 * columns. It is the read-only 'sales-returns' resource that the RDN1 line entity names as its
 * cover.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Permission;

namespace BeasBusiness.Models.SalesReturn;

[Table("ORDN")]
[PermissionResource("sales-returns", Category = "Documents", Module = "Sales", ReadOnly = true)]
internal class SalesReturnDB
{
	[Key]
	[Column("DocEntry")]
	public int DocEntry { get; set; }

	/// <summary>
	/// Unlike the sales order entity, DocNum is nullable here.
	/// </summary>
	[Column("DocNum")]
	public int? DocNum { get; set; }

	[Column("Ref2")]
	[StringLength(11)]
	public string? Reference2 { get; set; }

	[Column("Comments")]
	[StringLength(254)]
	public string? Comments { get; set; }

	[Column("U_beas_pers_id")]
	[StringLength(20)]
	public string? PersonnelId { get; set; }

	[Column("U_beas_station")]
	[StringLength(40)]
	public string? Station { get; set; }

	[Column("U_beas_version")]
	[StringLength(20)]
	public string? BeasVersion { get; set; }
}
