using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Invoice;

/// <summary>
/// A SAP A/R invoice (OINV/INV1). Used here as a <i>demand</i> source for the MRP wizard, the
/// same way a sales order or a dependent requirement is.
/// </summary>
[Table("OINV")]
[PermissionResource("invoices", Category = "Documents", Module = "Sales", ReadOnly = true)]
internal class InvoiceDB
{
    /// <summary>
    /// Primary key; DocNum is the user-facing number and may be null.
    /// </summary>
    [Key, Column("DocEntry")]
    public int DocEntry { get; set; }

    [Column("DocNum")]
    public int? DocNum { get; set; }

    [Column("CardCode"), StringLength(15)]
    public string? CardCode { get; set; }

    [Column("CardName"), StringLength(100)]
    public string? CardName { get; set; }

    [Column("CreateDate")]
    public DateTime? CreateDate { get; set; }

    [Column("DocDate")]
    public DateTime? DocDate { get; set; }

    [Column("DocDueDate")]
    public DateTime? DocDueDate { get; set; }

    /// <summary>
    /// Raw single-character SAP status, passed to the DTO as text.
    /// </summary>
    [Column("DocStatus"), StringLength(1)]
    public string? DocStatus { get; set; }

    /// <summary>
    /// Single-character SAP flag; exposed on InvoiceDto as a bool.
    /// </summary>
    [Column("isIns"), StringLength(1)]
    public string? ReserveInvoice { get; set; }

    [Column("Confirmed"), StringLength(1)]
    public string? Confirmed { get; set; }

    /// <summary>
    /// Raw SAP flags kept as text; not interpreted here.
    /// </summary>
    [Column("UpdInvnt"), StringLength(1)]
    public string? UpdInvnt { get; set; }

    [Column("ObjType"), StringLength(20)]
    public string? ObjType { get; set; }

    [Column("NumAtCard"), StringLength(100)]
    public string? NumAtCard { get; set; }

    /// <summary>
    /// SAP's "Reference 2" free-text field on the standard invoice form.
    /// </summary>
    [Column("Ref2"), StringLength(11)]
    public string? Reference2 { get; set; }

    /// <summary>
    /// SAP's own standard Remarks field ("Comments" on the invoice form).
    /// </summary>
    [Column("Comments"), StringLength(254)]
    public string? Comments { get; set; }

    /// <summary>
    /// BEAS personnel identifier.
    /// </summary>
    [Column("U_beas_pers_id"), StringLength(20)]
    public string? PersonnelId { get; set; }

    /// <summary>
    /// BEAS station.
    /// </summary>
    [Column("U_beas_station"), StringLength(40)]
    public string? Station { get; set; }

    /// <summary>
    /// BEAS version stamp.
    /// </summary>
    [Column("U_beas_version"), StringLength(20)]
    public string? BeasVersion { get; set; }
}

/// <summary>
/// Demand-side projection; the reserve-invoice flag is converted to bool, other status stays raw.
/// </summary>
public class InvoiceDto
{
    public int DocEntry { get; set; }
    public int? DocNum { get; set; }
    public string? CardCode { get; set; }
    public string? CardName { get; set; }
    public DateTime? DocDate { get; set; }
    public DateTime? DocDueDate { get; set; }
    public string? DocStatus { get; set; }
    /// <summary>
    /// Non-nullable, so a null source flag must map to false.
    /// </summary>
    public bool ReserveInvoice { get; set; }
}
