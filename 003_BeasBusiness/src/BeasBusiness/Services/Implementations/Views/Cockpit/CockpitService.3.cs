/*
 * Reads cockpit data as read-only EF Core projections: the routing details of one work-order line
 * operation, and the material requirement lines of either a given requirements document or the
 * most recent one. Each method queries beasContext without change tracking, maps entity columns
 * into result objects inside the query so only those columns are fetched, and returns a list that
 * is empty when nothing matches. Both material-requirement methods build the same line-to-DTO
 * mapping, so a field added to one should be added to the other.
 */
using BeasBusiness.Models.Cockpit;
using BeasBusiness.Models.MaterialRequirementsHeader;
using BeasBusiness.Models.Operation;
using BeasBusiness.Models.Personnel;
using BeasBusiness.Models.ProductionOrder;
using BeasBusiness.Others.Shared;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.EntityFrameworkCore;
using System.Linq;
using System.Net.Http.Json;
using System.Threading;
using Page =  BeasBusiness.Models.Cockpit.Page;

namespace BeasBusiness.Services.Implementations.Views.Cockpit
{
    public partial class CockpitService : ICockpitRepository
    {
        /// <summary>
        /// The three ids must all be positive; a call such as woId 0 returns an empty list without
        /// touching the database. The filter requires all three ids to match at once, so one
        /// operation of one line of one work order is selected.
        /// </summary>
        public async Task<List<WOOperationProgressionInfoResults>> GetWOOperationProgressionInfo(int woId, int woPositionId, int woOperationId, CancellationToken cancellationToken = default)
        {
            // 入參校驗
            if (woId <= 0 || woPositionId <= 0 || woOperationId <= 0) return new List<WOOperationProgressionInfoResults>();

            // Missing descriptions and absent Order or CostCenter navigations become "" inside the
            // projection. The string fields built that way are therefore never null for the
            // caller.
            var items = await beasContext.ViewWoLineOperation
                .AsNoTracking()
                .Where(x => x.WOID == woId
                && x.PlannedItemID == woPositionId
                && x.OperationId == woOperationId)
                .Select(x => new WOOperationProgressionInfoResults
                {
                    // 工單
                    WOID = x.WOID,

                    WOLineID = x.PlannedItemID,

                    WOOperationID = x.OperationId,

                    Raster_FB = x.OrderNo,

                    // Line 資訊
                    Article = x.PlannedItemDescription == null ? "" : x.PlannedItemDescription,

                    Article_FB = x.OrderQuantity,

                    AdapterPositionID = x.OperationShortText == null ? "" : x.OperationShortText,

                    Grade = x.Order == null ? "" : x.Order.BoardType,

                    Quantity = x.PlannedItemQuantity,

                    WEPos = x.PlannedItemSuffix,

                    // 使用欄位替代原本的 PrimMachID (機台ID)
                    PrimMachID = x.CostCenterCode,

                    // 使用欄位替代原本的 PrimMachID (機台名稱)
                    PrimMachDescription = x.CostCenter == null ? "" : x.CostCenter.Description,

                })
                .ToListAsync(cancellationToken);

            // No OrderBy is applied, so if the view holds several rows for the same three ids,
            // they come back in whatever order the database returns.
            return items;
        }



        /// <summary>
        /// Returns every requirement line whose DocEntry equals docEntry. No range check is made,
        /// so a zero or negative value simply yields an empty list.
        /// </summary>
        public async Task<List<MaterialRequirementsDto>> GetMaterialRequirementsInfoByDocEntry(int docEntry, GridQuery gridQuery)
        {
            // The ! on ProdHeader only affects nullability analysis. The whole lambda is
            // translated to SQL, so WoDocEntry is read through the header join rather than in
            // memory.
            var mReqline = await beasContext.MaterialRequirementsLines
                    .AsNoTracking()
                    .Where(x => x.DocEntry == docEntry)
                    .Select(x => new MaterialRequirementsDto
                    {
                        ItemCode = x.ItemCode,

                        MatReqDocEntry = x.DocEntry,

                        MatReqLineID = x.LineId,

                        Description = x.Description,
                        ShortText = x.ShortText,

                        WEPosNo = x.ProdPosNo,

                        OperPNo = x.OperPNo,

                        ProdOrderNo = x.ProdOrderNo,

                        WoDocEntry = x.ProdHeader!.DocEntry,

                        MeasureUnit = x.MeasureUnit,

                        StockQuantity = x.InStock,

                        AdditionalStockQuantity = x.Ordered,

                        OpenQty = x.Required,

                        ReorderingLevel = x.WarehouseReorderPoint,

                        SafetyStockLevel = x.WarehouseSafetyStockLevel,


                    })
                    .ToListAsync();


            // Empty when the document has no lines or does not exist; the two cases are not told
            // apart.
            return mReqline;
        }


        /// <summary>
        /// Takes two round trips: first the highest header DocEntry, then the lines of that header.
        /// </summary>
        public async Task<List<MaterialRequirementsDto>> GetLastMaterialRequirementsInfo(CancellationToken cancellationToken)
        {
            // 1) 撈最後一筆 MaterialRequirementsHeader.DocEntry
            var lastDocEntry = await beasContext.MaterialRequirementsHeaders
                .AsNoTracking()
                .OrderByDescending(x => x.DocEntry)
                .Select(x => (int?)x.DocEntry)
                .FirstOrDefaultAsync(cancellationToken);

            // Projecting to int? makes FirstOrDefault return null only when the header table is
            // empty. This keeps an empty table apart from a real DocEntry value.
            if (lastDocEntry == null)
                return new List<MaterialRequirementsDto>();

            // 2) 用 DocEntry 撈 MaterialRequirementsLines（依你畫面需要，通常會排序）
            var items = await beasContext.MaterialRequirementsLines
                .AsNoTracking()
                .Where(x => x.DocEntry == lastDocEntry.Value)
                .Select(l => new MaterialRequirementsDto
                {
                    ItemCode = l.ItemCode,

                    MatReqDocEntry = l.DocEntry,

                    MatReqLineID = l.LineId,

                    Description = l.Description,
                    ShortText = l.ShortText,

                    WEPosNo = l.ProdPosNo,

                    OperPNo = l.OperPNo,

                    ProdOrderNo = l.ProdOrderNo,

                    WoDocEntry = l.ProdHeader.DocEntry,

                    MeasureUnit = l.MeasureUnit,

                    StockQuantity = l.InStock,

                    AdditionalStockQuantity = l.Ordered,

                    OpenQty = l.Required,

                    ReorderingLevel = l.WarehouseReorderPoint,

                    SafetyStockLevel = l.WarehouseSafetyStockLevel,
                })
                .ToListAsync(cancellationToken);

            // If the newest header has no lines, the result is empty; the method does not fall
            // back to an earlier header.
            return items;
        }





    }
}
