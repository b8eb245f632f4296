/*
 * Maps the scrap rows of production-time bookings to an entity and defines the DTOs exchanged
 * around time receipts: form defaults for an order line, the full booking record, picker entries
 * for open operations, scrap buckets and material shortages. The booking record nests its scrap
 * buckets as TimeReceiptScrapDto items, whose fields mirror TimeReceiptScrapDB. The defaults DTO
 * carries lists of tools and parallel positions for the chosen line. Three boolean flags on the
 * booking carry StoredAsCharFlag, so column metadata can tell Y/N flag columns apart from other
 * single-character columns.
 */
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.System.Metadata;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BeasBusiness.Models.TimeReceipt;

// ─── Database model ───────────────────────────────────────────────────────────

[Table("BEAS_ARBZEIT_SCRAP")]
[PrimaryKey(nameof(SystemNumber), nameof(ScrapId))]
[NotAuditable("Child rows of append-only production-time records")]
[NoPermissionResource("Covered by 'time-receipts'")]
internal class TimeReceiptScrapDB
{
    /// <summary>
    /// Together with ScrapId this forms the composite key, so one booking can hold at most one
    /// scrap row per scrap code.
    /// </summary>
    [Column("BUCHNR_ID")] public int SystemNumber { get; set; }
    /// <summary>
    /// Initialised with null! instead of being required, so nothing forces a caller to set this key
    /// part before the row is saved.
    /// </summary>
    [Column("SCRAP_ID"), StringLength(20)] public string ScrapId { get; set; } = null!;
    /// <summary>
    /// Nullable here, while TimeReceiptScrapDto.Quantity is a plain decimal, so a null quantity
    /// needs a value chosen when rows are copied into the DTO.
    /// </summary>
    [Column("Quantity")] public decimal? Quantity { get; set; }
    [Column("PERCENT_ID")] public decimal? ScrapPercent { get; set; }
    [Column("SCRAPDESCRIPTION"), StringLength(255)] public string? ScrapReason { get; set; }
    /// <summary>
    /// Each scrap UDF column holds at most 50 characters.
    /// </summary>
    [Column("UDF1"), StringLength(50)] public string? UDF1 { get; set; }
    [Column("UDF2"), StringLength(50)] public string? UDF2 { get; set; }
    [Column("UDF3"), StringLength(50)] public string? UDF3 { get; set; }
    [Column("UDF4"), StringLength(50)] public string? UDF4 { get; set; }
}

// ─── Proposal / DTO classes ───────────────────────────────────────────────────

/// <summary>Default values for a production order line to pre-fill the time receipt form.</summary>
public class TimeReceiptDefaultsDto
{
    /// <summary>
    /// Same order-line keys as on TimeReceiptDto, where LineNumber maps to BELPOSITION and
    /// LineNumber2 to POSID.
    /// </summary>
    public int DocEntry { get; set; }
    public int LineNumber { get; set; }
    public int LineNumber2 { get; set; }
    public int? Barcode { get; set; }
    public string? OrderName { get; set; }
    public string? ProductionType {get; set;}
    public string? CustomerName { get; set; }
    public string? ItemCode { get; set; }
    public string? ItemName { get; set; }
    public string? Activity { get; set; }
    public string? OperationText {get; set;}
    public string? DrawingNumber {get; set;}
    public string? ResourceId { get; set; }
    public string? ResourceName { get; set; }
    /// <summary>
    /// These flags are non-nullable, so an unset value reads as false, unlike the nullable flags on
    /// TimeReceiptDto.
    /// </summary>
    public bool ExternalWork { get; set; }
    public bool GroupResource {get; set;}
    public bool CostExtended { get; set; }
    public string? DefaultCostCenter { get; set; }
    public string? DefaultCostElementId { get; set; }
    public decimal? PlannedQuantity { get; set; }
    public decimal? OpenQuantity { get; set; }
    /// <summary>
    /// Nothing in this class applies the factor; unit and factor are only carried along with the
    /// line.
    /// </summary>
    public string? RUoM { get; set; }
    public decimal? RUoMFactor { get; set; }
    public bool OverheadOrder { get; set; }
    /// <summary>
    /// The closed and locked states of the operation, position, order and time booking all default
    /// to false when not set.
    /// </summary>
    public bool OperationClosed { get; set; }
    public bool PositionClosed { get; set; }
    public bool OrderLocked { get; set; }
    public bool TimeBookingLocked { get; set; }
    /// <summary>
    /// Both lists start as empty arrays, so a line without tools or parallel positions yields an
    /// empty list rather than null unless a caller assigns null.
    /// </summary>
    public IReadOnlyList<TimeReceiptToolDto> Tools { get; set; } = Array.Empty<TimeReceiptToolDto>();
    public IReadOnlyList<TimeReceiptParallelPositionDto> ParallelPositions { get; set; } = Array.Empty<TimeReceiptParallelPositionDto>();
}

