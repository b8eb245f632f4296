namespace BeasBusiness.Models.BeasJournal;

/// <summary>
/// Price history for one material.
/// </summary>
public class BeasJournalPriceHistoryDto
{
    public string? ItemCode { get; set; }

    public string? ItemName { get; set; }

    public string? Uom { get; set; }

    /// <summary>
    /// Price points.
    /// </summary>
    public List<PricePointDto> Points { get; set; } = [];
}

/// <summary>
/// One point in a material's price history; revisions carry a journal date, the current position
/// does not.
/// </summary>
public class PricePointDto
{
    /// <summary>
    /// Journal date of the revision; null = the current position.
    /// </summary>
    public DateTime? Date { get; set; }

    /// <summary>
    /// Price and Quantity are non-nullable, so a missing source value arrives as zero.
    /// </summary>
    public decimal Price { get; set; }

    public decimal Quantity { get; set; }

    /// <summary>
    /// The current position's price/quantity.
    /// </summary>
    public bool IsCurrent { get; set; }

    /// <summary>
    /// The journal revision providing this point.
    /// </summary>
    public int? JournalDocEntry { get; set; }
}
