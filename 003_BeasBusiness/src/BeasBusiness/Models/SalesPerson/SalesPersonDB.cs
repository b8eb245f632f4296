/*
 * Maps OSLP rows to an EF Core entity keyed by SlpCode, with a required name of up to 155
 * characters and one-character Active and Locked fields. It declares no permission resource of its
 * own and names 'purchase-requests' as its cover.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.SalesPerson;

[Table("OSLP")]
[PrimaryKey(nameof(SlpCode))]
[NoPermissionResource("Read-only lookup behind the purchaser of a purchase document", CoveredBy = "purchase-requests")]
internal class SalesPersonDB
{
	[Key]
	[Column("SlpCode")]
	public int SlpCode { get; set; }

	[Column("SlpName")]
	[StringLength(155)]
	required public string SlpName { get; set; }

	[Column("Active")]
	[StringLength(1)]
	public string? Active { get; set; }

	[Column("Locked")]
	[StringLength(1)]
	public string? Locked { get; set; }
}
