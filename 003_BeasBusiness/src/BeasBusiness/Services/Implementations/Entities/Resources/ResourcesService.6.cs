/*
 * Gathers every reference to a resource code from operations, item routings and work-order
 * routings, and flattens them into one list of usage entries tagged by category. It also loads the
 * consumables tied to a resource, joined with item names. All queries use the shared context
 * without change tracking and run one after another. Of the constructor dependencies, only the
 * context is used here.
 */
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using BeasBusiness.Services.Infrastructure;
using Microsoft.Extensions.Logging;

namespace BeasBusiness.Services.Implementations.Entities.Resources;



public partial class ResourcesService(
    Models.BeasContext beasContext,
    PagingService pagingService,
    IMemoryCache cache,
    ILogger<ResourcesService> logger,
    IResourceCacheService resourceCache)
    : IResourcesRepository
{
    /// <summary>
    /// The result keeps the sources in a fixed order: operations, then item routings, then work
    /// orders, each sorted by its own keys. When nothing matches, it returns an empty list rather
    /// than null.
    /// </summary>
    public async Task<List<BeasBusiness.Models.Resource.ResourceUsageEntryDto>> GetUsageReferences(string code)
    {

        // 3 query Sequenciais, não vale a pena o overhead do Parallel.For
        var operations = await beasContext.Operations
            .AsNoTracking()
            .Where(o => o.ResourceId == code)
            .OrderBy(o => o.Code)
            .Select(o => new { o.Code, o.Description })
            .ToListAsync();

        // Operations carry no parent record, so Context stays null and the operation code serves
        // as Reference.
        var fromOperations = operations.Select(o => new Models.Resource.ResourceUsageEntryDto
        {
            Category = "OPERATION",
            Context = null,
            Reference = o.Code,
            Description = o.Description
        }).ToList();

        var routings = await beasContext.ItemRoutings
            .AsNoTracking()
            .Where(r => r.ResourceCode == code)
            .OrderBy(r => r.ItemCode)
            .ThenBy(r => r.PositionId)
            .Select(r => new { r.ItemCode, r.PositionId, r.OperationDescription })
            .ToListAsync();

        // PositionId is stringified so every category fits the same string Reference field.
        var fromRoutings = routings.Select(r => new Models.Resource.ResourceUsageEntryDto
        {
            Category = "ITEM_ROUTING",
            Context = r.ItemCode,
            Reference = r.PositionId.ToString(),
            Description = r.OperationDescription
        }).ToList();

        var workOrders = await beasContext.WorkOrderRoutings
            .AsNoTracking()
            .Where(w => w.ResourceId == code)
            .OrderBy(w => w.DocEntry)
            .ThenBy(w => w.LineNumber)
            .ThenBy(w => w.PosId)
            .Select(w => new { w.DocEntry, w.LineNumber, w.PosId, w.Description })
            .ToListAsync();

        // Context joins document and line, so DocEntry 120 with LineNumber 3 gives "120/3", and
        // PosId becomes the Reference.
        var fromWorkOrders = workOrders.Select(w => new Models.Resource.ResourceUsageEntryDto
        {
            Category = "WORK_ORDER",
            Context = $"{w.DocEntry}/{w.LineNumber}",
            Reference = w.PosId.ToString(),
            Description = w.Description
        }).ToList();

        // The capacity is presized to the sum of the three counts, so the three AddRange calls
        // need no reallocation.
        var combined = new List<Models.Resource.ResourceUsageEntryDto>(
            fromOperations.Count + fromRoutings.Count + fromWorkOrders.Count);
        combined.AddRange(fromOperations);
        combined.AddRange(fromRoutings);
        combined.AddRange(fromWorkOrders);

        return combined;
    }


    private async Task<List<Models.Resource.ResourceConsumableDto>> GetConsumablesAsync(string aplatzId)
    {
        // This is an inner join, so a consumable whose ItemCode has no Items row is left out.
        // AplatzId is trimmed only in the output.
        var consumables = await beasContext.ResourceConsumables
            .AsNoTracking()
            .Where(c => c.AplatzId == aplatzId)
            .Join(
                beasContext.Items,
                c => c.ItemCode,
                i => i.ItemCode,
                (c, i) => new Models.Resource.ResourceConsumableDto
                {
                    AplatzId = c.AplatzId.Trim(),
                    ItemCode = c.ItemCode,
                    ItemName = i.ItemName,
                    Info = c.Info
                })
            .OrderBy(c => c.ItemCode)
            .ToListAsync();
        return consumables;
    }
}
