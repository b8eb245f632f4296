/*
 * Maps OWTR stock transfer headers under the read-only 'stock-transfers' permission resource in
 * the Inventory module. DocEntry alone is the key, and the WTR19 allocation rows share that same
 * DocEntry column.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Permission;

namespace BeasBusiness.Models.StockTransfer;

[PermissionResource("stock-transfers", Category = "Documents", Module = "Inventory", ReadOnly = true)]
[Table("OWTR")]
internal class StockTransferDB
{
    [Key, Column("DocEntry")]
    public int DocEntry { get; set; }

    [Column("DocNum")]
    public int? DocNum { get; set; }

    [Column("DocDate")]
    public DateTime? DocDate { get; set; }

    /// <summary>
    /// Each StringLength matches its column width: Reference2, for example, takes at most 11
    /// characters and Comments at most 254.
    /// </summary>
    [Column("Ref2"), StringLength(11)]
    public string? Reference2 { get; set; }

    [Column("Comments"), StringLength(254)]
    public string? Comments { get; set; }

    [Column("U_beas_pers_id"), StringLength(20)]
    public string? PersonnelId { get; set; }

    [Column("U_beas_station"), StringLength(40)]
    public string? Station { get; set; }

    [Column("U_beas_version"), StringLength(20)]
    public string? BeasVersion { get; set; }
}
