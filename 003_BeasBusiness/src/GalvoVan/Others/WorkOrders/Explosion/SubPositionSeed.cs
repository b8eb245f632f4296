using BeasBusiness.Models.Item;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;

namespace BeasBusiness.Others.WorkOrders.Explosion;

// The constant data of one work-order sub position.
internal sealed record SubPositionSeed(
    WorkOrderPositionDB Top, int LineNumber, short Level, int ParentLineNumber,
    int ParentBomLineId, ItemDB Item, string ItemName, string DrawingNumber,
    string Version, string ShortVariant, int LotSizeId, decimal UnitFactor,
    decimal Quantity, decimal QuantityConsumption, decimal QuantityWaste,
    decimal QuantityOrdered, string FromWarehouse, string BomCode,
    string RoutingCode, string PlanningMethod, int? ProjectTaskUid);
