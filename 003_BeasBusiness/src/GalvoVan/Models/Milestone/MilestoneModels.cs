/*
 * Maps the BEAS_MILESTONE master-data table, keyed by the milestone code, through EF Core and
 * mirrors every column in a public DTO. The permission attribute registers the resource as
 * read-only. Several property names differ from their columns: ERF* columns hold the creation
 * stamp and user, and AND* columns hold the modification stamp and user. Only the DTO validates
 * AlarmDay and DaysAfter.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;

namespace BeasBusiness.Models.Milestone;

/// <summary>
/// Database entity for Milestone. This is the authoritative
/// EF Core mapping for the database table `BEAS_MILESTONE`.
/// </summary>
[Table("BEAS_MILESTONE")]
[PrimaryKey(nameof(Code))]
[Auditable("Milestone", Category = "MasterData")]
[PermissionResource("milestones", Module = "Lookups", Category = "Master Data", ReadOnly = true)]
class MilestoneDB
{
    /// <summary>
    /// Code is the primary key, limited to 20 characters, and the compiler requires it at
    /// construction.
    /// </summary>
    [Key]
    [Column("MILESTONE")]
    [StringLength(20)]
    public required string Code { get; set; }

    [Column("DESCRIPTION")]
    [StringLength(255)]
    public string? Description { get; set; }

    [Column("BITMAPNAME")]
    [StringLength(100)]
    public string? BitmapName { get; set; }

    [Column("GROUPID")]
    [StringLength(20)]
    public string? GroupId { get; set; }

    [Column("RECEIPTUSER1")]
    [StringLength(25)]
    public string? ReceiptUser1 { get; set; }

    [Column("RECEIPTUSER2")]
    [StringLength(25)]
    public string? ReceiptUser2 { get; set; }

    /// <summary>
    /// No StringLength is set, so no maximum length is configured for ReceiptText, unlike the other
    /// text columns.
    /// </summary>
    [Column("RECEIPTTEXT")]
    public string? ReceiptText { get; set; }

    [Column("ALARMDAY")]
    public int? AlarmDay { get; set; }

    [Column("DAYSAFTER")]
    public int? DaysAfter { get; set; }

    /// <summary>
    /// ERFTSTAMP/ERFUSER map to the Created* pair and ANDTSTAMP/ANDUSER map to the Modified* pair.
    /// </summary>
    [Column("ERFTSTAMP")]
    public DateTime? CreatedTimestamp { get; set; }

    [Column("ERFUSER")]
    [StringLength(25)]
    public string? CreatedUser { get; set; }

    [Column("ANDTSTAMP")]
    public DateTime? ModifiedTimestamp { get; set; }

    [Column("ANDUSER")]
    [StringLength(25)]
    public string? ModifiedUser { get; set; }
}

/// <summary>
/// A detailed data-transfer object for Milestone records.  Only a single
/// (mutable) variant exists because the Milestone table carries no
/// optimistic-concurrency marker column.
/// </summary>
public class MilestoneDto
{
    public required string Code { get; set; }
    public string? Description { get; set; }
    public string? BitmapName { get; set; }
    public string? GroupId { get; set; }
    public string? ReceiptUser1 { get; set; }
    public string? ReceiptUser2 { get; set; }
    public string? ReceiptText { get; set; }

    /// <summary>
    /// Range(0, int.MaxValue) rejects negative days but lets null through, because RangeAttribute
    /// treats null as valid.
    /// </summary>
    [Range(0, int.MaxValue)]
    public int? AlarmDay { get; set; }

    [Range(0, int.MaxValue)]
    public int? DaysAfter { get; set; }

    public DateTime? CreatedTimestamp { get; set; }
    public string? CreatedUser { get; set; }
    public DateTime? ModifiedTimestamp { get; set; }
    public string? ModifiedUser { get; set; }
}
