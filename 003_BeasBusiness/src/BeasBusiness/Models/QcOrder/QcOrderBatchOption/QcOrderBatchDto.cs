/*
 * Holds one batch record. The entry key, item code and distribution number must be set when an
 * instance is created. Version, status, attributes, dates, notes and location are optional.
 */
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.QcOrder.QcOrderBatchOption;

public class QcOrderBatchDto
{
    public required int AbsEntry { get; set; }
    public required string ItemCode { get; set; }
    public string? ItemName { get; set; }
    public required string DistNumber { get; set; }

    /// <summary>
    /// StringLength caps the length only when DataAnnotations validation runs. Nothing here checks
    /// it on assignment.
    /// </summary>
    [StringLength(20)]
    public string? Version { get; set; }

    public string? Status { get; set; }

    [StringLength(36)]
    public string? Attribute1 { get; set; }

    [StringLength(36)]
    public string? Attribute2 { get; set; }

    public DateTime? AdmissionDate { get; set; }
    public DateTime? ManufacturingDate { get; set; }
    public DateTime? ExpirationDate { get; set; }
    public string? Notes { get; set; }
    public string? Location { get; set; }

    public bool SelfProduced { get; set; }
}
