/*
 * Builds an untracked query that maps MRP detail rows from the injected database context into
 * MrpDetailDto objects. Get returns an IQueryable, so nothing runs until a caller enumerates it,
 * and any filters, sorting or paging the caller adds are translated by Entity Framework into the
 * same database query.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.MrpDetail;
using BeasBusiness.Services.Repositories.Entities;
using LinqKit;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;

namespace BeasBusiness.Services.Implementations.Entities.MrpDetails
{
    public class MrpDetailsService : IMrpDetailsRepository
    {
        private readonly BeasDbContext beasContext;

        public MrpDetailsService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }

        /// <summary>
        /// AsNoTracking means changes made to the returned DTOs are never saved back through this
        /// context.
        /// </summary>
        public IQueryable<MrpDetailDto> Get()
        {
            // Approved is true only for "J" or "Y"; any other value, null included, gives false.
            // Inflow and Outflow count null parts as zero: ProductionInflow 5 with PurchaseInflow
            // null gives Inflow 5. Name and Supplier stay null rather than being trimmed.
            return beasContext.MrpDetails
                .AsNoTracking()
                .Select(db => new MrpDetailDto
                {
                    ScenarioId = db.ScenarioId,
                    ItemCode = db.ItemCode.Trim(),
                    Version = db.Version,
                    Position = db.Position,
                    Art = db.Art,
                    Name = db.Name != null ? db.Name.Trim() : null,
                    Info = db.Info,
                    Info2 = db.Info2,
                    Approved = db.Approved == "J" || db.Approved == "Y",
                    Date = db.Date,
                    RequirementDate = db.RequirementDate,
                    DocType = db.DocType,
                    DocEntry = db.DocEntry,
                    LineNum = db.LineNum,
                    WhsCode = db.WhsCode,
                    Project = db.Project,
                    Supplier = db.Supplier != null ? db.Supplier.Trim() : null,
                    OnHand = db.OnHand,
                    Balance = db.Balance,
                    PurchaseInflow = db.PurchaseInflow,
                    ProductionInflow = db.ProductionInflow,
                    ProductionOutflow = db.ProductionOutflow,
                    SalesDemand = db.SalesDemand,
                    Inflow = (db.ProductionInflow ?? 0) + (db.PurchaseInflow ?? 0),
                    Outflow = (db.ProductionOutflow ?? 0) + (db.SalesDemand ?? 0),
                    Reservation = db.Reservation,
                    DemandQty = db.DemandQty,
                    CoveredQty = db.CoveredQty
                });
        }
    }
}
