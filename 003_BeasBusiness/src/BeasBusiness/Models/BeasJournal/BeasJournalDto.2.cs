namespace BeasBusiness.Models.BeasJournal;

/// <summary>
/// DTO used by the Web Client (and any other consumer that does not need the raw JSON blobs).
/// </summary>
public class BeasJournalDto
{
    /// <summary>
    /// Mirrors BeasJournalDB field for field, minus PROTOKOLL and PROTOKOLL_JSON.
    /// </summary>
    public int DocEntry { get; set; }
    public int? DocNum { get; set; }
    public string? Type { get; set; }
    public int? DocEntryRef { get; set; }
    public int? PositionId { get; set; }
    public int? PosId { get; set; }

    /// <summary>
    /// Raw BUCHNR_ID.
    /// </summary>
    public int? BookingNumber { get; set; }
    public int? TransactionId { get; set; }
    public DateTime? DocDate { get; set; }
    public string? CurrentUser { get; set; }

    public string? UserField1 { get; set; }
    public string? UserField2 { get; set; }
    public string? UserField3 { get; set; }
    public string? UserField4 { get; set; }
    public string? UserField5 { get; set; }
    public string? UserField6 { get; set; }
    public string? UserField7 { get; set; }
    public string? UserField8 { get; set; }
    public string? UserField9 { get; set; }

    public DateTime? CreatedTimestamp { get; set; }
    public string? CreatedUser { get; set; }
    public DateTime? ModifiedTimestamp { get; set; }
    public string? ModifiedUser { get; set; }
    public int? TransactionIdType { get; set; }

    /// <summary>
    /// Closing-calculation flag of the position's calculation header; null when unknown.
    /// </summary>
    public bool? ClosingCalculation { get; set; }

    /// <summary>
    /// Calculation schema ID of the position's calculation header; null when unknown.
    /// </summary>
    public string? CalculationSchema { get; set; }

    /// <summary>
    /// Warehouse name of the journal entry.
    /// </summary>
    public string? WarehouseName { get; set; }

    /// <summary>
    /// PROTOKOLL_JSON parsed into lines.
    /// </summary>
    public List<ProtokollLineDto> ProtokollLines { get; set; } = [];

    /// <summary>
    /// Protocol lines grouped into titled sections with named fields and rows.
    /// </summary>
    public List<ProtokollSectionDto> Sections { get; set; } = [];
}

/// <summary>
/// One titled section of the parsed PROTOKOLL_JSON.
/// </summary>
public class ProtokollSectionDto
{
    /// <summary>
    /// Section title.
    /// </summary>
    public string Title { get; set; } = string.Empty;

    /// <summary>
    /// Named single-value fields of the section.
    /// </summary>
    public Dictionary<string, string> Fields { get; set; } = [];

    /// <summary>
    /// Rows of the section.
    /// </summary>
    public List<ProtokollRowDto> Rows { get; set; } = [];
}

/// <summary>
/// One named row of a protocol section.
/// </summary>
public class ProtokollRowDto
{
    /// <summary>
    /// Row label; Values holds that row's cells in order, empty when none.
    /// </summary>
    public string Name { get; set; } = string.Empty;

    public List<string> Values { get; set; } = [];
}

/// <summary>
/// One line of the parsed PROTOKOLL_JSON.
/// </summary>
public class ProtokollLineDto
{
    /// <summary>
    /// Indentation level of the line.
    /// </summary>
    public int Level { get; set; }

    /// <summary>
    /// Block type of the line.
    /// </summary>
    public string Type { get; set; } = string.Empty;

    /// <summary>
    /// Field values of the line.
    /// </summary>
    public string[] Fields { get; set; } = [];
}
