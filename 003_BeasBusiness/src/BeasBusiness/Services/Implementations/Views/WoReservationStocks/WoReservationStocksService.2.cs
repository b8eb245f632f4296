/*
 * Builds the query of warehouses from which stock may be reserved for one work-order position, and
 * declares the flag codes and the stock row shape used around it. EligibleWarehouses returns an
 * untracked query that has not yet run, so callers can keep composing it and the lock,
 * reservation, branch and warehouse-code tests all go to the database together when it is
 * executed. StockRow carries item, warehouse, bin, batch and date fields plus a quantity for each
 * of the three lock levels.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.Deposit;
using BeasBusiness.Models.Production;
using BeasBusiness.Models.Responses;
using BeasBusiness.Models.Serial;
using BeasBusiness.Models.StockItems;
using BeasBusiness.Models.Warehouse;
using BeasBusiness.Models.WorkOrder.WorkOrder;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Models.WorkOrder.WorkOrderReservations.WorkOrderReservationStocks;
using BeasBusiness.Models.WorkOrder.WorkOrderReservations.WorkOrderReservationStocks.DTO;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting;
using BeasBusiness.Others.Shared;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Views.WoReservationStocks
{

    public class WoReservationStocksService(BeasDbContext beasContext) : IWoReservationStocksRepository
    {
        private const string WorkOrderBaseType = "wo";
        private const string ReservationTypeStock = "S";
        private const string BatchLockLevel = "B";
        private const string LuidLockLevel = "L";
        private const string DetailLockLevel = "D";
        private const string StagingWarehouseFlag = "B";
        private const string ReleasedBatchStatus = "0";
        private const string NoBinType = "0";
        private const string YesFlag = "Y";
        private const string NoFlag = "N";
        private const string RemoveLockedFlag = "J";
        private const string WarehouseLockedFlag = "Y";
        private const string WarehouseClosedFlag = "J";
        private static readonly decimal SerialRowQuantity = 1m;
        /// <summary>
        /// Groups the batch, luid and detail level codes so a query can match any of them with one
        /// Contains test; the second array leaves out the batch level.
        /// </summary>
        private static readonly string[] AllLockLevels = [BatchLockLevel, LuidLockLevel, DetailLockLevel];
        private static readonly string[] LuidAndDetailLockLevels = [LuidLockLevel, DetailLockLevel];

        // =====================================================================
        // Eligible source warehouses filter
        // =====================================================================
        // Shared predicate that returns ONLY the warehouses eligible as
        // reservation sources for the work-order position.
        private IQueryable<WarehouseDB> EligibleWarehouses(
            int    workOrderId,
            int    positionId,
            string warehouseCode)
        {
            // Null flags are replaced before comparing. A missing BeasLocked becomes an empty
            // string and passes, a missing Locked or DropShip counts as N and passes, and a
            // missing BeasReservation counts as Y and passes, so only rows explicitly set to a
            // blocking value drop out. The branch test takes the highest BranchId among the
            // matching position rows, or 0 when none exist or none has a branch. A warehouse with
            // no BPLid counts as branch 0, so for an unknown position only warehouses without a
            // branch qualify.
            IQueryable<WarehouseDB> warehouses = beasContext.Warehouses
                .AsNoTracking()
                .Where(w =>
                    (w.BeasLocked ?? "") != WarehouseLockedFlag &&
                    (w.BeasLocked ?? "") != WarehouseClosedFlag &&
                    (w.Locked     ?? NoFlag) != YesFlag &&
                    (w.DropShip   ?? NoFlag) != YesFlag &&
                    (w.BeasReservation ?? YesFlag) == YesFlag &&
                    (w.BPLid ?? 0) == (beasContext.WorkOrdersPositions
                        .Where(p => p.DocEntry == workOrderId && p.LineNumber == positionId)
                        .Max(p => (int?)p.BranchId) ?? 0));

            // A null or empty code keeps every eligible warehouse. Otherwise the match is exact,
            // and a code whose warehouse fails the eligibility tests yields an empty query.
            if (!string.IsNullOrEmpty(warehouseCode))
            {
                warehouses = warehouses.Where(w => w.WhsCode == warehouseCode);
            }

            return warehouses;
        }

        /// <summary>
        /// Required members must be set in every object initializer, while the nullable ones may
        /// stay unset.
        /// </summary>
        private sealed class StockRow
        {
            public required string ItemCode { get; set; }
            public required string WarehouseCode { get; set; }
            public string? WarehouseName { get; set; }
            public required string WarehouseLockFlag { get; set; }
            public required string BinCode { get; set; }
            public required string Rfid { get; set; }
            public required int SysNumber { get; set; }
            public required string BatchNumber { get; set; }
            public required string DistNumber { get; set; }
            public required string BatchStatus { get; set; }
            public required string Version { get; set; }
            public string? ItemDescription { get; set; }
            public string? DrawingNumber { get; set; }
            public string? UnitOfMeasure { get; set; }
            public string? Info1 { get; set; }
            public string? Info2 { get; set; }
            public string? Info3 { get; set; }
            public string? Location { get; set; }
            public DateTime? ProductionDate { get; set; }
            public DateTime? DeliveryDate { get; set; }
            public DateTime? ShelfLifeDate { get; set; }
            public required decimal StockBatchLevel { get; set; }
            public required decimal StockLuidLevel { get; set; }
            public required decimal StockDetailLevel { get; set; }
            public required string BinType { get; set; }
            public required string BinRemoveLocked { get; set; }
            public required string AreaRemoveLocked { get; set; }
        }
    }
}
