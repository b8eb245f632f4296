namespace BeasBusiness.Models.BeasJournal;

/// <summary>
/// Transfer model for a BEAS_JOURNAL change journal entry.
///
/// BEAS_JOURNAL is always written by the BEAS DI-Server (the WPF Client runs
/// on it), never by the Web Client — it is strictly read-only here.
/// </summary>
public class BeasJournalDto
{
    /// <summary>Unique journal entry identifier.</summary>
    public int DocEntry { get; set; }

    /// <summary>Document number.</summary>
    public int? DocNum { get; set; }

    /// <summary>
    /// Object type: "WO" = work order, "TR" = time receipt, "QC" = qc order,
    /// "QR" = quality-related issue, "OJ" = material issue journal,
    /// "OI" = goods receipt / issue journal, "OC" = wo cost,
    /// "TL" = time record.
    /// </summary>
    public string? Type { get; set; }

    /// <summary>
    /// DocEntry of the referenced work order (U_beas_work)
    /// or time receipt (U_beas_timereceipt).
    /// </summary>
    public int? DocEntryRef { get; set; }

    /// <summary>Work order production order position.</summary>
    public int? PositionId { get; set; }

    /// <summary>
    /// Time receipt line id, or DocEntry of the resource journal entry.
    /// Not unique!
    /// </summary>
    public int? PosId { get; set; }

    /// <summary>Document number used in the BEAS document registry.</summary>
    public int? BookingNumber { get; set; }

    /// <summary>
    /// SAP transaction global instance id (OJDT.TransId)
    /// or SAP material document number (OIGN.DocEntry).
    /// </summary>
    public int? TransactionId { get; set; }

    /// <summary>Document date.</summary>
    public DateTime? DocDate { get; set; }

    /// <summary>Station that recorded the change.</summary>
    public string? CurrentUser { get; set; }

    /// <summary>Raw worker id.</summary>
    public string? UserField1 { get; set; }

    /// <summary>Raw station id.</summary>
    public string? UserField2 { get; set; }

    /// <summary>"Buchungstyp" — how the journal entry came into being — or a status.</summary>
    public string? UserField3 { get; set; }

    /// <summary>Seems to be unused, but can hold a customer-specific value.</summary>
    public string? UserField4 { get; set; }

    /// <summary>Seems to be unused, but can hold a customer-specific value.</summary>
    public string? UserField5 { get; set; }

    /// <summary>Seems to be unused, but can hold a customer-specific value.</summary>
    public string? UserField6 { get; set; }

    /// <summary>Seems to be unused, but can hold a customer-specific value.</summary>
    public string? UserField7 { get; set; }

    /// <summary>Defines the operation for BAPI calls.</summary>
    public string? UserField8 { get; set; }

    /// <summary>Error id when called by BAPI.</summary>
    public string? UserField9 { get; set; }

    /// <summary>Creation timestamp.</summary>
    public DateTime? CreatedTimestamp { get; set; }

    /// <summary>Creating worker id.</summary>
    public string? CreatedUser { get; set; }

    /// <summary>Last change timestamp.</summary>
    public DateTime? ModifiedTimestamp { get; set; }

    /// <summary>Modifying worker id.</summary>
    public string? ModifiedUser { get; set; }

    /// <summary>
    /// 0 = OJENTRY.BTransId, 1 = BEAS_OSTK.OIPFDocEntry.
    /// Optionally used to work with OIGN.
    /// </summary>
    public int? TransactionIdType { get; set; }

    /// <summary>Closing-calculation flag of the referenced document; null when unknown.</summary>
    public bool? ClosingCalculation { get; set; }

    /// <summary>Calculation schema of the referenced document.</summary>
    public string? CalculationSchema { get; set; }

    /// <summary>Warehouse name for display.</summary>
    public string? WarehouseName { get; set; }

