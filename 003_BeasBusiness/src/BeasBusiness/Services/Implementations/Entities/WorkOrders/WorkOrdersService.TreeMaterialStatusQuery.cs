using BeasBusiness.Data;
using BeasBusiness.Models.Item;
using BeasBusiness.Models.Item.ItemMaterial;
using BeasBusiness.Models.WorkOrder;
using BeasBusiness.Models.WorkOrder.WorkOrderMaterial;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System.Data;
using System.Linq.Expressions;

namespace BeasBusiness.Services.Implementations.Entities.WorkOrders
{
    public partial class WorkOrdersService : IWorkOrdersRepository
    {
        /// <summary>
        /// Builds the material-tree status query for the given production order line.
        ///
        /// Joins WorkOrderMaterial (production order) with WorkOrderPosition (BOM) on
        /// (DocEntry, LineNumber) and projects all fields the frontend needs for the tree.
        ///
        /// Backflush is computed in SQL — no in-memory post-processing needed.
        /// </summary>
        internal IQueryable<WorkOrderTreeMaterialStatusDto> BuildTreeMaterialStatusQuery(
            int docEntry, int lineNumber, bool backflushBatches)
        {
            var items = beasContext.Items.AsNoTracking();

            // Pre-filter the master line set to only those rows that have an alternative
            // material.
            var masterLines = beasContext.ItemMaterials
                .AsNoTracking()
                .Where(b => b.AlternativeMaterial != null && b.AlternativeMaterial != "");

            return beasContext.WorkOrderMaterials
                .AsNoTracking()
                // Inner join: only materials that have a corresponding BOM position
                .Join(
                    beasContext.WorkOrdersPositions.AsNoTracking(),
                    m => new { m.DocEntry, m.LineNumber },
                    p => new { p.DocEntry, p.LineNumber },
                    (m, p) => new { m, p }
                )
                .Where(x => x.m.DocEntry == docEntry && x.m.LineNumber == lineNumber)
                .Select(x => new WorkOrderTreeMaterialStatusDto
                {
                    DocEntry = x.m.DocEntry,
                    LineNumber = x.m.LineNumber,
                    BomLineId = x.m.BomLineId,

                    Backflush =
                        items.Any(i =>
                            i.ItemCode == x.m.ItemCode
                            && (i.IssueMethod == "B" || (backflushBatches && i.ManageBatchNumbers == "Y"))
                        ),

                    // Pick the highest AlternativeMaterial among the matching master rows.
                    AlternativeMaterial = masterLines
                        .Where(b =>
                            b.PositionId == x.m.OriginalPositionId
                            // Match the ItemCode against, in order of preference:
                            //   A) the phantom assembly group
                            //   B) the STL item code
                            //   C) the position's ItemCode
                            && b.ItemCode == (x.m.PhantomAssemblyGroup != null && x.m.PhantomAssemblyGroup != ""
                                ? x.m.PhantomAssemblyGroup
                                : (x.p.StlItemCode != null && x.p.StlItemCode != "" ? x.p.StlItemCode : x.p.ItemCode)))
                        .Max(b => b.AlternativeMaterial)
                });
        }
    }
}
