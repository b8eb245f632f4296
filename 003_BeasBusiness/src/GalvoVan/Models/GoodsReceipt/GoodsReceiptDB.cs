/*
 * Maps rows of the OIGN header table to an Entity Framework Core entity with DocEntry as its
 * single key. EF Core fills the Lines collection from the IGN1 rows whose DocEntry matches.
 * Nullable properties mirror nullable columns, and the StringLength values give the column lengths
 * EF Core expects.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.GoodsReceipt;

// Goods receipt header (OIGN).
[Table("OIGN")]
[PrimaryKey(nameof(DocEntry))]
[PermissionResource("goods-receipts", Category = "Documents", Module = "Logistics", ReadOnly = true)]
internal class GoodsReceiptDB
{
    [Key]
    [Column("DocEntry")]
    public int DocEntry { get; set; }

    [Column("DocNum")]
    public int? DocNum { get; set; }

    [Column("DocDate")]
    public DateTime? DocDate { get; set; }

    [Column("DocStatus")]
    [StringLength(1)]
    public string? DocStatus { get; set; }

    [Column("Canceled")]
    [StringLength(1)]
    public string? Canceled { get; set; }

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

    /// <summary>
    /// Starts as an empty list, so code reading a header loaded without its lines gets an empty
    /// collection rather than null.
    /// </summary>
    public ICollection<GoodsReceiptLineDB> Lines { get; set; } = new List<GoodsReceiptLineDB>();
}
