/*
 * Request bodies for posting a goods issue or a goods receipt to the Service Layer, serialized
 * with System.Text.Json. The header carries the date, references, comments, the U_beas_ origin
 * stamp fields and its lines. Each line names the item, quantity, warehouse and cost assignment,
 * the work-order link fields, and its batch, serial and bin allocation lists.
 */
using System.Text.Json.Serialization;

namespace BeasBusiness.Models.InventoryTransaction;

/// <summary>
/// Body of a Service Layer goods issue (InventoryGenExits) or goods receipt (InventoryGenEntries).
/// </summary>
public class SapInventoryDocumentDto : ISapBeasOriginStamp
{
    public string? DocDate { get; set; }
    public string? Reference2 { get; set; }
    public string? Comments { get; set; }
    /// <summary>
    /// Starts empty rather than null, so a new document always serializes a lines array.
    /// </summary>
    public List<SapInventoryDocumentLineDto> DocumentLines { get; set; } = new();
    public string? U_beas_version { get; set; }
    public string? U_beas_station { get; set; }
    public string? U_beas_type { get; set; }
    public string? U_beas_apporigin { get; set; }
    public string? U_beas_apporigin2 { get; set; }

    /// <summary>
    /// The header's user-defined fields, sent as fields of the document itself.
    /// </summary>
    [JsonExtensionData]
    public Dictionary<string, object>? UserFields { get; set; }
}

public class SapInventoryDocumentLineDto : ISapWorkOrderLink
{
    public int LineNum { get; set; }
    public string ItemCode { get; set; } = "";
    public string? ItemDescription { get; set; }
    public decimal Quantity { get; set; }
    public string? WarehouseCode { get; set; }
    public string? ProjectCode { get; set; }
    public string? CostingCode { get; set; }
    public decimal? Price { get; set; }
    public decimal? UnitPrice { get; set; }
    public string? FreeText { get; set; }
    public string? U_beas_ver { get; set; }
    /// <summary>
    /// Two sets of link fields are carried, with and without the beas_ prefix, and each field is
    /// nullable so either set can stay unset.
    /// </summary>
    public int? U_belnrid { get; set; }
    public int? U_belposid { get; set; }
    public int? U_posid { get; set; }
    public int? U_beas_belnrid { get; set; }
    public int? U_beas_belposid { get; set; }
    public int? U_beas_posid { get; set; }
    /// <summary>
    /// Like DocumentLines, the batch, serial and bin lists start empty, so a line with no
    /// allocations serializes empty arrays.
    /// </summary>
    public List<SapDocumentBatchNumberDto> BatchNumbers { get; set; } = new();
    public List<SapDocumentSerialNumberDto> SerialNumbers { get; set; } = new();
    public List<SapDocumentBinAllocationDto> DocumentLinesBinAllocations { get; set; } = new();
}
