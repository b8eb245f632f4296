/*
 * Maps INV1 invoice lines with a composite key, so a line is identified only by its DocEntry and
 * LineNum together, and DocEntry matches the header in InvoiceDB. Precision(19, 6) gives the
 * quantity columns 19 digits with six after the point; Quantity is non-nullable while the open
 * quantities may be null. Columns whose property names start with U come from columns stored under
 * their own U_ names. Access is checked under 'invoices'.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Invoice;

// INV1 - AR Invoice Line.
[Table("INV1")]
[PrimaryKey(nameof(DocEntry), nameof(LineNum))]
[NoPermissionResource("Covered by 'invoices'")]
internal class InvoiceLineDB
{
    /// <summary>
    /// The class-level PrimaryKey attribute sets the key order to DocEntry first and then LineNum.
    /// </summary>
    [Key]
    [Column("DocEntry")]
    public int DocEntry { get; set; }

    [Key]
    [Column("LineNum")]
    public int LineNum { get; set; }

    [Column("ItemCode")]
    [StringLength(50)]
    public string? ItemCode { get; set; }

    [Column("Dscription"), StringLength(100)]
    public string? Dscription { get; set; }

    [Column("Quantity"), Precision(19, 6)]
    public decimal Quantity { get; set; }

    [Column("OpenQty"), Precision(19, 6)]
    public decimal? OpenQty { get; set; }

    [Column("OpenInvQty"), Precision(19, 6)]
    public decimal? OpenInvQty { get; set; }

    [Column("LineStatus")]
    [StringLength(1)]
    public string? LineStatus { get; set; }

    /// <summary>
    /// The property is spelled InvntStatus while the column is InvntSttus, so LINQ queries must use
    /// the property name.
    /// </summary>
    [Column("InvntSttus")]
    [StringLength(1)]
    public string? InvntStatus { get; set; }

    [Column("WhsCode")]
    [StringLength(8)]
    public string? WhsCode { get; set; }

    [Column("ShipDate")]
    public DateTime? ShipDate { get; set; }

    [Column("Project")]
    [StringLength(20)]
    public string? Project { get; set; }

    [Column("NumPerMsr"), Precision(19, 6)]
    public decimal? NumPerMsr { get; set; }

    [Column("U_von_lag"), Precision(19, 6)]
    public decimal? UVonLag { get; set; }

    [Column("VisOrder")]
    public int? VisOrder { get; set; }

    [Column("U_beas_vri")]
    public int? UBeasVri { get; set; }

    [Column("U_beas_shortvariant"), StringLength(10)]
    public string? UBeasShortVariant { get; set; }

    [Column("U_beas_ver"), StringLength(50)]
    public string? UBeasVer { get; set; }

    [Column("U_beas_znr"), StringLength(50)]
    public string? UBeasZnr { get; set; }

    [Column("U_beas_requestdel")]
    public DateTime? UBeasRequestDel { get; set; }

    [Column("U_beas_delconfirm"), StringLength(1)]
    public string? UBeasDelConfirm { get; set; }
}
