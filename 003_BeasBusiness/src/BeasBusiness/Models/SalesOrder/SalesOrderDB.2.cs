/*
 * Maps table ORDR, one sales order header per DocEntry, to an internal entity whose permission
 * resource is flagged ReadOnly. DocEntry, DocNum and CardCode are non-nullable, while the names,
 * dates, status flags and references may be null. The order lines are in SalesOrderLineDB, keyed
 * by the same DocEntry.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using BeasBusiness.Models.Permission;

using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.SalesOrder;

[Table("ORDR")]
[PrimaryKey(nameof(DocEntry))]
[PermissionResource("sales-orders", Category = "Documents", Module = "Sales", ReadOnly = true)]
internal class SalesOrderDB
{
    [Key]
    [Column("DocEntry")]
    public int DocEntry { get; set; }

    /// <summary>
    /// DocNum is a plain int here, so Entity Framework Core fails to load a row whose DocNum is
    /// NULL.
    /// </summary>
    [Column("DocNum")]
    public int DocNum { get; set; }

    [Column("CardCode")]
    [StringLength(15)]
    public required string CardCode { get; set; }

    [Column("CardName")]
    [StringLength(100)]
    public string? CardName { get; set; }

    [Column("DocDate")]
    public DateTime? DocDate { get; set; }

    [Column("DocDueDate")]
    public DateTime? DocDueDate { get; set; }

    /// <summary>
    /// DocStatus and Confirmed each hold a single character of up to length 1.
    /// </summary>
    [Column("DocStatus")]
    [StringLength(1)]
    public string? DocStatus { get; set; }

    [Column("Confirmed")]
    [StringLength(1)]
    public string? Confirmed { get; set; }

    [Column("CreateDate")]
    public DateTime? CreateDate { get; set; }

    [Column("ObjType")]
    [StringLength(20)]
    public string? ObjType { get; set; }

    [Column("NumAtCard")]
    [StringLength(100)]
    public string? NumAtCard { get; set; }
}
