/*
 * Read models for a cockpit view: resources with their work-order labels, work orders with their
 * progress entries, and material requirement headers and balance lines. ResourceDto and
 * CockpitWorkOrderDto each hold a nested total-and-list object that is excluded from Entity
 * Framework Core mapping. The flat total and result types carry keys that match their parent:
 * ResourceId matches ResourceDto.Id, and WoId with WoPosId matches CockpitWorkOrderDto.
 */
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations.Schema;

namespace BeasBusiness.Models.Cockpit;

public class ResourceDto
{
    public string Id { get; set; } = string.Empty;
    public string? Description { get; set; }
    public string Status { get; set; } = string.Empty;
    public string Capacity { get; set; } = string.Empty;
    /// <summary>
    /// NotMapped stops EF Core from treating this object as a column; it starts as an empty
    /// instance with Total 0, so it is not null unless reassigned.
    /// </summary>
    [NotMapped]
    public ResourceWOsDto WorkOrders { get; set; } = new();
}

public class ResourceWOsDto
{
    public int Total { get; set; }
    public List<string> Results { get; set; } = new();
}

/// <summary>
/// Flat count row keyed by a nullable ResourceId, so a row with no resource can be represented.
/// </summary>
public class ResourceWOsTotalDto
{
    public string? ResourceId { get; set; }
    public int Total { get; set; }
}

public class ResourceWOsResultDto
{
    public string? ResourceId { get; set; }
    public string OperationLabel { get; set; } = string.Empty;
}

public class CockpitWorkOrderDto
{
    public int WoId { get; set; }
    public int WoPosId { get; set; }
    public string ItemCode { get; set; } = string.Empty;
    public string? ItemName { get; set; }
    public DateTime? StartDate { get; set; }
    public DateTime? DeliveryDate { get; set; }
    public decimal QuantityPlanned { get; set; }
    public decimal QuantityMade { get; set; }
    public string? UnitOfMeasure { get; set; }
    /// <summary>
    /// Excluded from EF Core mapping like ResourceDto.WorkOrders; defaults to an empty progress
    /// object with Total 0.
    /// </summary>
    [NotMapped]
    public WorkOrderProgressDto ProductionProgress { get; set; } = new();
}

public class WorkOrderProgressDto
{
    public int Total { get; set; }
    public List<WorkOrderProgressResultDto> Results { get; set; } = new();
}

/// <summary>
/// Count row keyed by the WoId and WoPosId pair rather than by a single id.
/// </summary>
public class WorkOrderProgressTotalDto
{
    public int WoId { get; set; }
    public int WoPosId { get; set; }
    public int Total { get; set; }
}

/// <summary>
/// One progress entry; WoOperationId and ProgressionId narrow it below the WoId and WoPosId pair.
/// </summary>
public class WorkOrderProgressResultDto
{
    public int WoId { get; set; }
    public int WoPosId { get; set; }
    public int WoOperationId { get; set; }
    public int ProgressionId { get; set; }
}

public class MaterialRequirementsHeaderDto
{
    public int Id { get; set; }
    public DateTime CalculationDate { get; set; }
    public int Total { get; set; }
}

public class MaterialRequirementsDto
{
    public string ItemCode { get; set; } = string.Empty;
    public string? ItemName { get; set; }
    public decimal Balance { get; set; }
    public string? UnitOfMeasure { get; set; }
    public string? WarehouseId { get; set; }
    public string? Version { get; set; }
}
