using BeasBusiness.Data;
using BeasBusiness.Models.QcOrder;
using BeasBusiness.Others.Exceptions;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.QcOrders;

// Shared guard for every path that changes a sample of a QC order.
internal static class QcOrderSampleChanges
{
    // Loads the header and refuses a closed or released order — its samples are frozen.
    internal static async Task<QcOrderDB> LoadOpenOrderAsync(BeasDbContext beasContext, string chargeId, int documentNumber)
    {
        // ToListAsync, not SingleAsync(), so a duplicate header is reported as such
        // instead of surfacing as an InvalidOperationException with EF's message.
        List<QcOrderDB> headers = await beasContext.QcOrders
            .Where(o => o.ChargeId == chargeId && o.DocumentNumber == documentNumber)
            .ToListAsync();
        // No header under charge and document number means the order does not exist; the exception
        // carries both key parts.
        if (headers.Count == 0)
            throw new EntityNotFoundException("QC_ORDER", new object[] { chargeId, documentNumber });
        // Several rows share charge and document number across generations, and the sample guard
        // cannot tell which one is meant.
        if (headers.Count > 1)
            throw new InvalidOperationException(
                $"QC Order '{chargeId}' has several generations; its samples cannot be changed here.");

        // Exactly one header remains here, so index 0 is that order.
        QcOrderDB header = headers[0];
        if (QcOrderFlags.IsClosed(header.ClosedFlag))
            throw new InvalidOperationException($"QC Order '{chargeId}' is closed — its samples can no longer be changed.");
        // A null release counts as 0, so only a release of 1 or more freezes the samples.
        if ((header.Release ?? 0) >= 1)
            throw new InvalidOperationException($"QC Order '{chargeId}' is released — its samples can no longer be changed.");
        return header;
    }
}
