/*
 * Holds what is captured for one new managed batch. The BatchNumber text starts empty, two flags
 * mark it as new or serial, and there are attributes, status, location, notes, version and
 * nullable dates.
 */
namespace BeasBusiness.Models.InventoryTransaction;

/// <summary>
/// OBTN fields the screen captures for a new managed batch.
/// </summary>
public class InventoryTransactionBatchDetailsDto
{
    /// <summary>OBTN.DistNumber.</summary>
    public string BatchNumber { get; set; } = "";
    public bool IsNew { get; set; }
    public bool IsSerial { get; set; }
    public string Attribute1 { get; set; }
    public string Attribute2 { get; set; }
    public string Status { get; set; }
    public DateTime? AdmissionDate { get; set; }
    public DateTime? ManufacturingDate { get; set; }
    /// <summary>
    /// Both an explicit expiry date and a day count with a rule can be held, and this type requires
    /// neither.
    /// </summary>
    public DateTime? ExpirationDate { get; set; }
    public int? ExpirationDays { get; set; }
    public string ExpirationRule { get; set; }
    public string Location { get; set; }
    public string Notes { get; set; }
    public string Version { get; set; }
}
