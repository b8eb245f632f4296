/*
 * Maps the ORIN credit memo header and its RIN1 lines as internal EF Core entities, with no DTOs.
 * The header is a read-only permission resource for sales documents; the lines share its DocEntry
 * and rely on that same permission.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.SalesCreditMemo;

#region Header

[Table("ORIN")]
[PermissionResource("sales-credit-memos", Category = AppPermissionCategories.Documents, Module = AppPermissionModules.Sales, ReadOnly = true)]
internal class SalesCreditMemoDB
{
    /// <summary>
    /// DocEntry is a non-null int key, while DocNum is nullable, so code must not assume every
    /// loaded header has a number.
    /// </summary>
    [Key]
    [Column("DocEntry")]
    public int DocEntry { get; set; }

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

#endregion

#region Line

/// <summary>
/// Lines are keyed by DocEntry plus LineNum; DocEntry matches the header key, which is how the
/// lines of one memo are found.
/// </summary>
[Table("RIN1")]
[PrimaryKey(nameof(DocEntry), nameof(LineNum))]
[NoPermissionResource("Covered by 'sales-credit-memos'")]
internal class SalesCreditMemoLineDB
{
    [Column("DocEntry")]
    public int DocEntry { get; set; }

    [Column("LineNum")]
    public int LineNum { get; set; }

    [Column("ItemCode")]
    [StringLength(50)]
    public string? ItemCode { get; set; }

    [Column("U_beas_basetype")]
    [StringLength(20)]
    public string? BeasBaseType { get; set; }

    /// <summary>
    /// The base and link fields are nullable, so lines without these U_ values still load, with
    /// null in the property.
    /// </summary>
    [Column("U_beas_basedocentry")]
    public int? BeasBaseDocEntry { get; set; }

    [Column("U_belnrid")]
    public int? WoId { get; set; }

    [Column("U_belposid")]
    public int? WoPosId { get; set; }

    [Column("U_posid")]
    public int? WoOperationId { get; set; }

    [Column("U_beas_ver")]
    [StringLength(50)]
    public string? Version { get; set; }
}

#endregion
