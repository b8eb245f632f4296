/*
 * Maps table BEAS_JOURNAL onto an EF Core entity keyed by DocEntry. Each row links document,
 * position and booking references to a transaction, date and current user, nine user fields,
 * creation and change stamps, and a protocol stored both as text and as JSON. The entity is
 * registered as the permission resource 'beas-journals' under Production and Tracking, with
 * ReadOnly set.
 */
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.BeasJournal;

[Table("BEAS_JOURNAL")]
[PrimaryKey(nameof(DocEntry))]
[NotAuditable("Already a change journal — auditing it is redundant")]
[PermissionResource("beas-journals", Category = "Production", Module = "Tracking", ReadOnly = true)]
internal class BeasJournalDB
{
    [Key]
    [Column("DocEntry")]
    public int DocEntry { get; set; }

    [Column("DocNum")]
    public int? DocNum { get; set; }

    [Column("TYP")]
    [StringLength(2)]
    public string? Type { get; set; }

    /// <summary>
    /// Column names differ from property names here: BELNR_ID becomes DocEntryRef, BELPOS_ID
    /// becomes PositionId and BUCHNR_ID becomes BookingNumber, while POS_ID stays PosId, separate
    /// from PositionId.
    /// </summary>
    [Column("BELNR_ID")]
    public int? DocEntryRef { get; set; }

    [Column("BELPOS_ID")]
    public int? PositionId { get; set; }

    [Column("POS_ID")]
    public int? PosId { get; set; }

    [Column("BUCHNR_ID")]
    public int? BookingNumber { get; set; }

    [Column("TransId")]
    public int? TransactionId { get; set; }

    [Column("DocDate")]
    public DateTime? DocDate { get; set; }

    [Column("CURRENTUSER")]
    [StringLength(25)]
    public string? CurrentUser { get; set; }

    /// <summary>
    /// USERFIELD1 through USERFIELD9 each hold at most 20 characters.
    /// </summary>
    [Column("USERFIELD1")]
    [StringLength(20)]
    public string? UserField1 { get; set; }

    [Column("USERFIELD2")]
    [StringLength(20)]
    public string? UserField2 { get; set; }

    [Column("USERFIELD3")]
    [StringLength(20)]
    public string? UserField3 { get; set; }

    [Column("USERFIELD4")]
    [StringLength(20)]
    public string? UserField4 { get; set; }

    [Column("USERFIELD5")]
    [StringLength(20)]
    public string? UserField5 { get; set; }

    [Column("USERFIELD6")]
    [StringLength(20)]
    public string? UserField6 { get; set; }

    [Column("USERFIELD7")]
    [StringLength(20)]
    public string? UserField7 { get; set; }

    [Column("USERFIELD8")]
    [StringLength(20)]
    public string? UserField8 { get; set; }

    [Column("USERFIELD9")]
    [StringLength(20)]
    public string? UserField9 { get; set; }

    /// <summary>
    /// ERFTSTAMP and ERFUSER map to the Created properties, and ANDTSTAMP and ANDUSER map to the
    /// Modified properties; both user names are capped at 25 characters.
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

    [Column("TRANSID_TYP")]
    public int? TransactionIdType { get; set; }

    [Column("PROTOKOLL")]
    public string? Protokoll { get; set; }

    /// <summary>
    /// PROTOKOLL_JSON has no length limit here, and BeasJournalDto has no raw field for it,
    /// carrying ProtokollLines and Sections instead.
    /// </summary>
    [Column("PROTOKOLL_JSON")]
    public string? ProtokollJson { get; set; }
}
