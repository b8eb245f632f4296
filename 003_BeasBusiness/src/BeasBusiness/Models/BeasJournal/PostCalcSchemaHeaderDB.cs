using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;

namespace BeasBusiness.Models.BeasJournal;

/// <summary>
/// Header row of a post-calculation schema (BEAS_FTPOS_SCHEMA_HEADER).
///
/// Every money-bearing journal posting of a BEAS document — the cost
/// calculation, the work-in-progress rollover (WIP), the net-book-value
/// write-down and the closing gain/loss — is run through a calculation schema
/// built from this table and its position rows. The header names the schema
/// version (SCHEMA_ID) and carries the closing-calculation flag
/// (CLOSECALCULATION), which is the authoritative signal for whether the
/// document was closed the "standard" way (1) or through the Excel closing
/// calculation (2).
///
/// Read-only lookup: the Web Client never mutates it; it is joined on the
/// document key to resolve the closing-calculation flag for the
/// transaction-details screen.
/// </summary>
[Table("BEAS_FTPOS_SCHEMA_HEADER")]
[PrimaryKey(nameof(CalcHeaderId))]
[NotAuditable("Read-only lookup — never mutated by the Web Client; only joined to resolve the closing-calculation flag")]
[NoPermissionResource("Read-only lookup for the Beas Journal / Transaction Details screen")]
internal class PostCalcSchemaHeaderDB
{
    /// <summary>
    /// CALC_HEADER_ID is the only key; one document, made of BELNR_ID and BELPOS_ID, can own
    /// several headers through CALCNR_ID, so a join on the document key alone can return more than
    /// one row.
    /// </summary>
    [Key]
    [Column("CALC_HEADER_ID")]
    public int CalcHeaderId { get; set; }

    /// <summary>
    /// Document number (BEAS work order) the schema belongs to.
    /// Combined with <see cref="PositionId"/> this is the document key used by
    /// the Beas Journal screen.
    /// </summary>
    [Column("BELNR_ID")]
    public int? DocEntryRef { get; set; }

    /// <summary>Production-order position the schema belongs to.</summary>
    [Column("BELPOS_ID")]
    public int? PositionId { get; set; }

    /// <summary>
    /// Sequence number within the document — "second calculation" markers.
    /// Null/0 for the first calculation of a document.
    /// </summary>
    [Column("CALCNR_ID")]
    public int? CalcNumberId { get; set; }

    /// <summary>
    /// Closing-calculation indicator. 1 = standard closing calculation,
    /// 2 = closing calculation via Excel file.
    /// </summary>
    [Column("CLOSECALCULATION")]
    public int? CloseCalculation { get; set; }

    /// <summary>Schema identifier, e.g. "V7" or a customer schema name.</summary>
    [Column("SCHEMA_ID")]
    [StringLength(20)]
    public string? SchemaId { get; set; }
}
