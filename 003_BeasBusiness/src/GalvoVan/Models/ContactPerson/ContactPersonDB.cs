/*
 * Maps contact person rows of OCPR for Entity Framework Core, keyed by the integer CntctCode. Each
 * row holds a business partner code, name, position, phone, mobile, email and a one-character
 * active flag. It declares no permission resource of its own and has no audit attribute.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.ContactPerson;

[Table("OCPR")]
[PrimaryKey(nameof(Code))]
[NoPermissionResource("Covered by 'business-partners'")]
internal class ContactPersonDB
{
	[Key]
	[Column("CntctCode")]
	public required int Code { get; set; }

	[Column("CardCode")]
	[StringLength(15)]
	public string? CardCode { get; set; }

	[Column("Name")]
	[StringLength(50)]
	public string? Name { get; set; }

	[Column("Position")]
	[StringLength(90)]
	public string? Position { get; set; }

	[Column("Tel1")]
	[StringLength(50)]
	public string? Phone { get; set; }

	[Column("Cellolar")]
	[StringLength(50)]
	public string? MobilePhone { get; set; }

	[Column("E_MailL")]
	[StringLength(100)]
	public string? Email { get; set; }

	[Column("Active")]
	[StringLength(1)]
	public string? Active { get; set; }
}
