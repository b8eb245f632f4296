/*
 * Maps business partner master data from OCRD, keyed by CardCode, and registers it as the
 * read-only 'business-partners' permission resource under Master Data, Lookups. Several properties
 * are named more clearly than their columns (ListNum, CntctPrsn, SlpCode, ShipType), so LINQ
 * queries use the property names while the SQL uses the column names. Apart from the key, every
 * column is nullable, and most strings carry a length cap.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.BusinessPartner;

[PermissionResource("business-partners", Category = "Master Data",
    Module = "Lookups", ReadOnly = true)]
[Table("OCRD")]
[PrimaryKey(nameof(CardCode))]
internal class BusinessPartnerDB
{
    [Key]
    [Column("CardCode")]
    [StringLength(15)]
    public required string CardCode { get; set; }

    [Column("CardName")]
    [StringLength(200)]
    public string? CardName { get; set; }

    [Column("CardType")]
    [StringLength(1)]
    public string? CardType { get; set; }

    /// <summary>
    /// A short, the same type as CardGroupDB.GroupCode, which holds the group's name.
    /// </summary>
    [Column("GroupCode")]
    public short? GroupCode { get; set; }

    [Column("ListNum")]
    public short? PriceListNum { get; set; }

    [Column("Address")]
    [StringLength(100)]
    public string? Address { get; set; }

    [Column("ZipCode")]
    [StringLength(20)]
    public string? ZipCode { get; set; }

    /// <summary>
    /// The property keeps the column's truncated spelling MailAddres, and BusinessPartnerDto uses
    /// the same name.
    /// </summary>
    [Column("MailAddres")]
    [StringLength(100)]
    public string? MailAddres { get; set; }

    [Column("MailZipCod")]
    [StringLength(20)]
    public string? MailZipCode { get; set; }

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
    /// No StringLength here, so the model sets no length cap on this text.
    /// </summary>
    [Column("Free_Text")]
    public string? FreeText { get; set; }

    /// <summary>
    /// validFor and frozenFor are kept as raw one-character strings beside their date ranges;
    /// nothing in this class interprets them.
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

    /// <summary>
    /// Deleted is likewise a raw one-character string, not a bool.
    /// </summary>
    [Column("Deleted")]
    [StringLength(1)]
    public string? Deleted { get; set; }

    [Column("Currency")]
    [StringLength(3)]
    public string? Currency { get; set; }

    /// <summary>
    /// Holds a contact name as text, capped at 90 characters.
    /// </summary>
    [Column("CntctPrsn")]
    [StringLength(90)]
    public string? DefaultContactName { get; set; }

    [Column("SlpCode")]
    public int? SalesPersonCode { get; set; }

    [Column("ShipType")]
    public short? ShippingTypeCode { get; set; }
}
