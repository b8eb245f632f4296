using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Invoice;

/// <summary>
/// One invoice line (INV1). Unlike the sales-order lines (ORDR/RDR1), there is no
/// "not yet invoiced this line" filter here — an A/R reserve invoice is an unsettled
/// draft by definition, not a booked AR document.
/// </summary>
[Table("INV1")]
[PrimaryKey(nameof(DocEntry), nameof(LineNum))]
[NoPermissionResource("Covered by 'invoices'")]
internal class InvoiceLineDB
{
    /// <summary>
    /// Both keys together identify a line; LineNum alone repeats across invoices.
    /// </summary>
    [Key, Column("DocEntry")]
    public int DocEntry { get; set; }

    [Key, Column("LineNum")]
    public int LineNum { get; set; }

    [Column("ItemCode"), StringLength(50)]
    public string? ItemCode { get; set; }

    [Column("Dscription"), StringLength(100)]
    public string? Dscription { get; set; }

    [Column("Quantity"), Precision(19, 6)]
    public decimal Quantity { get; set; }

    /// <summary>
    /// Open quantities are nullable while Quantity is not; null means not recorded, not zero.
    /// </summary>
    [Column("OpenQty"), Precision(19, 6)]
    public decimal? OpenQty { get; set; }

    [Column("OpenInvQty"), Precision(19, 6)]
    public decimal? OpenInvQty { get; set; }

    [Column("LineStatus"), StringLength(1)]
    public string? LineStatus { get; set; }

    [Column("InvntSttus"), StringLength(1)]
    public string? InvntStatus { get; set; }

    [Column("WhsCode"), StringLength(8)]
    public string? WhsCode { get; set; }

    [Column("ShipDate")]
    public DateTime? ShipDate { get; set; }

    [Column("Project"), StringLength(20)]
    public string? Project { get; set; }

    /// <summary>
    /// Units per measure as stored; conversions using it are done elsewhere.
    /// </summary>
    [Column("NumPerMsr"), Precision(19, 6)]
    public decimal? NumPerMsr { get; set; }

    [Column("U_von_lag"), Precision(19, 6)]
    public decimal? UVonLag { get; set; }

    /// <summary>
    /// Display order of the line on the document, distinct from LineNum.
    /// </summary>
    [Column("VisOrder")]
    public int? VisOrder { get; set; }

    /// <summary>
    /// U_beas_vri — the variant operation number for this line.
    /// </summary>
    [Column("U_beas_vri")]
    public int? UBeasVri { get; set; }

    [Column("U_beas_shortvariant"), StringLength(10)]
    public string? UBeasShortVariant { get; set; }

    /// <summary>
    /// Variant, version and drawing-number strings carried as stored on the line.
    /// </summary>
    [Column("U_beas_ver"), StringLength(50)]
    public string? UBeasVer { get; set; }

    [Column("U_beas_znr"), StringLength(50)]
    public string? UBeasZnr { get; set; }

    [Column("U_beas_requestdel")]
    public DateTime? UBeasRequestDel { get; set; }

    /// <summary>
    /// Single-character flag kept as raw text.
    /// </summary>
    [Column("U_beas_delconfirm"), StringLength(1)]
    public string? UBeasDelConfirm { get; set; }

    /// <summary>
    /// Source-document type (e.g. "17" for a sales-order base).
    /// </summary>
    [Column("U_beas_basetype"), StringLength(20)]
    public string? BeasBaseType { get; set; }

    /// <summary>
    /// Source-document DocEntry — pairs with <see cref="BeasBaseType"/> to pin the exact source row.
    /// </summary>
    [Column("U_beas_basedocentry")]
    public int? BeasBaseDocEntry { get; set; }

    /// <summary>
    /// U_belnrid = OWOR.DocEntry — the linked WO document.
    /// </summary>
    [Column("U_belnrid")]
    public int? WoId { get; set; }

    /// <summary>
    /// U_belposid = position ID of the WO operation.
    /// </summary>
    [Column("U_belposid")]
    public int? WoPosId { get; set; }

    /// <summary>
    /// U_posid = the WO operation this line refers to.
    /// </summary>
    [Column("U_posid")]
    public int? WoOperationId { get; set; }
}
