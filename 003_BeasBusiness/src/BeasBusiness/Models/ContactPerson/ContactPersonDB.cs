/*
 * Maps contact-person rows of the OCPR table to an internal entity and defines the public DTO that
 * is exposed in its place. The entity keeps the raw one-character Active column, while the DTO
 * holds a bool. Any mapping between the two has to decide how that character becomes true or
 * false.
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

public class ContactPersonDto
{
    public required int Code { get; set; }
    public string? CardCode { get; set; }
    public string? Name { get; set; }
    public string? Position { get; set; }
    public string? Phone { get; set; }
    public string? MobilePhone { get; set; }
    public string? Email { get; set; }
    /// <summary>
    /// A bool is false by default, so a contact reads as inactive if a mapping leaves this property
    /// unset.
    /// </summary>
    public bool Active { get; set; }
}