    /// <summary>
    /// The human readable protocol (BEAS_JOURNAL.PROTOKOLL): lines carrying a
    /// language code and a value. The code is resolved through the translation
    /// layer — "this.debitadjust=:NEWDOCENTRY | 5000000" renders as the
    /// debit-price adjustment journal entry. Exposed as provided.
    /// "DocEntry" is always part of it.
    /// </summary>
    /// <remarks>
    /// Retained as a flat list of (level, type, fields). The structured
    /// <see cref="Sections"/> view presents the same content as a keyed tree.
    /// </remarks>
    public List<ProtokollLineDto> ProtokollLines { get; set; } = [];

    /// <summary>
    /// The same protocol as a navigable, translated tree.
    /// Navigate <c>Sections</c> by key; the repeated rows under
    /// "wo.opdetail-table" carry only the fields that differ from the first
    /// task, each under its own language-coded name.
    /// </summary>
    public List<ProtokollSectionDto> Sections { get; set; } = [];
}

/// <summary>One protocol line: a marker type plus its embedded values.</summary>
public class ProtokollLineDto
{
    /// <summary>Nesting depth; 0 for push-level markers and plain lines.</summary>
    public int Level { get; set; }

    /// <summary>Structural marker: push-level, subsection, leaf row or plain.</summary>
    public string Type { get; set; } = string.Empty;

    /// <summary>The positional values embedded in the line; empty for structural markers.</summary>
    public string[] Fields { get; set; } = [];
}

/// <summary>One named section of the protocol, in document order.</summary>
public class ProtokollSectionDto
{
    /// <summary>
    /// Language-coded section name, e.g. "lbl:pushentry" (level 0, the push
    /// task), "wo.opdetail-section" (a work order operation),
    /// "tr.wo-section" (a work order within a time receipt) or
    /// "res.opdetail-section" (a work order on a machine/resource).
    /// </summary>
    public string Title { get; set; } = string.Empty;

    /// <summary>Leaf rows recorded before the first subsection, in order.</summary>
    public Dictionary<string, string> Fields { get; set; } = [];

    /// <summary>Subsections, in document order. Repeated names are preserved as separate entries.</summary>
    public List<ProtokollRowDto> Rows { get; set; } = [];
}

/// <summary>One recorded task: its leaf fields in order, every name language-coded.</summary>
public class ProtokollRowDto
{
    /// <summary>Language-coded row name, e.g. "wo.opdetail-name", "tr.opdetail-start".</summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>The leaf fields of this task, in the order written.</summary>
    public List<string> Values { get; set; } = [];
}

/// <summary>
/// An item's documented price over time, drawn from the change journals.
///
/// BEAS records every price it sets for an item — issues onto a work order
/// and a material output — in BEAS_JOURNAL (module OJ). Reading those rows is
/// the price history: it agrees with the journal-entry postings and, for an
/// item written in BEAS itself, is the only record at all — since the item
/// master row, OITM.LastPurPrc, only ever holds the last SAP purchase for
/// output items. Purchase receipts are NOT on this line: GRPO lines are
/// written by the item master's AddAllMAterialToJournal switch, never into
/// BEAS_JOURNAL.
/// </summary>
public class BeasJournalPriceHistoryDto
{
    /// <summary>Item number, exactly as recorded (U_beas_item).</summary>
    public string? ItemCode { get; set; }

    /// <summary>Item description, for display when known else null.</summary>
    public string? ItemName { get; set; }

    /// <summary>Unit of measure the prices are quoted per, when known.</summary>
    public string? Uom { get; set; }

    /// <summary>Priced journal lines for the item, oldest first.</summary>
    public List<PricePointDto> Points { get; set; } = [];
}

/// <summary>One priced journal entry: the date, the price, and the quantity it was set for.</summary>
public class PricePointDto
{
    /// <summary>Document date of the journal entry, null when not recorded.</summary>
    public DateTime? Date { get; set; }

    /// <summary>Unit price recorded for the item (principal unit of measure).</summary>
    public decimal Price { get; set; }

    /// <summary>Quantity the price applies to.</summary>
    public decimal Quantity { get; set; }

    /// <summary>True for the latest journal row — the effective price.</summary>
    public bool IsCurrent { get; set; }

    /// <summary>Journal entry that set the price, for drill-down.</summary>
    public int? JournalDocEntry { get; set; }
}
