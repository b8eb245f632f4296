/*
 * Maps the OINV invoice header for reading, keyed by DocEntry and registered as the read-only
 * 'invoices' resource. Lines are mapped separately in InvoiceLineDB and share the same DocEntry
 * value. Single-character flag columns such as Confirmed and UpdInvnt stay raw strings, so callers
 * compare the stored character themselves.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Permission;

namespace BeasBusiness.Models.Invoice;

// OINV - AR Invoice. Read-only.
[Table("OINV")]
[PermissionResource("invoices", Category = "Documents", Module = "Sales", ReadOnly = true)]
internal class InvoiceDB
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
    [StringLength(100)]
    public string? CardName { get; set; }

    [Column("CreateDate")]
    public DateTime? CreateDate { get; set; }

    /// <summary>
    /// All date columns are nullable, so a missing date reads as null rather than a default
    /// DateTime.
    /// </summary>
    [Column("DocDate")]
    public DateTime? DocDate { get; set; }

    [Column("DocDueDate")]
    public DateTime? DocDueDate { get; set; }

    [Column("Confirmed")]
    [StringLength(1)]
    public string? Confirmed { get; set; }

    [Column("UpdInvnt")]
    [StringLength(1)]
    public string? UpdInvnt { get; set; }

    [Column("ObjType")]
    [StringLength(20)]
    public string? ObjType { get; set; }

    [Column("NumAtCard")]
    [StringLength(100)]
    public string? NumAtCard { get; set; }
}
