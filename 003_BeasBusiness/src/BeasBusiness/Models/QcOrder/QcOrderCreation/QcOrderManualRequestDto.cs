/*
 * Input for creating one QC order by hand. Item and warehouse code are required; everything else
 * is optional.
 */
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.QcOrder.QcOrderCreation;

public class QcOrderManualRequestDto
{
    public required string ItemCode { get; set; }
    public required string WhsCode { get; set; }
    /// <summary>
    /// Quantity is not marked required and stays 0 when omitted.
    /// </summary>
    public decimal Quantity { get; set; }

    /// <summary>
    /// Length caps apply only when DataAnnotations validation runs.
    /// </summary>
    [StringLength(255)]
    public string? Description { get; set; }

    [StringLength(50)]
    public string? DrawingNumber { get; set; }

    public string? DistNumber { get; set; }
    public string? CardCode { get; set; }
    public string? InspectionOrder { get; set; }
    public string? Version { get; set; }

    public string? UDF1 { get; set; }
    public string? UDF2 { get; set; }
    public string? UDF3 { get; set; }
    public string? UDF4 { get; set; }
}
