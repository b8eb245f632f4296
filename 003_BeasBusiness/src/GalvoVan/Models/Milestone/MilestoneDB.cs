/*
 * Maps the BEAS_MILESTONE table to an EF Core entity keyed by a code of up to 20 characters. Its
 * permission resource is marked read-only, and its changes are audited under the Milestone name.
 */
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BeasBusiness.Models.Milestone;

[PermissionResource("milestones", Category = "Master Data", Module = "Lookups", ReadOnly = true)]
[Table("BEAS_MILESTONE")]
[PrimaryKey(nameof(Code))]
[Auditable("Milestone", Category = "MasterData")]
internal class MilestoneDB
{
    /// <summary>
    /// The Key attribute and the class-level PrimaryKey name the same single column, so Code alone
    /// identifies a row.
    /// </summary>
    [Key]
    [Column("MILESTONE")]
    [StringLength(20)]
    public required string Code { get; set; }

    /// <summary>
    /// Only Code is required; every other mapped column is nullable, so a row may hold nothing but
    /// a code.
    /// </summary>
    [Column("DESCRIPTION")]
    [StringLength(255)]
    public string? Description { get; set; }

    /// <summary>DHTMLX typeicon CSS class.</summary>
    [Column("BITMAPNAME")]
    [StringLength(100)]
    public string? BitmapName { get; set; }

    /// <summary>Grouping classification.</summary>
    [Column("GROUPID")]
    [StringLength(20)]
    public string? GroupId { get; set; }

    /// <summary>Primary receipt user (person code).</summary>
    [Column("RECEIPTUSER1")]
    [StringLength(25)]
    public string? ReceiptUser1 { get; set; }

    /// <summary>Secondary receipt user (person code).</summary>
    [Column("RECEIPTUSER2")]
    [StringLength(25)]
    public string? ReceiptUser2 { get; set; }

    /// <summary>Reminder notification text.</summary>
    [Column("RECEIPTTEXT")]
    public string? ReceiptText { get; set; }

    /// <summary>Days before target date when the reminder fires.</summary>
    [Column("ALARMDAY")]
    public int? AlarmDay { get; set; }

    /// <summary>Days after milestone activity for subsequent tasks.</summary>
    [Column("DAYSAFTER")]
    public int? DaysAfter { get; set; }

    /// <summary>
    /// These four columns map to the Created and Modified properties. Both user columns accept up
    /// to 25 characters, the same limit as the receipt user columns.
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
