/*
 * Maps table RDR1, the lines of a sales order, to an internal entity that is joined to
 * SalesOrderDB through DocEntry. Quantity is the only non-nullable number; open quantities,
 * warehouse, dates and the U_ columns may all be null. Decimal columns are fixed at precision 19
 * and scale 6.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using BeasBusiness.Models.Permission;

using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.SalesOrder;

/// <summary>
/// The key is (DocEntry, LineNum), so line numbers repeat across orders but not within one order.
/// </summary>
[Table("RDR1")]
[PrimaryKey(nameof(DocEntry), nameof(LineNum))]
[NoPermissionResource("Covered by 'sales-orders'")]
internal class SalesOrderLineDB
{
    [Key]
    [Column("DocEntry")]
    public int DocEntry { get; set; }

    [Key]
    [Column("LineNum")]
    public int LineNum { get; set; }

    [Column("ItemCode")]
    [StringLength(50)]
    public string? ItemCode { get; set; }

    [Column("Dscription")]
    [StringLength(100)]
    public string? Dscription { get; set; }

    /// <summary>
    /// Precision(19, 6) allows 13 digits before the point and 6 after, so 1234.5 is held as
    /// 1234.500000; a NULL Quantity cannot be loaded into this non-nullable decimal.
    /// </summary>
    [Column("Quantity")]
    [Precision(19, 6)]
    public decimal Quantity { get; set; }

    [Column("OpenQty")]
    [Precision(19, 6)]
    public decimal? OpenQuantity { get; set; }

    [Column("LineStatus")]
    [StringLength(1)]
    public string? LineStatus { get; set; }

    [Column("OpenCreQty")]
    [Precision(19, 6)]
    public decimal? OpenCreQty { get; set; }

    [Column("OpenInvQty")]
    [Precision(19, 6)]
    public decimal? OpenInvQty { get; set; }

    [Column("WhsCode")]
    [StringLength(8)]
    public string? WhsCode { get; set; }

    [Column("ShipDate")]
    public DateTime? ShipDate { get; set; }

    [Column("Project")]
    [StringLength(20)]
    public string? Project { get; set; }

    [Column("NumPerMsr")]
    [Precision(19, 6)]
    public decimal? NumPerMsr { get; set; }

    [Column("U_von_lag")]
    [Precision(19, 6)]
    public decimal? UVonLag { get; set; }
    /// <summary>
    /// VisOrder is a separate nullable int from LineNum and is not part of the key.
    /// </summary>
    [Column("VisOrder")]
    public int? VisOrder { get; set; }
    [Column("U_beas_vri")]
    public int? UBeasVri { get; set; }
    [Column("U_beas_shortvariant")]
    [StringLength(10)]
    public string? UBeasShortVariant { get; set; }
    [Column("U_beas_ver")]
    [StringLength(50)]
    public string? UBeasVer { get; set; }
    [Column("U_beas_znr")]
    [StringLength(50)]
    public string? UBeasZnr { get; set; }
    /// <summary>
    /// UBeasRequestDel is a nullable date, while UBeasDelConfirm is a one-character text flag.
    /// </summary>
    [Column("U_beas_requestdel")]
    public DateTime? UBeasRequestDel { get; set; }
    [Column("U_beas_delconfirm")]
    [StringLength(1)]
    public string? UBeasDelConfirm { get; set; }
}
