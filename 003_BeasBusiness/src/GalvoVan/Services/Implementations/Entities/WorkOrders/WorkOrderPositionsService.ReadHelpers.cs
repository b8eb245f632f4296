/*
 * Reads data for work-order positions: one helper picks the warehouse for a new position, the
 * other bulk-loads batch and serial details for a set of documents. The warehouse helper tries a
 * matching warehouse rule first, then falls back to the company setting, the item's default
 * warehouse and the caller's value, and finally to the lowest warehouse code. The batch helper
 * runs one query for document rows and two bulk queries for batch and serial master data keyed by
 * item code and system number, then merges them in memory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using BeasBusiness.Models.Item;
using BeasBusiness.Models.SerialNumber;
using BeasBusiness.Models.BatchNumber;
using BeasBusiness.Models.Warehouse;
using BeasBusiness.Models.WorkOrder;
using BeasBusiness.Others.WorkOrders;
using BeasBusiness.Services.Repositories.Entities;

namespace BeasBusiness.Services.Implementations.Entities.WorkOrders;

public partial class WorkOrderPositionsService : IWorkOrderPositionsRepository
{
    #region Private Read Helpers

    private async Task<string> ResolveWarehouseForPositionAsync(
        string itemCode, string currentWarehouse, string customer, string project, CancellationToken ct)
    {
        // Start from the company's finished-goods receipt warehouse
        // (mw_fertzugangwhscode); otherwise keep whatever the caller passed.
        var ownerCompanyHead = await ReadCompanySetupAsync("mw_fertzugangwhscode", ct);
        // The trailing ?? "" keeps seed non-null, so it can be passed on as a plain string.
        var seed = FirstNonBlank(ownerCompanyHead?.Trim(), currentWarehouse) ?? "";

        // Resolve item master data in one round-trip.
        var itemMaster = await beasContext.Items.AsNoTracking()
            .Where(i => i.ItemCode == itemCode)
            .Select(i => new { i.DefaultWarehouse, i.WareHouseRuleCode })
            .FirstOrDefaultAsync(ct);

        // Missing item data reaches the rule lookup as blank strings, not nulls, because of the
        // Trim() ?? "" pattern.
        var docType       = "WONEW";
        var itemDefWh     = itemMaster?.DefaultWarehouse?.Trim() ?? "";
        var ruleCode      = itemMaster?.WareHouseRuleCode?.Trim() ?? "";

        var matched = await WorkOrderWarehouseRule.FindAsync(
            beasContext,
            new WarehouseRuleQuestion(docType, itemCode, ruleCode, itemDefWh, currentWarehouse, customer, project, false),
            ct);
        // A matched rule's warehouse is returned as stored, without the trimming applied to the
        // fallbacks.
        if (matched is not null)
            return matched.Warehouse;

        // Best-guess fallback (preserves old behavior of first available warehouse).
        var headOrDefault = FirstNonBlank(seed, itemDefWh, currentWarehouse);
        if (headOrDefault is not null) return headOrDefault;

        // Last resort: the lowest warehouse code in sort order, or an empty string if the table
        // has no rows.
        var firstWarehouse = await beasContext.Warehouses.AsNoTracking()
            .OrderBy(w => w.WhsCode).Select(w => w.WhsCode).FirstOrDefaultAsync(ct);
        return firstWarehouse?.Trim() ?? "";
    }

    #endregion

    #region Optimized Methods (Bulk Load)

    /// <summary>
    /// Bulk-fetches batch & serial associations for many documents at once.
    /// </summary>
    private async Task<List<DocumentBatchRow>> ResolveDocumentBatchesAsync(
        int docType, List<int> docEntries, CancellationToken ct)
    {
        // An empty document list returns an empty result without touching the database.
        if (docEntries.Count == 0)
            return [];

        var flat = await BuildDocumentBatchesQuery(docType, docEntries).ToListAsync(ct);
        var itemCodes   = flat.Where(f => f.ItemCode is not null && f.SysNumber is not null)
                              .Select(f => f.ItemCode!).Distinct().ToList();
        // If no row carries both an item code and a system number, the whole result is empty,
        // including rows that had no system number.
        if (itemCodes.Count == 0)
            return [];
        // Item codes and system numbers are filtered separately, so the queries below may fetch
        // unrelated pairs; the in-memory join keeps only exact pairs.
        var sysNumbers  = flat.Where(f => f.SysNumber is not null).Select(f => f.SysNumber).Distinct().ToList();

        // Bulk fetch batch numbers.
        var batchNumberSetup = await beasContext.BatchNumbers.AsNoTracking()
            .Where(b => b.ItemCode != null && itemCodes.Contains(b.ItemCode) && sysNumbers.Contains(b.SysNumber))
            .Select(b => new { b.ItemCode, b.SysNumber, b.DistNumber, b.AbsEntry, b.Status })
            .ToListAsync(ct);

        // Bulk fetch serial numbers.
        var serialNumberSetup = await beasContext.SerialNumbers.AsNoTracking()
            .Where(s => s.ItemCode != null && itemCodes.Contains(s.ItemCode) && sysNumbers.Contains(s.SysNumber))
            .Select(s => new { s.ItemCode, s.SysNumber, s.DistNumber, s.AbsEntry })
            .ToListAsync(ct);

        // Join in-memory
        return [.. flat.Select(m =>
        {
            // Each row does a linear scan of both lists, and a batch match takes priority over a
            // serial match.
            var bn = batchNumberSetup.FirstOrDefault(x => x.ItemCode == m.ItemCode && x.SysNumber == m.SysNumber);
            var sn = serialNumberSetup.FirstOrDefault(x => x.ItemCode == m.ItemCode && x.SysNumber == m.SysNumber);
            // Example: item X with system number 5 found only in SerialNumbers gives IsSerial true
            // and the serial's DistNumber; a row with no match keeps its own values.
            return m with
            {
                DistNumber = bn?.DistNumber ?? sn?.DistNumber ?? m.DistNumber,
                AbsEntry   = bn?.AbsEntry ?? sn?.AbsEntry ?? m.AbsEntry,
                IsSerial   = bn is null && sn is not null,
                BatchStatus = bn?.Status ?? m.BatchStatus
            };
        })];
    }

    #endregion
}
