using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;

namespace BeasBusiness.Models.BeasJournal;

/// <summary>
/// Read-only entity for the BEAS_JOURNAL change journal.
///
/// The Web Client never writes this table: any change to Beas data — whether
/// entered in BEAS or in SAP Business One — is recorded here. It reports what
/// changed and by whom, which makes it the single source for change reports.
///
/// BEAS_JOURNAL has no BEAS-defined primary key of any kind. DocEntry is the
/// one unique identifier, so it is declared the key here.
/// </summary>
[Table("BEAS_JOURNAL")]
[PrimaryKey(nameof(DocEntry))]
[NotAuditable("Already a change journal — auditing it is redundant")]
[PermissionResource("beas-journals", Category = "Production", Module = "Tracking", ReadOnly = true)]
internal class BeasJournalDB
{
    // long text columns for SAP Client
    // PROTOKOLL: 8000 characters, PROTOCOLJSON: nvarchar(Max = beyond 4000)

    /// <summary>
    /// Unique journal entry identifier.
    /// Values below 1000 exist in BEAS OnPrem only.
    /// </summary>
    [Key]
    [Column("DocEntry")]
    public int DocEntry { get; set; }

    /// <summary>Document number.</summary>
    [Column("DocNum")]
    public int? DocNum { get; set; }

    /// <summary>
    /// Object type.
    /// "WO" = work order, "TR" = time receipt, "QC" = qc order,
    /// "QR" = quality-related issue, "OJ" = material issue journal,
    /// "OI" = goods receipt / issue journal,
    /// "OC" = wo cost, starting with BEAS release 26.0.0,
    /// "TL" = time record, starting with BEAS release 26.0.0
    /// </summary>
    [Column("TYP")]
    [StringLength(2)]
    public string? Type { get; set; }

    /// <summary>
    /// DocEntry of the referenced work order (U_beas_work)
    /// or time receipt (U_beas_timereceipt).
    /// </summary>
    [Column("BELNR_ID")]
    public int? DocEntryRef { get; set; }

    /// <summary>Work order production order position.</summary>
    [Column("BELPOS_ID")]
    public int? PositionId { get; set; }

    /// <summary>
    /// Time receipt line id, or DocEntry of the resource journal entry.
    /// Not unique!
    /// </summary>
    [Column("POS_ID")]
    public int? PosId { get; set; }

    /// <summary>Document number used in the BEAS document registry.</summary>
    [Column("BUCHNR_ID")]
    public int? BookingNumber { get; set; }

    /// <summary>
    /// SAP transaction global instance id (OJDT.TransId)
    /// or SAP material document number (OIGN.DocEntry).
    /// </summary>
    [Column("TransId")]
    public int? TransactionId { get; set; }

    /// <summary>Document date.</summary>
    [Column("DocDate")]
    public DateTime? DocDate { get; set; }

    /// <summary>
    /// The DTO describes this value as the station that recorded the change, although the column is
    /// named CURRENTUSER.
    /// </summary>
    [Column("CURRENTUSER")]
    [StringLength(25)]
    public string? CurrentUser { get; set; }

    /// <summary>Raw worker id.</summary>
    [Column("USERFIELD1")]
    [StringLength(20)]
    public string? UserField1 { get; set; }

    /// <summary>Raw station id.</summary>
    [Column("USERFIELD2")]
    [StringLength(20)]
    public string? UserField2 { get; set; }

    /// <summary>
    /// "Buchungstyp" — how the journal entry came into being — or a status.
    /// Values are BEAS release dependent and may be empty.
    /// </summary>
    [Column("USERFIELD3")]
    [StringLength(20)]
    public string? UserField3 { get; set; }

    /// <summary>Seems to be unused, but can hold a customer-specific value.</summary>
    [Column("USERFIELD4")]
    [StringLength(20)]
    public string? UserField4 { get; set; }

    /// <summary>Seems to be unused, but can hold a customer-specific value.</summary>
    [Column("USERFIELD5")]
    [StringLength(20)]
    public string? UserField5 { get; set; }

    /// <summary>Seems to be unused, but can hold a customer-specific value.</summary>
    [Column("USERFIELD6")]
    [StringLength(20)]
    public string? UserField6 { get; set; }

    /// <summary>Seems to be unused, but can hold a customer-specific value.</summary>
    [Column("USERFIELD7")]
    [StringLength(20)]
    public string? UserField7 { get; set; }

    /// <summary>Defines the operation for BAPI calls.</summary>
    [Column("USERFIELD8")]
    [StringLength(20)]
    public string? UserField8 { get; set; }

    /// <summary>Error id when called by BAPI.</summary>
    [Column("USERFIELD9")]
    [StringLength(20)]
    public string? UserField9 { get; set; }

    /// <summary>
    /// ERFTSTAMP and ERFUSER record creation; ANDTSTAMP and ANDUSER record the last change.
    /// </summary>
    [Column("ERFTSTAMP")]
    public DateTime? CreatedTimestamp { get; set; }

    [Column("ERFUSER")]
    [StringLength(25)]
    public string? CreatedUser { get; set; }

    [Column("ANDTSTAMP")]
    public DateTime? ModifiedTimestamp { get; set; }

    /// <summary>
    /// Shares the 25-character limit of CURRENTUSER.
    /// </summary>
    [Column("ANDUSER")]
    [StringLength(25)]
    public string? ModifiedUser { get; set; }

    /// <summary>
    /// 0 = OJENTRY.BTransId, 1 = BEAS_OSTK.OIPFDocEntry.
    /// Optionally used to work with OIGN.
    /// </summary>
    [Column("TRANSID_TYP")]
    public int? TransactionIdType { get; set; }

    /// <summary>
    /// BEAS human readable protocol: '|' delimited structural markers:
    /// '|0|' push-level start, '|1|' line collection start,
    /// '|+|' subsection start, '|!|' leaf row.
    /// "DocEntry" is always part of it. Beginning with R24 the table maximum
    /// is 8000 bytes.
    /// </summary>
    [Column("PROTOKOLL")]
    public string? Protokoll { get; set; }

    /// <summary>
    /// JSON data of the record plus record-related data depending on the
    /// origin. Not filled for wo creation. Beginning with 26.0 it includes
    /// closing calculation and other user field values.
    /// </summary>
    [Column("PROTOKOLL_JSON")]
    public string? ProtokollJson { get; set; }
}
