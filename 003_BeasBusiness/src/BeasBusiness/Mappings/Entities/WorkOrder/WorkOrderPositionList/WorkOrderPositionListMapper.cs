/*
 * Projects a work-order position row, its header and its routing statuses into a list DTO, as an
 * expression tree that a LINQ provider can turn into a query. Status text, the delay and
 * start-today flags, the progress percentage and per-operation codes are all computed inside the
 * projection.
 */
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Models.WorkOrder.WorkOrderPositionList;
using System.Linq.Expressions;

namespace BeasBusiness.Mappings.Entities.WorkOrder.WorkOrderPositionList;

internal static class WorkOrderPositionListMapper
{
    /// <summary>
    /// Closed takes precedence over QuantityMade for Status. A delivery date equal to today is not
    /// delayed. Progress counts rows with Closed above zero and uses integer division, so 2 of 3
    /// gives 66. Progression codes cover only "master" rows ordered by LineNumber2, at most 10:
    /// InWork 2 with Closed 1 gives 3, InWork 1 with Closed 0 gives 2, InWork 2 with Closed 0 gives
    /// 1, and anything else gives 0. Without a header, the customer fields and WoDeliveryDate are
    /// null.
    /// </summary>
    public static readonly Expression<Func<WorkOrderPositionDB, WorkOrderPositionListDto>> FromDbToDto = db => new()
    {
        DocEntry = db.DocEntry,
        LineNumber = db.LineNumber,
        ItemCode = db.ItemCode,
        ItemName = db.ItemName,

        StatusId = db.StatusId,

        QuantityPlanned = db.QuantityPlanned,
        QuantityMade = db.QuantityMade,
        UnitOfMeasure = db.UnitOfMeasureCode,

        StartDate = db.StartDate,
        DeliveryDate = db.DeliveryDate,

        WarehouseCode = db.WarehouseCode,
        Project = db.Project,

        Closed = db.Closed,
        Status = db.Closed ? "Closed" : (db.QuantityMade > 0 ? "In Work" : "Open"),

        CustomerId = db.Header != null ? db.Header.CustomerId : null,
        CustomerName = db.Header != null ? db.Header.CustomerName : null,
        WoDeliveryDate = db.Header != null ? db.Header.DeliveryDate : null,

        UDF1 = db.UDF1,
        UDF2 = db.UDF2,
        UDF3 = db.UDF3,
        UDF4 = db.UDF4,
        UDF5 = db.UDF5,
        UDF6 = db.UDF6,
        UDF7 = db.UDF7,
        UDF8 = db.UDF8,
        UDF9 = db.UDF9,
        UDF10 = db.UDF10,
        UDF11 = db.UDF11,
        UDF12 = db.UDF12,
        UDF13 = db.UDF13,
        UDF14 = db.UDF14,
        UDF15 = db.UDF15,

        IsDelayed = db.Closed == false
            && db.DeliveryDate.HasValue
            && db.DeliveryDate.Value.Date < DateTime.Today,

        IsStartingToday = db.StartDate.HasValue
            && db.StartDate.Value.Date == DateTime.Today,

        OperationProgressPercent = db.RoutingStatuses.Count() > 0
            ? db.RoutingStatuses.Count(r => r.Closed > 0) * 100 / db.RoutingStatuses.Count()
            : 0,

        OperationProgressions = db.RoutingStatuses
            .Where(r => r.PositionType == "master")
            .OrderBy(r => r.LineNumber2)
            .Select(r => r.InWork == 2 && r.Closed == 1 ? 3 :
                         (r.InWork == 1 &&
                          r.Closed == 0) ? 2 :
                         (r.InWork == 2 && r.Closed == 0) ? 1 : 0)
            .Take(10)
            .ToList()
    };
}
