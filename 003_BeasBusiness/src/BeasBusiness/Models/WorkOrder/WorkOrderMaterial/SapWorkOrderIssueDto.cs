namespace BeasBusiness.Models.WorkOrder.WorkOrderMaterial;

/// <summary>
/// Request body for posting material issues (Warenausgang) to SAP Business One via the service layer.
/// Contains the lines of the material issue document to be created in SAP.
/// </summary>
public class SapWorkOrderIssueDto
{
    /// <summary>
    /// Date of the issue document in DD.MM.YYYY format.
    /// </summary>
    public string? DocDate { get; set; }
    
    /// <summary>
    /// Free-text comments for the issue document.
    /// </summary>
    public string? Comments { get; set; }
    
    /// <summary>
    /// List of material issue lines to be posted to SAP.
    /// </summary>
    public List<SapWorkOrderIssueLineDto> DocumentLines { get; set; } = [];
}

/// <summary>
/// Represents a single material issue line for SAP service layer.
/// </summary>
public class SapWorkOrderIssueLineDto
{
    /// <summary>
    /// SAP item code (external item ID + item no from sheet layout).
    /// </summary>
    public string ItemCode { get; set; } = "";
    
    /// <summary>
    /// Quantity issued.
    /// </summary>
    public decimal Quantity { get; set; }
    
    /// <summary>
    /// SAP warehouse code from sheet layout.
    /// </summary>
    public string WarehouseCode { get; set; } = "";
    
    /// <summary>
    /// SAP project code.
    /// </summary>
    public string? ProjectCode { get; set; }
    
    /// <summary>
    /// SAP cost center code.
    /// </summary>
    public string? CostingCode { get; set; }
    
    /// <summary>
    /// Production order header reference (U_beas_belnrid equivalent for issue):
    /// DocEntry of the source document (Production Order, typically).
    /// </summary>
    public int U_belnrid { get; set; }
    
    /// <summary>
    /// Production order line reference (U_beas_belposid equivalent for issue):
    /// LineNumber of the source document (Production Order, typically).
    /// </summary>
    public int U_belposid { get; set; }
    
    /// <summary>
    /// Production line position ID (U_beas_posid).
    /// </summary>
    public int U_posid { get; set; }
}