/// <summary>
/// One tool position offered for the line; ToolPositionId is required, while the code and display
/// text may be missing.
/// </summary>
public class TimeReceiptToolDto
{
    public required int ToolPositionId { get; set; }
    public string? ToolCode { get; set; }
    public string? Display { get; set; }
}

/// <summary>
/// A parallel position uses the same ToolPositionId property name as a tool and adds a resource and
/// a cost element.
/// </summary>
public class TimeReceiptParallelPositionDto
{
    public required int ToolPositionId { get; set; }
    public string? Display { get; set; }
    public string? ResourceId { get; set; }
    public string? CostElementId { get; set; }
}

/// <summary>Full time booking record as returned from / passed to the API.</summary>
public class TimeReceiptDto
{
    // ── Internal ──────────────────────────────────────────────────────────
    public int SystemNumber { get; set; }     // BUCHNR_ID (PK, auto-assigned)

    // ── Production order position ──────────────────────────────────────────
    public required int DocEntry { get; set; }
    /// <summary>
    /// Only DocEntry is required; LineNumber and LineNumber2 default to 0 when omitted, while
    /// LineNumber3 and Barcode stay null.
    /// </summary>
    public int LineNumber { get; set; }       // BELPOSITION
    public int LineNumber2 { get; set; }      // POSID
    public int? LineNumber3 { get; set; }     // POSNR (operation counter)
    public int? Barcode { get; set; }         // RGTNR

    // ── Order / customer info ──────────────────────────────────────────────
    public string? OrderName { get; set; }    // PRJID
    public string? CustomerId { get; set; }   // KUNNR
    public string? CustomerName { get; set; } // PRJSTEXT
    public string? Project { get; set; }      // KUNOBJSTEXT
    public DateTime? OrderDate { get; set; }  // PRPODAT

    // ── Item / operation ───────────────────────────────────────────────────
    public string? ItemCode { get; set; }     // ITEMCODE
    public string? ItemName { get; set; }     // ITEMCODETEXT
    public string? Activity { get; set; }     // POSIDTEXT
    public string? OpSequenceText { get; set; } // OP_POSID

    // ── Personnel ──────────────────────────────────────────────────────────
    public string? PersonnelId { get; set; }     // USRID
    public string? PersonnelName { get; set; }   // USRIDTEXT

    // ── Resource / machine ─────────────────────────────────────────────────
    public string? ResourceId { get; set; }      // PARSOURCEID (CP_Code)
    public string? ResourceName { get; set; }    // PARSOURCEIDTEXT (CP_Name)
    public bool? ExternalWork { get; set; }      // EXTERNTAETIG

    // ── Time type ──────────────────────────────────────────────────────────
    public string? TimeType { get; set; }     // CCODE
    public string? TimeTypeName { get; set; } // CCODETEXT

    // ── Cost element / cost center ─────────────────────────────────────────
    public string? CostElementId { get; set; }  // KSTAT
    public string? CostCenter { get; set; }     // OCRCODE

    // ── Timestamps ─────────────────────────────────────────────────────────
    public DateTime? StartDateTime { get; set; }  // STARTDATE + STARTTIME
    public DateTime? EndDateTime { get; set; }    // ENDDATE + ENDTIME
    public DateTime? ValuationDate { get; set; }  // VALUEDATE

    // ── Duration / quantities ──────────────────────────────────────────────
    public decimal Duration { get; set; }            // TOTALMIN
    public decimal? QuantityGood { get; set; }       // Quantity (good)
    public decimal? QuantityScrap { get; set; }      // Quantity (scrap)
    public decimal? QuantityGoodRUoM { get; set; }   // Quantity (good) in RUoM
    public decimal? QuantityScrapRUoM { get; set; }  // Quantity (scrap) in RUoM
    public string? RUoM { get; set; }                // RUOM
    public decimal? RUoMFactor { get; set; }        // RUOMFACTOR
    public decimal? ExternalCosts { get; set; }      // EXTCOST

    // ── Remarks / documentation ────────────────────────────────────────────
    public string? Remarks { get; set; }             // Memo
    public string? BatchNum { get; set; }            // BatchNum

