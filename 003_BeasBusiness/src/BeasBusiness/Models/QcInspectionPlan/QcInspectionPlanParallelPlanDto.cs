/*
 * Carries the parallel-plan link data field for field, mirroring QcInspectionPlanParallelPlanDB
 * with the same thirteen properties and names. The four required key values must be set in every
 * object initializer.
 */
using System.ComponentModel.DataAnnotations;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.QcInspectionPlan;

/// <summary>
/// DTO for parallel inspection plan association data (BEAS_QSARTIKELSUB).
/// </summary>
public class QcInspectionPlanParallelPlanDto
{
    public required string ItemCode { get; set; }
    public required string CustomerId { get; set; }
    /// <summary>
    /// SubItemCode and SubCustomerId identify the linked plan. Together with the parent pair they
    /// form the full key.
    /// </summary>
    public required string SubItemCode { get; set; }
    public required string SubCustomerId { get; set; }
    public string? Description { get; set; }
    public DateTime? FromDate { get; set; }
    public DateTime? ToDate { get; set; }
    public string? CardCode { get; set; }
    public string? RuleId { get; set; }
    public DateTime? CreatedTimestamp { get; set; }
    public string? CreatedUser { get; set; }
    public DateTime? ModifiedTimestamp { get; set; }
    public string? ModifiedUser { get; set; }
}
