/*
 * Builds read-only Entity Framework Core queries over the MRP result and detail tables. Get
 * filters result rows to DirectItem equal to 1, joins each row to the item master by item code,
 * and shapes it into an MrpResultDto with planning flags taken from that item. PastPlanning counts
 * approved detail rows dated up to a given moment, one count per scenario and item pair.
 */
using BeasBusiness.Models.MrpResult;
using BeasBusiness.Data;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.MrpResults;

/// <summary>
/// Both methods hand back unexecuted queries, so nothing reaches the database until the caller
/// enumerates them, and the injected context must still be alive at that point.
/// </summary>
public class MrpResultsService(
    BeasDbContext beasContext
    , TimeProvider timeProvider
    ) : IMrpResultsRepository
{

        /// <summary>
        /// Get MRP Results for the view - matching legacy SQL structure
        /// Uses LEFT JOIN with OITM to get ItemName (matching legacy SQL)
        /// Keeps only rows where DirectItem = 1
        /// </summary>
        public IQueryable<MrpResultDto> Get()
        {
            // Filtering before the join keeps non-direct rows out of it, and DefaultIfEmpty keeps
            // every direct row even when no item master matches, with item then null.
            return
                 from db in beasContext.MrpResults.AsNoTracking()
                                                 .Where(db => db.DirectItem == 1)

                 // SQL: LEFT JOIN beas_oitm as oitm ON T0.CODE = oitm.CODE
                 join oitm in beasContext.Items
                      on db.ItemCode equals oitm.ItemCode into itemJoin   // LEFT JOIN
                 from item in itemJoin.DefaultIfEmpty()

                 select new MrpResultDto
                 {
                     // Only the returned code is trimmed; the join above compares the stored
                     // values. For an unmatched row, ItemName, ProcurementMethod,
                     // DefaultWarehouse, MinimumOrderQuantity and OrderMultiple come back null,
                     // and IsMake, IsBuy and IsPurchaseItem come back false. IsMake and IsBuy need
                     // an exact "M" or "B".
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
                     Week18 = db.Week18,
                     DirectItem = db.DirectItem,
                     // The item master's planning fields, which the proposals' checks read (From OITM).
                     ProcurementMethod = item != null ? item.ProcurementMethod : null,
                     IsMake = item != null && item.ProcurementMethod == "M",
                     IsBuy = item != null && item.ProcurementMethod == "B",
                     IsPurchaseItem = item != null && item.PurchaseItem == YesFlag,
                     DefaultWarehouse = item != null ? item.DefaultWarehouse : null,
                     MinimumOrderQuantity = item != null ? item.MinOrderQuantity : null,
                     OrderMultiple = item != null ? item.OrderMultiple : null,
                     ReplenishmentStock = db.ReplenishmentStock
                 };
        }
    /// <summary>
    /// Marks purchase items in Get and approved details in PastPlanning.
    /// </summary>
    private const string YesFlag = "Y";
    /// <summary>
    /// Accepted as approval only in PastPlanning; the purchase-item check in Get compares against
    /// YesFlag alone.
    /// </summary>
    private const string GermanYesFlag = "J";

    /// <summary>
    /// The comparison includes the time part, so if today is passed at midnight, a detail stamped
    /// later that same day is left out. Pairs with no approved past rows produce no group at all
    /// rather than a zero count.
    /// </summary>
    internal IQueryable<PastPlanningCount> PastPlanning(DateTime today) => beasContext
        .MrpDetails.AsNoTracking()
        .Where(detail => detail.Date <= today && (detail.Approved == GermanYesFlag || detail.Approved == YesFlag))
        .GroupBy(detail => new { detail.ScenarioId, detail.ItemCode })
        .Select(byItem => new PastPlanningCount
        {
            ScenarioId = byItem.Key.ScenarioId,
            ItemCode = byItem.Key.ItemCode,
            Lines = byItem.Count()
        });

    /// <summary>
    /// One grouped row produced by PastPlanning, identified by scenario and item code.
    /// </summary>
    internal sealed class PastPlanningCount
    {
        public int ScenarioId { get; init; }
        public required string ItemCode { get; init; }
        /// <summary>
        /// Groups only exist with at least one row, so PastPlanning always sets this to 1 or more.
        /// </summary>
        public int? Lines { get; init; }
    }
}
