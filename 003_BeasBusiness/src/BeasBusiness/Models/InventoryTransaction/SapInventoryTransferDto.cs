/*
 * Request body for posting a stock transfer to the Service Layer. It has header warehouses, the
 * origin stamp and extra user fields, and lines that can name their own source and target
 * warehouses. Its bin allocations state, for each end of a line, which bin moves how much.
 */
using System.Text.Json.Serialization;

namespace BeasBusiness.Models.InventoryTransaction;

/// <summary>
/// Body of a Service Layer stock transfer (StockTransfers).
/// </summary>
public class SapInventoryTransferDto : ISapBeasOriginStamp
{
    /// <summary>
    /// Non-null empty defaults, so a body always carries both warehouse properties even when the
    /// caller sets neither.
    /// </summary>
    public string FromWarehouse { get; set; } = "";
    public string ToWarehouse { get; set; } = "";
    public string? DocDate { get; set; }
    public string? Reference2 { get; set; }
    public string? Comments { get; set; }
    public List<SapInventoryTransferLineDto> StockTransferLines { get; set; } = new();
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

public class SapInventoryTransferLineDto : ISapWorkOrderLink
{
    public int LineNum { get; set; }
    public string ItemCode { get; set; } = "";
    public string? ItemDescription { get; set; }
    public decimal Quantity { get; set; }
    public string? FromWarehouseCode { get; set; }
    public string? WarehouseCode { get; set; }
    public string? ProjectCode { get; set; }
    /// <summary>
    /// Transfer lines take a DistributionRule where the issue and receipt lines take a CostingCode.
    /// </summary>
    public string? DistributionRule { get; set; }
    public string? FreeText { get; set; }
    public string? U_beas_ver { get; set; }
    public int? U_belnrid { get; set; }
    public int? U_belposid { get; set; }
    public int? U_posid { get; set; }
    public int? U_beas_belnrid { get; set; }
    public int? U_beas_belposid { get; set; }
    public int? U_beas_posid { get; set; }
    public List<SapDocumentBatchNumberDto> BatchNumbers { get; set; } = new();
    public List<SapDocumentSerialNumberDto> SerialNumbers { get; set; } = new();
    /// <summary>
    /// Uses SapTransferBinAllocationDto, which records which side of the line each allocation
    /// belongs to.
    /// </summary>
    public List<SapTransferBinAllocationDto> StockTransferLinesBinAllocations { get; set; } = new();
}

/// <summary>
/// One end of a transfer line: BinActionType is "batFromWarehouse" or "batToWarehouse".
/// </summary>
public class SapTransferBinAllocationDto
{
    public int BinAbsEntry { get; set; }
    public string BinActionType { get; set; } = "";
    public decimal Quantity { get; set; }
    /// <summary>
    /// BaseLineNumber ties the allocation to the transfer line with that LineNum; a line moved
    /// between two bins needs one entry for each side.
    /// </summary>
    public int BaseLineNumber { get; set; }
    public int SerialAndBatchNumbersBaseLine { get; set; }
}
