/*
 * Maps delivery documents for Entity Framework Core. Headers live in table ODLN and lines in table
 * DLN1, and the two share DocEntry. No navigation property links them, so a header's lines are
 * found by filtering DLN1 on its DocEntry.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Delivery;

/// <summary>
/// Registered as a read-only permission resource under Documents/Logistics. Permission checks for
/// lines fall under this resource.
/// </summary>
[Table("ODLN")]
[PermissionResource("deliveries", Category = "Documents", Module = "Logistics", ReadOnly = true)]
internal class DeliveryDB
{
    [Key]
    [Column("DocEntry")]
    public int DocEntry { get; set; }

    [Column("DocNum")]
    public int? DocNum { get; set; }

    [Column("DocDate")]
    public DateTime? DocDate { get; set; }

    [Column("CardCode")]
    [StringLength(15)]
    public string? CardCode { get; set; }

    [Column("CardName")]
    [StringLength(200)]
    public string? CardName { get; set; }

    [Column("Address")]
    [StringLength(254)]
    public string? Address { get; set; }

    [Column("Address2")]
    [StringLength(254)]
    public string? Address2 { get; set; }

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

/// <summary>
/// Composite key: LineNum is unique only within one DocEntry, so (DocEntry, LineNum) identifies a
/// line.
/// </summary>
[Table("DLN1")]
[PrimaryKey(nameof(DocEntry), nameof(LineNum))]
[NoPermissionResource("Covered by 'deliveries'")]
internal class DeliveryLineDB
{
    [Column("DocEntry")]
    public int DocEntry { get; set; }

    [Column("LineNum")]
    public int LineNum { get; set; }

    /// <summary>
    /// Nullable, and kept separate from LineNum, so a display order can differ from the key.
    /// </summary>
    [Column("VisOrder")]
    public int? VisOrder { get; set; }

    [Column("ItemCode")]
    public string? ItemCode { get; set; }

    [Column("WhsCode")]
    public string? WhsCode { get; set; }

    [Column("Quantity")]
    public decimal Quantity { get; set; }

    /// <summary>
    /// BaseType, BaseEntry and BaseLine together point at the source document line, and all three
    /// may be null.
    /// </summary>
    [Column("BaseType")]
    public int? BaseType { get; set; }

    [Column("BaseEntry")]
    public int? BaseEntry { get; set; }

    [Column("BaseLine")]
    public int? BaseLine { get; set; }

    /// <summary>
    /// These U_ columns are extra user-defined fields on the line. The two-character and
    /// twenty-character limits mirror the StringLength values.
    /// </summary>
    [Column("U_beas_basetype")]
    [StringLength(2)]
    public string? BeasBaseType { get; set; }

    [Column("U_beas_basedocentry")]
    public int? BeasBaseDocEntry { get; set; }

    /// <summary>
    /// Three nullable integer references kept on each line, mapped from U_belnrid, U_belposid and
    /// U_posid.
    /// </summary>
    [Column("U_belnrid")]
    public int? WoId { get; set; }

    [Column("U_belposid")]
    public int? WoPosId { get; set; }

    [Column("U_posid")]
    public int? WoOperationId { get; set; }

    [Column("U_beas_ver")]
    [StringLength(20)]
    public string? Version { get; set; }
}
