/*
 * Builds a read-only query of material demand for one work order, as rows that report what is
 * still to be booked and reserved for each BOM line. Get starts from the lines chosen by
 * SelectedMaterialLines, left-joins each line to its item master, and sums the stock reservations
 * that point at the line. Everything stays an IQueryable, so the caller's further filters and
 * paging run inside the same database query. No entities are tracked.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.Views.WoReservationDemand;
using BeasBusiness.Models.WorkOrder.WorkOrderMaterial;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;

namespace BeasBusiness.Services.Implementations.Views.WoReservationDemands
{
    /// <summary>
    /// Takes the database context by constructor injection and keeps no other state, so each call
    /// builds a new query.
    /// </summary>
    public class WoReservationDemandsService : IWoReservationDemandsRepository
    {
        private const string WorkOrderBaseType = "wo";
        private const string WorkOrderMrpBaseType = "F";
        private const string StagingWarehouseFlag = "B";
        private const string ReservationTypeStock = "S";
        private const string OpenPurchaseLineStatus = "O";
        private const decimal NoExternalWarehouseStock = 0m;
        private const string YesFlag = "Y";
        private const string NoFlag = "N";
        private const string GermanYesFlag = "J";
        private const string BomClosedAllowedVariable = "fert_bomabgallow";
        private const string GlobalSettingUser = "";

        private readonly BeasDbContext beasContext;

        public WoReservationDemandsService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }

        /// <summary>
        /// One row per selected BOM line: the requirement still to be booked, with the stock
        /// reservations made for the line and the item's batch/serial flags and default warehouse.
        /// </summary>
        public IQueryable<WoReservationDemandDto> Get(int workOrderId, int? positionId, int? bomLineId)
        {
            // Lines whose item code has no item row still come through the left join. Their item
            // fields fall back to null or 0 instead of dropping the line.
            return from bom in SelectedMaterialLines(workOrderId, positionId, bomLineId)
                   join item in beasContext.Items.AsNoTracking() on bom.ItemCode equals item.ItemCode into items
                   from item in items.DefaultIfEmpty()
                   let total = bom.StockQuantity ?? 0m
                   let booked = bom.BookedQuantity ?? 0m
                   let reserved = beasContext.Reservations
                       .Where(r => r.ReservationType == ReservationTypeStock
                           && ((r.BaseType == WorkOrderBaseType && r.BaseDocEntry == bom.DocEntry
                                   && r.BaseLineNum == bom.LineNumber && r.BaseLineNum2 == bom.BomLineId)
                               || (r.LinkType == WorkOrderBaseType && r.LinkDocEntry == bom.DocEntry
                                   && r.LinkLineNum == bom.LineNumber && r.LinkLineNum2 == bom.BomLineId)))
                       .Sum(r => r.Quantity) ?? 0m
                   let requirement = total - booked > 0m ? total - booked : 0m
                   select new WoReservationDemandDto
                   {
                       WorkOrderId = bom.DocEntry,
                       WorkOrderPositionId = bom.LineNumber,
                       BomLineId = bom.BomLineId,
                       PositionText = bom.PositionText,
                       ItemCode = bom.ItemCode,
                       ItemDescription = bom.ItemName,
                       Version = bom.Version,
                       UnitOfMeasure = bom.WarehouseUnit,
                       ManageBatchNumbers = item == null ? null : item.ManageBatchNumbers,
                       ManageSerialNumbers = item == null ? null : item.ManageSerialNumbers,
                       TotalRequirement = total,
                       PlannedQuantity = total,
                       Requirement = requirement,
                       BookedQuantity = booked,
                       ReservedQuantity = reserved,
                       OpenQuantity = requirement - reserved > 0m ? requirement - reserved : 0m,
                       ExternalWarehouseStock = NoExternalWarehouseStock,
                       TotalStock = item == null ? 0m : item.OnHand ?? 0m,
                       OnOrder = item == null ? 0m : item.OnOrder ?? 0m,
                       Committed = item == null ? 0m : item.IsCommitted ?? 0m,
                       PurchaseUnitOfMeasure = item == null ? null : item.PurchaseUoM,
                       PurchaseFactor = item == null ? 0m : item.PurchaseConversionFactor ?? 0m,
                       SupplierCode = item == null ? null : item.PreferredVendor,
                       DocumentType = WorkOrderBaseType,
                       DrawingNumber = bom.DrawingNumber,
                       LeadTime = item == null ? 0 : item.LeadTime ?? 0,
                       RequiredDate = bom.DeliveryDate,
                       WarehouseCode = bom.WarehouseCode,
                       DefaultWarehouseCode = item == null ? null : item.DefaultWarehouse,
                       DefaultBinCode = bom.BinCode,
                       IsClosed = bom.Closed
                   };
        }

        /// <summary>
        /// Applies the work order filter first, then narrows to one position and BOM line only when
        /// those ids are given.
        /// </summary>
        private IQueryable<WorkOrderMaterialDB> SelectedMaterialLines(int workOrderId, int? positionId, int? bomLineId)
        {
            IQueryable<WorkOrderMaterialDB> lines = beasContext.WorkOrderMaterials
                .AsNoTracking()
                .Where(bom => bom.DocEntry == workOrderId);

            if (positionId.HasValue)
            {
                lines = lines.Where(bom => bom.LineNumber == positionId.Value);
            }

            if (bomLineId.HasValue)
            {
                lines = lines.Where(bom => bom.BomLineId == bomLineId.Value);
            }

            // A closed line is dropped only when a global setup row for BomClosedAllowedVariable
            // holds NoFlag. When no such row exists, closed lines stay in the result. The check is
            // a correlated subquery, so it is evaluated in the database.
            return lines.Where(bom => !bom.Closed || beasContext.BeasSysSetup.Count(s => s.VariableId == BomClosedAllowedVariable
                && s.User == GlobalSettingUser
                && s.Value == NoFlag) == 0);
        }
    }
}
