using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;

namespace BeasBusiness.Models.BeasJournal;

/// <summary>
/// One posted journal-entry line of a Beas accounting document.
///
/// BEAS_JOURNAL_HISTORIE is the ARCHIVE of the BEAS posting core: the document
/// engine writes one row per SAP journal-entry line (AT_JOURNAL_HISTORIE.Log),
/// tagged with the Beas document type, number and position — the same single
/// choke point the audit log hangs on. Read here only — the Web Client never
/// writes it.
/// </summary>
/// <remarks>
/// Availability: the table is created together with the Beas procedure and
/// trigger installation; on a company whose BEAS posting core predates the
/// archive layer it does not exist yet. The read path reports that as an
/// unavailable archive rather than guessing the accounting.
/// </remarks>
[Table("BEAS_JOURNAL_HISTORIE")]
[PrimaryKey(nameof(TransId), nameof(LineId))]
[NotAuditable("Read-only archive — the Web Client never writes it")]
[NoPermissionResource("Read only by the post calculation, covered by 'work-orders'")]
internal class JournalHistoryDB
{
    /// <summary>SAP journal-entry header — JDT1.TransId of the posted document.</summary>
    [Column("TransId")]
    public int TransId { get; set; }

    /// <summary>JDT1.Line_ID within the header.</summary>
    [Column("Line_ID")]
    public int LineId { get; set; }

    /// <summary>BP control account, BEAS code or resolved SAP account.</summary>
    [Column("Account")]
    [StringLength(15)]
    public string? Account { get; set; }

    /// <summary>
    /// Precision(19, 6) matches the stored scale; fewer decimals would round amounts when EF Core
    /// writes or compares values.
    /// </summary>
    [Column("Debit"), Precision(19, 6)]
    public decimal? Debit { get; set; }

    /// <summary>
    /// A journal line normally fills either Debit or Credit, so the other one may be null or zero.
    /// </summary>
    [Column("Credit"), Precision(19, 6)]
    public decimal? Credit { get; set; }

    /// <summary>
    /// Limited to 16 characters by the Ref1 column.
    /// </summary>
    [Column("Ref1")]
    [StringLength(16)]
    public string? Reference { get; set; }

    /// <summary>Posting type the line was tagged with — d, c, i, w, O, A.</summary>
    [Column("U_beas_receipttyp")]
    [StringLength(1)]
    public string? ReceiptType { get; set; }

    /// <summary>Time receipt, when the posting type was t.</summary>
    [Column("U_beas_timereceipt")]
    public int? TimeReceiptNumber { get; set; }

    /// <summary>Document number the line was tagged with.</summary>
    [Column("U_belnrid")]
    public int? WoId { get; set; }

    /// <summary>Position the line was tagged with.</summary>
    [Column("U_belposid")]
    public int? WoPosId { get; set; }
}
