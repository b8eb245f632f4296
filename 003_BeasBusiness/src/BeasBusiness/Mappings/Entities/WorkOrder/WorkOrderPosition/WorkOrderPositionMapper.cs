using BeasBusiness.Models.WorkOrder;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using System.Linq.Expressions;

namespace BeasBusiness.Mappings.Entities.WorkOrder.WorkOrderPosition
{
    /// <summary>
    /// Define los mapeos para convertir entre WorkOrderPositionDB y WorkOrderPositionDto
    /// </summary>
    internal static class WorkOrderPositionMapper
    {
        /// <summary>
        /// Mapea una entidad WorkOrderPositionDB a un objeto WorkOrderPositionDto
        /// </summary>
        public static readonly Expression<Func<WorkOrderPositionDB, WorkOrderPositionDto>> FromDbToDto =
            db => new WorkOrderPositionDto
            {
                DocEntry = db.DocEntry,
                LineNumber = db.LineNumber,
                Closed = db.Closed,
                BaseEntry = db.BaseEntry,
                BaseDocNum = db.BaseDocNum,
                BaseLine = db.BaseLine,
                BaseType = db.BaseType,
                ItemCode = db.ItemCode,
                ItemName = db.ItemName,
                Version = db.Version,
                ShortVariant = db.ShortVariant,
                DrawingNumber = db.DrawingNumber,
                StatusId = db.StatusId,
                StartDate = db.StartDate,
                EndDate = db.EndDate,
                DeliveryDate = db.DeliveryDate,
                PrintFlag = db.PrintFlag != null && db.PrintFlag.Trim() == "J" ? true : false,
                PrintDate = db.PrintDate,
                QuantityPlanned = db.QuantityPlanned,
                QuantityMade = db.QuantityMade,
                QuantityOrdered = db.QuantityOrdered,
                QuantityConsumption = db.QuantityConsumption,
                UnitOfMeasure = db.UnitOfMeasureCode,
                WarehouseCode = db.WarehouseCode,
                Barcode = db.Barcode,
                Project = db.Project,
                ProjectTaskUid = db.ProjectTaskUid,
                AdditionalText = db.AdditionalText,

                // Configuración
                Approved = db.Confirmed == 1,
                AllowChanges = db.CanModifyWo == 1,
                CapacityPlanning = db.StartCapacityPlanning == 1,
                MaterialPlanning = db.StartDisposition == 1,
                StartBooking = db.StartBooking == 1,
                StartTimeRequest = db.StartTimeRequest == 1,

                // Datos del artículo
                BatchId = db.BatchId,
                SortOrder = db.SortOrder,
                Stage = db.Stage,
                RawMaterialId = db.RawMaterialId,
                MatchCode = db.MatchCode,
                RevisionLevel = db.RevisionLevel,

                // Rutas
                RoutingId = db.RoutingId,
                StlItemCode = db.StlItemCode,
                Configuration = db.Configuration,
                VariantRoutingIndex = db.VariantRoutingIndex,
                StartStructureDate = db.StartStructureDate,

                // Tiempos
                StartDatePlanned = db.StartDatePlanned,
                LastMessage = db.IstZeit,

                // Campos de apoyo
                Complete = db.Complete,
                Din = db.Din,
                GroupCode = db.GroupCode,
                BranchId = db.BranchId,

                // Referencias a órdenes de venta
                SalesOrderLine = db.SalesOrderLine,

                // Campos adicionales
                StockUnitOfMeasure = db.StockUnitOfMeasureCode,
                QuantityWaste = db.QuantityWaste,
                UnitConversionFactor = db.UnitConversionFactor,
                ManualFinishedQty = db.ManualFinishedQty,

                // Datos de calidad
                QcInspectionPlanId = db.QcInspectionPlanId,
                SchemaId = db.SchemaId,
                SalesPrice = db.SalesPrice,

                // Datos contables
                AccountWip = db.AccountWip,
                AccountVariance = db.AccountVariance,
                StandardCostId = db.StandardCostId,

                // Opciones adicionales
                AlwaysBreakdownSubassemblies = db.AlwaysBreakdownSubassemblies == 1,
                PrecalculationId = db.PrecalculationId,
                Documents = db.Documents,

                // Datos de cierre
                ClosedDate = db.ClosedDate,
                ClosedUser = db.ClosedUser,

                // Campos UDF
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

                // Campos de auditoría
                CreatedTimestamp = db.CreatedTimestamp,
                CreatedUser = db.CreatedUser,
                ModifiedTimestamp = db.ModifiedTimestamp,
                ModifiedUser = db.ModifiedUser,

                // Propiedades de navegación para el encabezado (si están incluidas)
                WoDeliveryDate = db.Header.DeliveryDate,
                WoOrderDate = db.Header.OrderDate,
                WoStartDate = db.Header.StartDate,
                WoEndDate = db.Header.EndDate,
                WoClosed = db.Header.Closed,
                WoLocked = db.Header.Locked,
                WoSalesOrder = db.Header.SalesOrder,
                WoCustomerId = db.Header.CustomerId,
                WoCustomerName = db.Header.CustomerName,
                WoType = db.Header.Type,
                WoAdditionalText = db.Header.AdditionalText,
                WoProject = db.Header.Project,
                WoStatusId = db.Header.StatusId,
                WoPrintFlag = db.Header.PrintFlag != null && db.Header.PrintFlag.Trim() == "J" ? true : false,
                WoCollectiveOrder = db.Header.CollectiveOrder == 1
            };
    }
}