    // ── Tools / equipment ──────────────────────────────────────────────────
    public string? ToolId { get; set; }              // WERKZEUG

    // ── Branch / warehouse ─────────────────────────────────────────────────
    public int? BplId { get; set; }               // BPLID
    public string? BplName { get; set; }             // BPLName

    // ── Status flags ───────────────────────────────────────────────────────
    [StoredAsCharFlag]
    public bool? CloseEntry { get; set; }            // CLOSEENTRY ("Y" / "N")
    [StoredAsCharFlag]
    public bool? OperationClosed { get; set; }       // BOSTCLOSED ("Y" / "N")
    /// <summary>
    /// Canceled has no StoredAsCharFlag, unlike its three neighbours, so metadata does not treat it
    /// as a Y/N flag column.
    /// </summary>
    public bool? Canceled { get; set; }              // BOSTCANCEL
    [StoredAsCharFlag]
    public bool? HasJournalEntry { get; set; }       // NEEDJE ("Y" / "N")

    // ── Log info ───────────────────────────────────────────────────────────
    public string? LogInfo { get; set; }             // LOGINFO

    // ── Scrap buckets ──────────────────────────────────────────────────────
    public IReadOnlyList<TimeReceiptScrapDto>? TimeReceiptScrap { get; set; }

    // ── User defined fields ────────────────────────────────────────────────
    public string? UDF1 { get; set; }
    /// <summary>
    /// These UDF strings carry no length attribute on this DTO, unlike the 50-character UDFs of the
    /// scrap entity.
    /// </summary>
    public string? UDF2 { get; set; }
    public string? UDF3 { get; set; }
    public string? UDF4 { get; set; }
    public string? UDF5 { get; set; }
    public string? UDF6 { get; set; }
    public string? UDF7 { get; set; }
    public string? UDF8 { get; set; }
    public string? UDF9 { get; set; }
    public string? UDF10 { get; set; }
    public string? UDF11 { get; set; }
    public string? UDF12 { get; set; }
    public string? UDF13 { get; set; }
    public string? UDF14 { get; set; }
    public string? UDF15 { get; set; }

    // ── Read-only audit ────────────────────────────────────────────────────
    public DateTime? CreatedTimestamp { get; set; }  // CREATED_AT 
    public string? CreatedUser { get; set; }         // CREATED_USER
    public DateTime? ModifiedTimestamp { get; set; } // UPDATED_AT 
    public string? ModifiedUser { get; set; }        // UPDATED_USER
}

/// <summary>Open production order line shown in the order picker.</summary>
public class TimeReceiptOperationDto
{
    /// <summary>
    /// All three position keys are required, so every picker entry must name a DocEntry,
    /// BELPOSITION and POSID.
    /// </summary>
    public required int DocEntry { get; set; }
    public required int LineNumber { get; set; }  // BELPOSITION
    public required int LineNumber2 { get; set; } // POSID
    public string? OrderName { get; set; }
    public string? CustomerName { get; set; }
    public string? ItemCode { get; set; }
    public string? ItemName { get; set; }
    public string? Activity { get; set; }
    public string? ResourceId { get; set; }
    public string? ResourceName { get; set; }
    public int? Barcode { get; set; }             // RGTNR
    /// <summary>Whether the operation position is already closed.</summary>
    public bool Closed { get; set; }
}

/// <summary>
/// Mirrors TimeReceiptScrapDB field for field, but ScrapId is required and Quantity is non-nullable
/// and defaults to 0.
/// </summary>
public class TimeReceiptScrapDto
{
    public int SystemNumber { get; set; }
    public required string ScrapId { get; set; }
    public decimal Quantity { get; set; }
    public decimal? ScrapPercent { get; set; }
    public string? ScrapReason { get; set; }
    public string? UDF1 { get; set; }
    public string? UDF2 { get; set; }
    public string? UDF3 { get; set; }
    public string? UDF4 { get; set; }
}

/// <summary>
/// Requirement, Available and Shortage are separate non-nullable decimals, so each defaults to 0
/// when a producer leaves it unset.
/// </summary>
public class TimeReceiptShortageDto
{
    public required string ItemCode { get; set; }
    public string? ItemName { get; set; }
    public string? WarehouseCode { get; set; }
    /// <summary>
    /// This class does not compute Shortage from Requirement and Available: with Requirement 10 and
    /// Available 4, Shortage reads 6 only if the producer sets it so.
    /// </summary>
    public decimal Requirement { get; set; }
    public decimal Available { get; set; }
    public decimal Shortage { get; set; }
    public string? WarehouseUnit { get; set; }
}
