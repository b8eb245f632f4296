namespace BeasBusiness.Models.Batch;

/// <summary>
/// Flat batch row for the browse list — one row per batch position in a bin
/// (the batch EXISTS in OBTN even at quantity 0) or per warehouse row when the
/// batch has no bin allocation. Carries the master-data columns the service
/// enriches and the quantity stack the detail dialog shows.
/// </summary>
public class BatchStockDto
{
    /// <summary>
    /// AbsEntry, WhsCode, BinCode, Rfid and ItemCode are required, so an empty bin or RFID must be
    /// filled with a value, not null, when the DTO is built.
    /// </summary>
    public required int AbsEntry { get; set; }

    public required string WhsCode { get; set; }

    /// <summary>Bin the batch resides in.</summary>
    public required string BinCode { get; set; }

    /// <summary>
    /// Required even though many batches carry no RFID; the builder has to supply a value.
    /// </summary>
    public required string Rfid { get; set; }

    public required string ItemCode { get; set; }


    // has the value or NULL.
    public string? ItemName { get; set; }

    /// <summary>Item revision; null when not known.</summary>
    public string? Version { get; set; }


    // non-nullable string in the database.
    // Note: internal batch designator (distribution number).
    public required string DistNumber { get; set; }

    /// <summary>
    /// Together with ItemCode and DistNumber this identifies the batch, matching the trace
    /// endpoint's route.
    /// </summary>
    public int SysNumber { get; set; }

    /// <summary>
    /// A row can exist with a quantity of 0, because the batch stays in OBTN after it is used up.
    /// </summary>
    public decimal Quantity { get; set; }

    public string? InventoryUoM { get; set; }

    /// <summary>
    /// Plain decimal, so an absent reservation shows as 0 rather than null.
    /// </summary>
    public decimal Reserved { get; set; }

    /// <summary>Batch status code (e.g. "0" normal, "1" withheld); null when unset.</summary>
    public string? Status { get; set; }

    /// <summary>Whether the batch was self-produced at the company.</summary>
    public bool SelfProduced { get; set; }

    public DateTime? InDate { get; set; }


    // Manufacturer / supplier serial reference from the manufacturer; null
    // when unset.
    public string? MnfSerial { get; set; }

    public string? LotNumber { get; set; }

    public DateTime? ExpDate { get; set; }

    public DateTime? MnfDate { get; set; }

    public DateTime? GrntStart { get; set; }

    public DateTime? GrntExp { get; set; }

    public string? Location { get; set; }

    public string? Notes { get; set; }


    /// <summary>
    /// MaterialGroup, RawMaterial, DinStandard and DrawingNumber are the enriched master-data
    /// columns; they are null when enrichment finds nothing.
    /// </summary>
    public string? MaterialGroup { get; set; }

    public string? RawMaterial { get; set; }

    public string? DinStandard { get; set; }

    public string? DrawingNumber { get; set; }
}
