/*
 * Wraps the blockage-reason and valuation catalog tables of the given context with no-tracking
 * reads, comparing codes after trimming both sides. The resolve methods return the catalog's code
 * and description as a tuple, which UpdateAsync writes onto the header. IsBlockReasonBlockingAsync
 * reads the ReleaseBlock flag from the same reason table. All three treat a null or whitespace
 * code as absent and query nothing for it.
 */
using System.ComponentModel.DataAnnotations;
using BeasBusiness.Data;
using BeasBusiness.Models.QcBlockageReason;
using BeasBusiness.Models.QcOrder;
using BeasBusiness.Models.QcOrder.QcOrderLine;
using BeasBusiness.Models.QcOrder.QcOrderMeasurement;
using BeasBusiness.Models.QcValuation;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.QcOrders;

// Resolves blockage-reason and valuation codes against their catalogs. A blank code
// resolves to nothing; an unknown code is rejected.
internal sealed class QcStatusCatalogLookup
{
    private readonly BeasDbContext beasContext;

    public QcStatusCatalogLookup(BeasDbContext beasContext) => this.beasContext = beasContext;

    // Codes compare in their trimmed form; a null stored code counts as empty.
    public static bool CodeChanged(string? stored, string incoming)
        => (stored ?? "").Trim() != incoming.Trim();

    public async Task<(string BlockReasonId, string Description)?> ResolveBlockReasonAsync(string? blockReasonId)
    {
        string id = (blockReasonId ?? "").Trim();
        if (id == "") return null;
        // Trim runs on the column inside the query, so a padded catalog code such as " A " matches
        // the request code A.
        QcBlockageReasonDB? reason = await beasContext.QcBlockageReasons.AsNoTracking()
            .FirstOrDefaultAsync(r => r.Code.Trim() == id)
            ?? throw new ValidationException($"Blockage reason '{id}' does not exist.");
        // The code returned is the catalog column as stored, not the trimmed request value.
        return (reason.Code, reason.Description);
    }

    public async Task<(string Valuation, string Description)?> ResolveValuationAsync(string? valuationId)
    {
        string id = (valuationId ?? "").Trim();
        if (id == "") return null;
        QcValuationDB? valuation = await beasContext.QcValuations.AsNoTracking()
            .FirstOrDefaultAsync(v => v.ValuationId.Trim() == id)
            ?? throw new ValidationException($"Valuation '{id}' does not exist.");
        return (valuation.ValuationId, valuation.Description);
    }

    // True when the blockage reason's ReleaseBlock flag is set (1).
    public async Task<bool> IsBlockReasonBlockingAsync(string? blockReasonId)
    {
        string id = (blockReasonId ?? "").Trim();
        if (id == "") return false;
        QcBlockageReasonDB reason = await beasContext.QcBlockageReasons.AsNoTracking()
            .FirstOrDefaultAsync(r => r.Code.Trim() == id)
            ?? throw new ValidationException($"Blockage reason '{id}' does not exist.");
        // Any value other than 1 counts as not blocking.
        return reason.ReleaseBlock == 1;
    }
}
