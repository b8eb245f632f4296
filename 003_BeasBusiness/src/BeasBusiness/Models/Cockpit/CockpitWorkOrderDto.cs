/*
 * Shapes work-order positions for the cockpit. Each row is keyed by WoId and WoPosId and carries
 * the item, dates, planned and made quantities and a progress block. WorkOrderProgressTotalDto and
 * WorkOrderProgressResultDto carry the same two keys, so their rows can be matched back to a
 * position to fill ProductionProgress.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace BeasBusiness.Models.Cockpit;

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
    /// NotMapped keeps Entity Framework from expecting a column here. The initializer starts it as
    /// an empty progress object, so reading it never yields null.
    /// </summary>
    [NotMapped]
    public WorkOrderProgressDto ProductionProgress { get; set; } = new WorkOrderProgressDto();
}

public class WorkOrderProgressDto
{
    public int Total { get; set; }
    public List<WorkOrderProgressResultDto> Results { get; set; } = [];
}

public class WorkOrderProgressTotalDto
{
    public int WoId { get; set; }
    public int WoPosId { get; set; }
    public int Total { get; set; }
}

public class WorkOrderProgressResultDto
{
    public int WoId { get; set; }
    public int WoPosId { get; set; }
    public int WoOperationId { get; set; }
    public int ProgressionId { get; set; }
}
