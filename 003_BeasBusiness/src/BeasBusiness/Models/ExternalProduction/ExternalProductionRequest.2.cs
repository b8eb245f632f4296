/*
 * Carries the filters for an external-production list: work order (single or multi-select),
 * position, operation, supplier and shortage, plus one-based paging and sort. Normalize pulls Page
 * and PageSize into range.
 */
using BeasBusiness.Others.Shared;

namespace BeasBusiness.Models.ExternalProduction;

public class ExternalProductionRequest
{
  public int? WorkOrderId { get; set; }

  /// <summary>Additive multi-select of work order ids.</summary>
  public List<int>? WorkOrderIds { get; set; }

  public int? WorkOrderPositionId { get; set; }

  public int? OperationId { get; set; }

  public string? SupplierCode { get; set; }

  public bool OnlyShortage { get; set; }

  public int Page { get; set; } = 1;

  public int PageSize { get; set; } = 50;

  /// <summary>
  /// Write-only alias for PageSize, with no check until Normalize runs. For example, MaxToShow =
  /// 1000 ends as 500, and 0 ends as 50.
  /// </summary>
  public int MaxToShow { set => PageSize = value; }

  public List<GridSort>? Sort { get; set; }

  /// <summary>Clamps <see cref="Page"/> / <see cref="PageSize"/> into their valid ranges.</summary>
  public void Normalize()
  {
    if (Page < 1) Page = 1;
    if (PageSize < 1) PageSize = 50;
    if (PageSize > 500) PageSize = 500;
  }
}
