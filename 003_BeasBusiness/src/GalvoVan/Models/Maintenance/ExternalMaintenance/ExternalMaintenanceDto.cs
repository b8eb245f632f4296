/*
 * Declares a flat, mutable shape for one maintenance record: an integer MaintenanceNumber and a
 * Block flag, which are the only non-nullable values, plus nullable text, number and date
 * properties with no behaviour of their own.
 */
namespace BeasBusiness.Models.Maintenance.ExternalMaintenance;

/// <summary>
/// A maintenance object (BEAS maintenance master) as the external maintenances resource shows it,
/// keyed by MaintenanceNumber. Written from its callers (ExternalMaintenanceMapper, ExternalMaintenancesService,
/// the controllers and the OData model). Block is true only when the stored flag is 1.
/// </summary>
public class ExternalMaintenanceDto
{
    /// <summary>
    /// A non-nullable int, so a record built without setting it carries 0 rather than null.
    /// </summary>
    public int MaintenanceNumber { get; set; }
    public string? MaintenanceId { get; set; }
    public string? Description { get; set; }
    public string? Remarks { get; set; }
    public string? Status { get; set; }
    public string? BaseObjectType { get; set; }
    public string? BaseObjectId { get; set; }
    public int? BaseDocEntry { get; set; }
    public int? BaseLineNum { get; set; }
    public int? BaseLineNum2 { get; set; }
    public string? BaseDocumentType { get; set; }
    public int? EquipmentId { get; set; }
    public string? ItemCode { get; set; }
    public string? ItemName { get; set; }
    public string? SerialNumber { get; set; }
    public string? CustomerReference { get; set; }
    public string? Classification { get; set; }
    public string? DrawingNumber { get; set; }
    public string? CardCode { get; set; }
    public string? ContactPerson { get; set; }
    public string? SupplierCardCode { get; set; }
    public string? SupplierInformation { get; set; }
    public string? LocationAddress { get; set; }
    public string? LocationContactPerson { get; set; }
    public string? LocationPhone { get; set; }
    public int? ColorId { get; set; }
    public string? BitmapName { get; set; }
    /// <summary>
    /// A plain bool with no null state, so an unset value reads as false and cannot be told apart
    /// from an explicit false.
    /// </summary>
    public bool Block { get; set; }
    public string? BlockReason { get; set; }
    public string? BlockedBy { get; set; }
    public DateTime? BlockDate { get; set; }
    public int? Counter { get; set; }
    public DateTime? CounterDate { get; set; }
    /// <summary>
    /// UDF1 to UDF15 are fifteen free nullable text slots with no typing or validation here; any
    /// meaning comes from whoever fills them.
    /// </summary>
    public string? UDF1 { get; set; }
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
    /// <summary>
    /// The audit pair below (timestamp plus user, for creation and for the last change) is
    /// nullable, so an object built in memory may have none of them set.
    /// </summary>
    public DateTime? CreatedTimestamp { get; set; }
    public string? CreatedUser { get; set; }
    public DateTime? ModifiedTimestamp { get; set; }
    public string? ModifiedUser { get; set; }
}
