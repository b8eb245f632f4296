/*
 * Maps rows of the OPDN header table to an EF Core entity whose key comes from [Key] on DocEntry
 * alone, with no PrimaryKey attribute. Unlike the goods receipt header, it holds business-partner
 * fields (CardCode, CardName) and a DocType code. It also has no navigation to its PDN1 lines, so
 * lines must be queried separately by DocEntry.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.GoodsReceiptPO;

// Goods receipt PO header (OPDN).
[Table("OPDN")]
[PermissionResource("goods-receipt-pos", Category = "Documents", Module = "Logistics", ReadOnly = true)]
internal class GoodsReceiptPODB
{
    [Key]
    [Column("DocEntry")]
    public int DocEntry { get; set; }

    [Column("DocNum")]
    public int? DocNum { get; set; }

    [Column("CardCode")]
    [StringLength(15)]
    public string? CardCode { get; set; }

    [Column("CardName")]
    [StringLength(200)]
    public string? CardName { get; set; }

    [Column("DocDate")]
    public DateTime? DocDate { get; set; }

    /// <summary>
    /// The column is named CANCELED in upper case here, while OIGN maps it as Canceled. The Column
    /// attribute keeps the property name the same in both classes.
    /// </summary>
    [Column("CANCELED")]
    [StringLength(1)]
    public string? Canceled { get; set; }

    [Column("DocType")]
    [StringLength(1)]
    public string? DocType { get; set; }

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
