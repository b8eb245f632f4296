/*
 * Maps the OCRD table to a read-only Entity Framework Core entity keyed by CardCode. It holds a
 * business partner's contact columns and its valid and frozen periods. GroupCode is a nullable
 * short, the same type as the CardGroupDB key. BusinessPartnerDto carries a GroupName instead, and
 * no navigation property links the two entities here, so that name has to come from a separate
 * lookup.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.BusinessPartner;

[PermissionResource("business-partners", Category = "Master Data", Module = "Lookups", ReadOnly = true)]
[Table("OCRD")]
[PrimaryKey(nameof(CardCode))]
internal class BusinessPartnerDB
{
    [Key]
    [Column("CardCode")]
    [StringLength(15)]
    public required string CardCode { get; set; }

    /// <summary>
    /// Because the property is a non-nullable string, EF treats the column as required; the null!
    /// initializer only silences the compiler until EF sets a value.
    /// </summary>
    [Column("CardName")]
    [StringLength(200)]
    public string CardName { get; set; } = null!;

    [Column("CardType")]
    [StringLength(1)]
    public string? CardType { get; set; }

    [Column("GroupCode")]
    public short? GroupCode { get; set; }

    [Column("Address")]
    [StringLength(100)]
    public string? Address { get; set; }

    [Column("ZipCode")]
    [StringLength(20)]
    public string? ZipCode { get; set; }

    /// <summary>
    /// The Column attribute fixes the database name, so renaming the property would not change the
    /// mapping, but BusinessPartnerDto uses the same property name.
    /// </summary>
    [Column("MailAddres")]
    [StringLength(100)]
    public string? MailAddres { get; set; }

    [Column("City")]
    [StringLength(100)]
    public string? City { get; set; }

    [Column("Country")]
    [StringLength(3)]
    public string? Country { get; set; }

    [Column("Phone1")]
    [StringLength(50)]
    public string? Phone1 { get; set; }

    [Column("Phone2")]
    [StringLength(50)]
    public string? Phone2 { get; set; }

    [Column("Fax")]
    [StringLength(50)]
    public string? Fax { get; set; }

    /// <summary>
    /// The property EMail maps to the column E_Mail through the attribute rather than by name.
    /// </summary>
    [Column("E_Mail")]
    [StringLength(100)]
    public string? EMail { get; set; }

    [Column("Pager")]
    [StringLength(30)]
    public string? Pager { get; set; }

    [Column("Cellular")]
    [StringLength(50)]
    public string? Cellular { get; set; }

    [Column("Notes")]
    [StringLength(100)]
    public string? Notes { get; set; }

    /// <summary>
    /// ValidFor, FrozenFor and Deleted are kept as raw one-character strings, and each From/To date
    /// pair is nullable, so an open end is stored as null.
    /// </summary>
    [Column("validFor")]
    [StringLength(1)]
    public string? ValidFor { get; set; }

    [Column("validFrom")]
    public DateTime? ValidFrom { get; set; }

    [Column("validTo")]
    public DateTime? ValidTo { get; set; }

    [Column("frozenFor")]
    [StringLength(1)]
    public string? FrozenFor { get; set; }

    [Column("frozenFrom")]
    public DateTime? FrozenFrom { get; set; }

    [Column("frozenTo")]
    public DateTime? FrozenTo { get; set; }

    [Column("Deleted")]
    [StringLength(1)]
    public string? Deleted { get; set; }
}
