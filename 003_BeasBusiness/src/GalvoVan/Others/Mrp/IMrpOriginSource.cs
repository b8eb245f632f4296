namespace BeasBusiness.Others.Mrp;

/// <summary>
/// Read-only lookup into the origin lines and documents an MRP origin chain points back to --
/// the work order and the purchase order a position was raised against.
/// </summary>
internal interface IMrpOriginSource
{
  /// <summary>
  /// Work orders are looked up by (workOrder, position), purchase orders by (docEntry, lineNum). A
  /// null result means no matching origin line.
  /// </summary>
  Task<MrpOriginLine?> LineAsync(int id, CancellationToken cancellationToken);
  Task<IReadOnlyList<MrpOriginLine>> DescendantsAsync(int id, CancellationToken cancellationToken);
  Task<int?> WorkOrderLineIdAsync(int workOrder, int position, CancellationToken cancellationToken);
  Task<int?> PurchaseLineIdAsync(int docEntry, int lineNum, CancellationToken cancellationToken);
  Task<MrpOriginDocument?> WorkOrderAsync(int workOrder, int position, CancellationToken cancellationToken);
  Task<MrpOriginDocument?> PurchaseOrderAsync(int docEntry, int lineNum, CancellationToken cancellationToken);
}
