namespace BeasBusiness.Models.ProductionType;

/// <summary>
/// Flat copy of ProductionTypeDB with the same property names and types; nothing here enforces the
/// column lengths, so a value longer than the source column is only caught if validated elsewhere.
/// </summary>
public class ProductionTypeDto
{
    /// <summary>BEAS_FTTYP stores the code in FTTYP, a varchar(20).</summary>
    public required string Code { get; set; }

    /// <summary>BEAS_FTTYP stores the description in DESCRIPTION_ID, a varchar(100).</summary>
    public required string Description { get; set; }

    /// <summary>Production-type calculation flag; a source int column, so any integer is accepted.</summary>
    public int? TimeCalculate { get; set; }

    /// <summary>Whether the production type is locked; a source int column, so any integer is accepted.</summary>
    public int? Locked { get; set; }

    /// <summary>Whether the production type carries overhead costs; a source int column, so any integer is accepted.</summary>
    public int? OverheadCosts { get; set; }

    /// <summary>WIP-difference flag; a source int column, so any integer is accepted.</summary>
    public int? WipDiff { get; set; }

    /// <summary>Planning order; a source int column, so any integer is accepted.</summary>
    public int? PlanningOrder { get; set; }

    /// <summary>Client-specific bitmap-filename string; passed through untouched.</summary>
    public string? BitmapClose { get; set; }

    /// <summary>Client-specific bitmap-filename string; passed through untouched.</summary>
    public string? BitmapLock { get; set; }

    /// <summary>Client-specific display colour code; passed through untouched.</summary>
    public int? ColorNumber { get; set; }

    /// <summary>Whether the production type is invisible.</summary>
    public int? Invisible { get; set; }

    /// <summary>Whether the type can be edited within a work order.</summary>
    public int? EditInWorkOrder { get; set; }

    /// <summary>Project ordering flag.</summary>
    public int? ProjectOrder { get; set; }

    /// <summary>
    /// Scrap valuation to use when posting in. The source column is a free-form varchar(2),
    /// so any two-character value is accepted to match the client's own convention.
    /// </summary>
    public string? ProductionValuation { get; set; }

    /// <summary>
    /// Second scrap valuation; same free-form convention as ProductionValuation.
    /// </summary>
    public string? ProductionValuation2 { get; set; }

    /// <summary>
    /// Price-source method for postings. The source column is free text, so any value is
    /// accepted to match the client's own convention.
    /// </summary>
    public string? PostingPriceMethod { get; set; }

    /// <summary>Whether the work order's component tree is fully expanded; a source int column, so any integer is accepted.</summary>
    public int? ExpandAll { get; set; }

    /// <summary>Whether the type is posted in at price; a source int column, so any integer is accepted.</summary>
    public int? PostInPrice { get; set; }

    /// <summary>Whether batches are posted in manually; a source int column, so any integer is accepted.</summary>
    public int? PostInBatchManually { get; set; }

    /// <summary>
    /// Production posting type. The source column is free text, so any value is accepted
    /// to match the client's own convention.
    /// </summary>
    public string? ProductionPostingType { get; set; }

    /// <summary>BEAS_FTTYP stores this in UDF1, a varchar(100).</summary>
    public string? UDF1 { get; set; }

    /// <summary>BEAS_FTTYP stores this in UDF2, a varchar(100).</summary>
    public string? UDF2 { get; set; }

    /// <summary>BEAS_FTTYP stores this in UDF3, a varchar(100).</summary>
    public string? UDF3 { get; set; }

    /// <summary>BEAS_FTTYP stores this in UDF4, a varchar(100).</summary>
    public string? UDF4 { get; set; }

    /// <summary>
    /// Whether this production type may start a new work order against a locked version;
    /// a source int column, so any integer is accepted.
    /// </summary>
    public int? CanCreateForLockedVersion { get; set; }

    /// <summary>BEAS_FTTYP stores this in ERFTSTAMP.</summary>
    public DateTime? CreatedTimestamp { get; set; }

    /// <summary>BEAS_FTTYP stores this in ERFUSER, a varchar(25).</summary>
    public string? CreatedUser { get; set; }

    /// <summary>BEAS_FTTYP stores this in ANDTSTAMP.</summary>
    public DateTime? ModifiedTimestamp { get; set; }

    /// <summary>BEAS_FTTYP stores this in ANDUSER, a varchar(25).</summary>
    public string? ModifiedUser { get; set; }
}
