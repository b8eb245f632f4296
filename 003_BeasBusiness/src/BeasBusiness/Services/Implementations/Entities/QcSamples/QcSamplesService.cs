/*
 * Releases one QC sample measurement for the current user and returns its refreshed view. The
 * measurement is looked up by charge, document number and node. Guards then run in order: the
 * order must not be closed, the sample must not be released yet, its inspection flag must be "F",
 * and no matching plan may require a signature. Only after all checks pass are the release fields
 * stamped and saved through the shared context, and the sample is re-read through the class's Get
 * query.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.QcSample;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.QcSamples
{
    public partial class QcSamplesService : IQcSamplesRepository
    {
        /// <summary>
        /// Measurements loaded through this context are change-tracked, so setting their properties
        /// and calling SaveChangesAsync persists the release.
        /// </summary>
        private readonly BeasDbContext beasContext;

        public QcSamplesService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }

        /// <summary>
        /// Sign off the first release of a QC sample (Release = 0 → 1). Samples whose
        /// inspection plan requires an electronic signature are refused and must be
        /// released in the desktop client.
        /// </summary>
        public async Task<QcSampleDto> ReleaseAsync(string chargeId, int documentNumber, string nodeId, string currentUser)
        {
            // A missing measurement throws KeyNotFoundException before any order or plan check
            // runs.
            var measurement = await beasContext.QcOrderMeasurements
                .FirstOrDefaultAsync(m => m.ChargeId == chargeId
                                          && m.DocumentNumber == documentNumber
                                          && m.NodeId == nodeId)
                ?? throw new KeyNotFoundException(
                    $"QC sample '{nodeId}' on '{chargeId}/{documentNumber}' was not found.");

            var orderClosed = await beasContext.QcOrders
                .AnyAsync(h => h.ChargeId == chargeId
                               && h.DocumentNumber == documentNumber
                               && h.ClosedFlag == "J");

            if (orderClosed)
                throw new InvalidOperationException("This QC order is closed — the sample can no longer be released.");

            // A null Release counts as 0, so null or 0 passes while 1 or higher is refused.
            if ((measurement.Release ?? 0) >= 1)
                throw new InvalidOperationException("This sample has already been released.");

            // A null flag becomes empty and fails; Trim lets a padded value such as "F " pass.
            if ((measurement.InspectionFlag ?? "").Trim() != "F")
                throw new InvalidOperationException("The sample must be at first release (Release 1) before it can be released.");

            // Plans are matched where ItemCode equals the order's InspectionOrder and CustomerId
            // is empty; any such plan with MeasuringESignature above 0 blocks release.
            var electronicSignatureRequired = await (from h in beasContext.QcOrders
                                                     join p in beasContext.QcInspectionPlans
                                                         on h.InspectionOrder equals p.ItemCode
                                                     where h.ChargeId == chargeId
                                                           && h.DocumentNumber == documentNumber
                                                           && p.CustomerId == ""
                                                     select p)
                                                    .AnyAsync(p => p.MeasuringESignature > 0);

            if (electronicSignatureRequired)
                throw new InvalidOperationException(
                    "This inspection plan requires an electronic signature for the sample release — please release the sample in the desktop client.");

            measurement.Release = 1;
            // The user string fills both the person id and the name, and ReleaseDate takes local
            // server time.
            measurement.ReleasePersonId = currentUser;
            measurement.ReleasePersonName = currentUser;
            measurement.ReleaseDate = DateTime.Now;

            await beasContext.SaveChangesAsync();

            // FirstAsync throws if Get yields no row for these three keys.
            return await Get().FirstAsync(s => s.ChargeId == chargeId
                                               && s.DocumentNumber == documentNumber
                                               && s.NodeId == nodeId);
        }
    }
}
