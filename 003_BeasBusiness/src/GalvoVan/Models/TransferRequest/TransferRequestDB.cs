/*
 * Maps the header row of an inventory transfer request to an Entity Framework Core entity keyed by
 * DocEntry. Apart from the key and DocNum, every column is nullable, and the permission attribute
 * marks the resource as read-only.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

using BeasBusiness.Models.Permission;

namespace BeasBusiness.Models.TransferRequest;

/// <summary>
/// 'OWTQ' (Inventory Transfer Request header) table of SAP Business One; read-only.
/// </summary>
[Table("OWTQ")]
[PrimaryKey(nameof(DocEntry))]
[PermissionResource("transfer-requests", Category = "Documents", Module = "Inventory", ReadOnly = true)]
internal class TransferRequestDB
{
    [Key]
    [Column("DocEntry")]
    public int DocEntry { get; set; }

    /// <summary>
    /// DocNum is a separate column from the key, so lookups by primary key go through DocEntry and
    /// not DocNum.
    /// </summary>
    [Column("DocNum")]
    public int DocNum { get; set; }

    [Column("DocDate")]
    public DateTime? DocDate { get; set; }

    [Column("DocDueDate")]
    public DateTime? DocDueDate { get; set; }

    /// <summary>'O' open | 'C' closed.</summary>
    [Column("DocStatus")]
    [StringLength(1)]
    public string? DocStatus { get; set; }

    [Column("CardCode")]
    [StringLength(15)]
    public string? CardCode { get; set; }

    /// <summary>'P' pending | 'Y' confirmed.</summary>
    [Column("Confirmed")]
    [StringLength(1)]
    public string? Confirmed { get; set; }
}
