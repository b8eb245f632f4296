using BeasBusiness.Models.BatchNumber;
using BeasBusiness.Models.Document;
using BeasBusiness.Models.QcInspectionPlan;
using BeasBusiness.Models.QcOrder;
using BeasBusiness.Models.QcOrder.QcOrderCreation;
using BeasBusiness.Services.Implementations.Entities.QcOrders;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Hosting;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace BeasBusiness.Services.Implementations.Entities.QcOrderCreation
{
    /// <summary>
    /// Creates QC orders from incoming inventory documents.
    /// </summary>
    public partial class QcOrderCreationService : IQcOrderCreationRepository
    {
        sealed record DocumentOrderContext(
            QcOrderFromInventoryDocumentRequest Request, QcOrderInventoryDocumentLine Line,
            string OrderType, string ItemCode, string WhsCode, string BatchNumber,
            DocumentLineOrigin Origin, ItemHeaderFields Item, InspectionPlanMatch Plan,
            string OrderPerBatch, bool Transfers);

        /// <summary>Whether an item is serial-numbered and/or batch-managed.</summary>
        sealed record ItemNumbering(bool Serial, bool Batch);

        /// <summary>
        /// Number of samples for an order of <paramref name="quantity"/> units: taken from the item's
        /// general sampling rule with the highest starting quantity not above the order quantity,
        /// otherwise from the plan's "measure every n pieces" rate. Fails when the count exceeds
        /// <c>MaxSampleCount</c>.
        /// </summary>
        async Task<int> ResolveSampleCountAsync(QcInspectionPlanDB plan, decimal quantity)
        {
            // Empty CustomerId and ChargeId restrict this to general rules; without a rule whose
            // FromQuantity is at most the quantity, the plan's rate is used.
            QcInspectionPlanSamplingDB? sampling = await beasContext.QcInspectionPlanSamplings
                .AsNoTracking()
                .Where(s => s.ItemCode == plan.ItemCode && s.CustomerId == "" && s.ChargeId == "" && s.FromQuantity <= quantity)
                .OrderByDescending(s => s.FromQuantity)
                .FirstOrDefaultAsync();

            // Type is trimmed and null becomes empty, so only an exact "F" selects a fixed sample
            // size.
            string samplingType = (sampling?.Type ?? "").Trim();
            // A missing SampleSize or MeasurementEveryPcs counts as 0, which yields a single
            // sample. Non-fixed rates round half up, e.g. 100 units at rate 8 gives floor(12.5 +
            // 0.5) = 13 samples.
            decimal rate = sampling != null
                ? sampling.SampleSize.GetValueOrDefault()
                : plan.MeasurementEveryPcs.GetValueOrDefault();

            // "F" is a fixed sample size; otherwise the rate is one sample per that many units.
            decimal samples = rate <= 0m
                ? 1m
                : samplingType == FixedSamplingType
                    ? Math.Max(Math.Floor(rate), 1m)
                    : Math.Floor(quantity / rate + 0.5m);

            // The limit is checked on the decimal before the int cast, so very large counts are
            // rejected rather than overflowing the cast.
            if (samples > MaxSampleCount)
                throw new InvalidOperationException($"Creating this QC order would need {samples:0} samples, above the limit of {MaxSampleCount}. Adjust the inspection plan's sampling rule for item '{plan.ItemCode}'.");

            // Rounding can give zero, e.g. quantity 3 at rate 10 gives floor(0.3 + 0.5) = 0, so at
            // least one sample is always returned.
            return Math.Max((int)samples, 1);
        }
    }
}
