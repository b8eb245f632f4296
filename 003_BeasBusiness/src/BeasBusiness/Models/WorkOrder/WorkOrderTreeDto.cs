/*
 * Defines the request and response shapes for the work order tree: a paged search that returns
 * rows with a total count, plus per-line material and operation status flags. A new search request
 * defaults to Skip 0 and Top 50, which asks for the first 50 rows. TotalCount is kept apart from
 * Rows so a caller can tell how many matches exist beyond the current page.
 */
using System.ComponentModel.DataAnnotations;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;

namespace BeasBusiness.Models.WorkOrder;

/// <summary>Material status of one work order line in the work order tree.</summary>
public class WorkOrderTreeMaterialStatusDto
{
    public int DocEntry { get; set; }

    public int LineNumber { get; set; }

    public int BomLineId { get; set; }

    public bool Backflush { get; set; }

    public string? AlternativeMaterial { get; set; }
}

/// <summary>
/// Identifies one work order line by document entry and line number, the same pair carried by
/// WorkOrderTreeMaterialStatusDto.
/// </summary>
public class WorkOrderTreeMaterialStatusRequest
{
    public int DocEntry { get; set; }
    public int LineNumber { get; set; }
}

/// <summary>Status flags of one work order operation, per document and line.</summary>
public class WorkOrderTreePositionStatusDto
{
    public int DocEntry { get; set; }
    public int LineNumber { get; set; }

    public bool ItemInactive { get; set; }

    public bool CapacityPlanningPending { get; set; }

    public bool MaterialPlanningPending { get; set; }

    public bool StartBookingPending { get; set; }

    public bool StartTimeRequestPending { get; set; }

    public decimal? ScrapQuantity { get; set; }

    public bool Printed { get; set; }

    public bool HasTimeReceipts { get; set; }

    public bool HasOpenTimeReceipt { get; set; }

    public bool HasIssues { get; set; }

    public bool HasReceipts { get; set; }
}

public class WorkOrderTreeSearchRequest
{
    public int Skip { get; set; } = 0;
    public int Top { get; set; } = 50;
    public string? SearchTerm { get; set; }

    /// <summary>
    /// Nullable, so a request can leave the closed state unset as well as give true or false.
    /// </summary>
    public bool? Closed { get; set; }

    /// <summary>
    /// Nullable, so an absent list stays distinct from an empty one.
    /// </summary>
    public List<int>? DocEntries { get; set; }
}

public class WorkOrderTreeRowDto
{
    public int DocEntry { get; set; }
    public bool Closed { get; set; }
    public bool Locked { get; set; }
    public bool FlagError { get; set; }
    public bool ApsStatus { get; set; }
    public string? PicturBitmap { get; set; }
    public string? SalesOrder { get; set; }
    public DateTime? OrderDate { get; set; }
    public string? Project { get; set; }
    public string? CustomerId { get; set; }
    public string? CustomerName { get; set; }
    public string? Item { get; set; }
    public string? ItemName { get; set; }
    public string? Type { get; set; }
    public DateTime? StartDate { get; set; }
    public DateTime? EndDate { get; set; }
    public DateTime? DeliveryDate { get; set; }
}

public class WorkOrderTreeSearchResult
{
    public int TotalCount { get; set; }
    /// <summary>
    /// Rows starts as an empty list, so a result with no matches still has a non-null list to
    /// enumerate.
    /// </summary>
    public List<WorkOrderTreeRowDto> Rows { get; set; } = new();
}
