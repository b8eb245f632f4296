using System.Data;
using System.Globalization;

using BeasBusiness.Data;
using BeasBusiness.Models.Source.OData;
using BeasBusiness.Constants;
using BeasBusiness.Models;
using BeasBusiness.Models.QcInspectionPlan;
using BeasBusiness.Models.QcInspectionPlanDocuments;
using BeasBusiness.Models.QcOrder;
using BeasBusiness.Models.QcOrder.Collection;
using BeasBusiness.Models.QcOrder.QcOrderAdditionalDocuments;
using BeasBusiness.Models.QcOrder.QcOrderLine;
using BeasBusiness.Models.QcOrder.QcOrderCreation;
using BeasBusiness.Models.QcOrder.QcOrderDocuments;
using BeasBusiness.Models.QcOrder.QcOrderMeasurement;
using BeasBusiness.Models.QcOrder.QcOrderMeasurement.QcOrderMeasurementPicture;
using BeasBusiness.Models.QcOrder.QcOrderSpecialNote;
using BeasBusiness.Models.QcOrder.QcOrderValueCollection;
using BeasBusiness.Services.Implementations.Entities.QcOrders;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Services.Repositories.System;

using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.QcOrderCreation;

public partial class QcOrderCreationService : IQcOrderCreationRepository
{

    private async Task<List<QcInspectionPlanDB>> LoadParallelPlansAsync(
        InspectionPlanMatch plan, string cardCode)
    {
        // The top row is the non-parallel plan row for this supplier or for any supplier (blank
        // card code). Its Level caps which parallel rows are loaded below.
        var top = await beasContext.QcInspectionPlans.FirstOrDefaultAsync(x =>
            x.ItemCode == plan.ItemCode && x.RuleId == plan.RuleId
            && x.ParallelRow == null
            && ((x.CardCode ?? "").Trim() == cardCode || (x.CardCode ?? "").Trim() == ""));

        // Without a top row there is no level to cap by, so no rows are returned at all.
        if (top == null)
            return [];

        // Non-parallel rows and rows with a positive ParallelRow are kept. Rows with a ParallelRow
        // of zero or less are left out.
        var rows = await beasContext.QcInspectionPlans
            .Where(x => x.ItemCode == plan.ItemCode && x.RuleId == plan.RuleId && x.Level <= top.Level
                && (x.ParallelRow == null || x.ParallelRow > 0)
                && (x.CardCode == null || x.CardCode.Trim() == cardCode || x.CardCode.Trim() == ""))
            .ToListAsync();

        return rows;
    }



    /// <summary>
    /// Both the order-per rule and the QC warehouse, read together: (rule,
    /// QC-warehouse), the rule lowercased and defaulting to single orders, the
    /// warehouse lowercased when there is one. Once per document.
    /// </summary>

    /// <summary>
    /// What an item at a warehouse can contribute to a new, still-empty order.
    /// </summary>
    public async Task<QcOrderAvailableQuantityDto> GetAvailableQuantityAsync(
        string itemCode, string whsCode, string distNumber)
    {
        var batch = await beasContext.OdbcBatchQuantitiesNoEmptyBatches
            .Where(item => item.ItemCode == itemCode && item.WhsCode == whsCode
                && item.DistNumber == distNumber)
            .FirstOrDefaultAsync();

        // A service or non-inventory item carries no batch quantity, and a batch with nothing
        // left has no row either — the maximum falls back to 0 below.
        var item = batch is null
            ? await beasContext.JobItems
                .FirstOrDefaultAsync(x => x.ItemCode == itemCode && x.WhsCode == whsCode)
            : null;

        // Batch stock wins, then the item's warehouse stock. When neither row exists, the quantity
        // is 0.
        var quantity = batch?.Quantity ?? item?.Quantity ?? 0m;

        return new QcOrderAvailableQuantityDto
        {
            ChargeId = batch is not null ? $"B:{itemCode}:{distNumber}" : $"{itemCode}:{whsCode}",
            Quantity = quantity,
            ExceedsAvailable = (batch?.ExceedsAvailable ?? item?.ExceedsAvailable) == "Y"
        };
    }


    private async Task EnsureActiveSupplierAsync(string cardCode)
    {
        var supplier = await beasContext.OdbcBusinessPartners
            .FirstOrDefaultAsync(bp => bp.CardCode == cardCode);

        // Only card types "S" or "L" pass, and only when they are active and have no ValidTo date.
        // An unknown card code fails this check and throws.
        if ((supplier?.CardType == "S" || supplier?.CardType == "L")
            && supplier.IsNotActive == "N" && supplier.ValidTo is null)
            return;

        throw new InvalidOperationException(
            $"A QC order can only be raised for an active, non-server supplier, '{cardCode}' is not one.");
    }




    /// <summary>
    /// One inspection plan the generator creates an order for: the plan row itself, the
    /// parallel-work set it was opened through (null for plans of their own), the positions
    /// from that set's assigned work-center route (they take the place of the plan's prüfmerkmal
    /// lines; the sample position appears as a line of its own in either setup), its sample
    /// count, and what it staged this run — staged, because until the order is saved nothing
    /// is on disk yet.
    /// </summary>

    /// <summary>
    /// An order's identity: the charge ID, the parent charge ID and the document entry.
    /// </summary>

    /// <summary>
    /// The header fields an order takes from the joined item master — one row per
    /// document line, read once per item.
    /// </summary>
}
