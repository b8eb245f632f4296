/*
 * Builds a read-only query of MRP result rows for a view, keeping only rows whose DirectItem
 * equals 1 and pairing each with the item row that has the same item code, so the item name is
 * available. The query is returned without being run, so callers can add filters, sorting or
 * paging before EF Core turns it into SQL.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.Item;
using Microsoft.EntityFrameworkCore;
using BeasBusiness.Models.MrpResult;
using BeasBusiness.Services.Repositories.Entities;

namespace BeasBusiness.Services.Implementations.Entities.MrpResults
{
    public class MrpResultsService : IMrpResultsRepository
    {
        /// <summary>
        /// Supplied through the constructor and read by Get; the service never disposes it.
        /// </summary>
        private readonly BeasDbContext beasContext;

        public MrpResultsService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }

        /// <summary>
        /// Get MRP Results for the view - matching legacy SQL structure
        /// Uses LEFT JOIN with OITM to get ItemName (matching legacy SQL)
        /// Keeps only rows where DirectItem = 1
        /// </summary>
        public IQueryable<MrpResultDto> Get()
        {
            // AsNoTracking leaves the rows untracked, so changes made to the results are not saved
            // by this context. The group join followed by DefaultIfEmpty acts as a left join: an
            // MRP row with no matching item still appears once, with ItemName null. An MRP row is
            // repeated once for each item row that shares its code.
            return
                 from db in beasContext.MrpResults.AsNoTracking()
                                                 .Where(db => db.DirectItem == 1)

                 // SQL: LEFT JOIN beas_oitm as oitm ON T0.CODE = oitm.CODE
                 join oitm in beasContext.Items
                      on db.ItemCode equals oitm.ItemCode into itemJoin   // LEFT JOIN
                 from item in itemJoin.DefaultIfEmpty()

                 select new MrpResultDto
                 {
                     // ItemCode is trimmed only in the output, for example "A100  " becomes
                     // "A100". The join above still compares the untrimmed code. All other fields
                     // are copied unchanged, including the eighteen weekly buckets.
                     ScenarioId = db.ScenarioId,
                     ItemCode = db.ItemCode.Trim(),
                     ItemVersion = db.ItemVersion,
                     ItemName = item != null ? item.ItemName : null,

                     ProductionInflow = db.ProductionInflow,
                     ProductionOutflow = db.ProductionOutflow,
                     PurchaseInflow = db.PurchaseInflow,
                     SalesDemand = db.SalesDemand,
                     OnHand = db.OnHand,
                     Balance = db.Balance,
                     MinLevel = db.MinLevel,
                     MaxLevel = db.MaxLevel,
                     OrderQuantity = db.OrderQuantity,
                     ReorderQuantity = db.ReorderQuantity,
                     Reservation = db.Reservation,
                     Price = db.Price,
                     Currency = db.Currency,
                     CardCode = db.CardCode,
                     LeadTime = db.LeadTime,
                     DeliveryDate = db.DeliveryDate,
                     RequirementDate = db.RequirementDate,
                     Project = db.Project,
                     PurchaseFactor = db.PurchaseFactor,
                     Priority = db.Priority,
                     FirstDemand = db.FirstDemand,
                     UDF1 = db.UDF1,
                     UDF2 = db.UDF2,
                     UDF3 = db.UDF3,
                     BranchId = db.BranchId,
                     Week1 = db.Week1,
                     Week2 = db.Week2,
                     Week3 = db.Week3,
                     Week4 = db.Week4,
                     Week5 = db.Week5,
                     Week6 = db.Week6,
                     Week7 = db.Week7,
                     Week8 = db.Week8,
                     Week9 = db.Week9,
                     Week10 = db.Week10,
                     Week11 = db.Week11,
                     Week12 = db.Week12,
                     Week13 = db.Week13,
                     Week14 = db.Week14,
                     Week15 = db.Week15,
                     Week16 = db.Week16,
                     Week17 = db.Week17,
                     Week18 = db.Week18
                 };
        }
    }
}
