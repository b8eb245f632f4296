/*
 * Builds a deferred, untracked query that links one QC order to its batch by item code and batch
 * number, then to per-warehouse stock by item code and the batch's system number, matching a null
 * system number as 0. Warehouses are looked up per row, so stock in a warehouse without a record
 * still appears, unnamed and unflagged. An unknown document entry yields an empty result.
 */
using Microsoft.AspNetCore.Mvc;
using BeasBusiness.Data;
using Microsoft.EntityFrameworkCore;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Models.QcOrder.QcOrderBatchWarehouse;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.Data.SqlClient;

namespace BeasBusiness.Services.Implementations.Entities.QcOrderBatchWarehouses
{
    public class QcOrderBatchWarehousesService : IQcOrderBatchWarehousesRepository
    {
        /// <summary>
        /// Shared by every query this service builds, which runs only when the caller enumerates
        /// it.
        /// </summary>
        private readonly BeasDbContext beasContext;
        public QcOrderBatchWarehousesService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }

        /// <summary>
        /// The stock of the QC order's batch per warehouse (warehouses holding some of it only).
        /// A warehouse locked for quality control ("W") is flagged as QC warehouse.
        /// </summary>
        public IQueryable<QcOrderBatchWarehouseDto> Get(int docEntry) =>
            from order in beasContext.QcOrders.AsNoTracking()
            where order.DocEntry == docEntry
            join batch in beasContext.BatchNumbers.AsNoTracking()
                on new { ItemCode = (string?)order.ItemCode, DistNumber = order.BatchNumber }
                equals new { batch.ItemCode, batch.DistNumber }
            join stock in beasContext.BatchNumberWarehouses.AsNoTracking()
                on new { batch.ItemCode, SysNumber = batch.SysNumber ?? 0 }
                equals new { stock.ItemCode, stock.SysNumber }
            where stock.Quantity > 0
            let warehouse = beasContext.Warehouses.FirstOrDefault(w => w.WhsCode == stock.WhsCode)
            orderby stock.WhsCode
            select new QcOrderBatchWarehouseDto
            {
                // A null code becomes an empty string and a null quantity becomes 0, so these DTO
                // fields are never null.
                WhsCode = stock.WhsCode ?? "",
                WhsName = warehouse == null ? null : warehouse.WhsName,
                Quantity = stock.Quantity ?? 0m,
                IsQcWarehouse = warehouse != null && warehouse.BeasLocked == QcWarehouseLock,
            };

        /// <summary>
        /// The warehouse's lock flag must equal this exactly; any other value, or a missing
        /// warehouse, gives false.
        /// </summary>
        private const string QcWarehouseLock = "W";
    }
}
