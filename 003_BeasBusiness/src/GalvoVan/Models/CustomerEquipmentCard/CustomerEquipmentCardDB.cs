/*
 * Maps SAP equipment cards from OINS for Entity Framework Core, keyed by the integer insID. Each
 * card records customer code and name, item code and name, manufacturer and internal serial
 * numbers and a one-character status. It has no audit attribute and no permission resource of its
 * own.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Permission;

namespace BeasBusiness.Models.CustomerEquipmentCard;

/// <summary>
/// SAP equipment cards (OINS).
/// </summary>
[Table("OINS")]
[NoPermissionResource("Covered by 'internal-maintenance' and 'external-maintenance'")]
internal class CustomerEquipmentCardDB
{
	/// <summary>Equipment card number (insID)</summary>
	[Key]
	[Column("insID")]
	public int EquipmentId { get; set; }

	/// <summary>Customer card number — OCRD.CardCode</summary>
	[Column("customer")]
	[StringLength(15)]
	public string? CustomerCode { get; set; }

	[Column("custmrName")]
	[StringLength(100)]
	public string? CustomerName { get; set; }

	[Column("itemCode")]
	[StringLength(50)]
	public string? ItemCode { get; set; }

	[Column("itemName")]
	[StringLength(200)]
	public string? ItemName { get; set; }

	[Column("manufSN")]
	[StringLength(36)]
	public string? ManufacturerSerialNumber { get; set; }

	[Column("internalSN")]
	[StringLength(36)]
	public string? InternalSerialNumber { get; set; }

	/// <summary>
	/// Kept as the raw one-character code, with no translation here.
	/// </summary>
	[Column("status")]
	[StringLength(1)]
	public string? Status { get; set; }
}
