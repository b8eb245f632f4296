/*
 * Picks the inspection plan for a QC order: item references that fit the date and quantity are
 * loaded in SortId then Number order, and further criteria are checked in memory. The first
 * reference whose plan id yields a released plan wins. Only an item with no references at all
 * falls back to a plan looked up by the item code itself.
 */
using BeasBusiness.Models.QcInspectionPlan;
using BeasBusiness.Models.QcReference;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using Sap.Data.Hana;

namespace BeasBusiness.Services.Implementations.Entities.QcOrderCreation
{
    public partial class QcOrderCreationService : IQcOrderCreationRepository
    {
        private async Task<InspectionPlanMatch?> ResolveInspectionPlanAsync(string itemCode, decimal quantity, DateTime referenceDate, string orderType, string? cardCode, string? whsCode, string? version)
        {
            // Referenz-Zeilen mit übereinstimmendem Artikel vorladen und fachliche
            // Kriterien hier anwenden. Für jede Zeile wird dann gezielt der freigegebene
            // Prüfplan geholt, anstatt alle potenziellen Pläne im Speicher zu ziehen.
            var day = referenceDate.Date;
            // Captured once so every released-plan lookup uses the same timestamp.
            var now = DateTime.Now;
            // Both bounds are inclusive and a null bound is open, so quantity 5 passes a row with
            // QuantityFrom null (treated as 0) and QuantityTo 5.
            var references = await beasContext.QcReferences
                .Where(r => r.ItemCode == itemCode && (r.DateFrom == null || r.DateFrom <= day) && (r.DateTo == null || r.DateTo >= day) && (r.QuantityFrom ?? 0) <= quantity && quantity <= (r.QuantityTo ?? 9999999))
                .OrderBy(r => r.SortId)
                .ThenBy(r => r.Number)
                .ToListAsync();

            foreach (var reference in references)
            {
                // Version is only checked when the caller passes a non-blank value, and then in
                // trimmed form.
                if (!MatchesWhenSet(reference.Type, orderType) || !MatchesWhenSet(reference.CardCode, cardCode) || !MatchesWhenSet(reference.WhsCode, whsCode) || (!string.IsNullOrWhiteSpace(version) && !MatchesWhenSet(reference.Version, version.Trim())))
                {
                    continue;
                }

                var plan = await FindReleasedPlanAsync((reference.InspectionPlanId ?? "").Trim(), now);
                if (plan != null)
                {
                    return new InspectionPlanMatch(plan, reference);
                }
            }

            // Any reference for the item blocks the fallback, even one that failed the filters
            // above, so such items return null.
            var hasGenericReference = await beasContext.QcReferences.AnyAsync(r => r.ItemCode == itemCode);
            if (!hasGenericReference)
            {
                var plan = await FindReleasedPlanAsync(itemCode, now);
                if (plan != null)
                {
                    return new InspectionPlanMatch(plan, null);
                }
            }

            return null;
        }
    }
}
