/*
 * Maps B1's OBTN batch number table, keyed by AbsEntry and including two user fields, and marks it
 * for permission checks under the batches resource.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Permission;

namespace BeasBusiness.Models.BatchNumber;

[Table("OBTN")]
[PermissionResource("batches", Category = "Inventory", Module = "Batches")]
internal class BatchNumberDB
{
    [Key]
    [Column("AbsEntry")]
    public int AbsEntry { get; set; }

    /// <summary>
    /// Most strings here have no StringLength, so the model sets no maximum length for them.
    /// </summary>
    [Column("ItemCode")]
    public string? ItemCode { get; set; }

    /// <summary>
    /// Nullable here, while BatchNumberDto.SysNumber is a plain int, so copying into the DTO needs
    /// a value for null.
    /// </summary>
    [Column("SysNumber")]
    public int? SysNumber { get; set; }

    [Column("DistNumber")]
    public string? DistNumber { get; set; }

    [Column("MnfSerial")]
    public string? MnfSerial { get; set; }

    [Column("LotNumber")]
    public string? LotNumber { get; set; }

    [Column("ExpDate")]
    public DateTime? ExpDate { get; set; }

    [Column("MnfDate")]
    public DateTime? MnfDate { get; set; }

    [Column("InDate")]
    public DateTime? InDate { get; set; }

    [Column("GrntStart")]
    public DateTime? GrntStart { get; set; }

    [Column("GrntExp")]
    public DateTime? GrntExp { get; set; }

    [Column("Location")]
    public string? Location { get; set; }

    [Column("Notes")]
    public string? Notes { get; set; }

    [Column("Status")]
    [StringLength(1)]
    public string? Status { get; set; }

    // User fields on the batch number: version designation and the self-produced flag.
    [Column("U_beas_ver")]
    [StringLength(20)]
    public string? Version { get; set; }

    [Column("U_beas_selfprod")]
    [StringLength(1)]
    public string? SelfProduced { get; set; }
}
