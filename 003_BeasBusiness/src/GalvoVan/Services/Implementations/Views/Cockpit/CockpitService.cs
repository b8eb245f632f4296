/*
 * Builds LINQ filter expressions over resources by their current state and maps resources to
 * display rows with a capacity text. The status predicate checks each resource's time receipts and
 * any interruption with StatusId 0 whose date window contains the given moment, reading both sets
 * through beasContext inside the expression. ToResourceDto looks up the resource's normalized key
 * in two aggregate dictionaries. IsSelectedWorkOrderLine tests whether a document entry and line
 * number pair was selected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using BeasBusiness.Data;
using BeasBusiness.Models.Cockpit;
using BeasBusiness.Models.Interruption;
using BeasBusiness.Models.Resource;
using BeasBusiness.Models.WorkOrder.WorkOrderTimeReceipt;
using BeasBusiness.Others.Shared;
using BeasBusiness.Services.Repositories.Views;
using LinqKit;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Views.Cockpit
{
    public partial class CockpitService : ICockpitRepository
    {
        /// <summary>
        /// Status filter for resources at the given moment:
        /// "P" = has time receipts and no open interruption,
        /// "I" = has an open interruption,
        /// "W" = no time receipts and no open interruption.
        /// Any other value yields no filter. With <paramref name="exclude"/> the filter is negated.
        /// </summary>
        private Expression<Func<ResourceDB, bool>>? BuildStatusPredicate(string value, string field, string strategy, bool exclude, DateTime now)
        {
            Expression<Func<ResourceDB, bool>>? predicate;
            switch (value)
            {
                case "P":
                    // The beasContext counts sit inside the expression tree, so they are evaluated
                    // only when the query using this predicate runs. Missing interruption dates
                    // become sentinel bounds, so an interruption with both dates null counts as
                    // open at any moment.
                    predicate = r => beasContext.WorkOrderTimeReceipts.Count(t => t.ResourceId == r.Code) > 0
                        && beasContext.Interruptions.Count(i => i.AplatzId == r.Code
                            && i.StatusId == 0
                            && (i.DateFrom ?? InterruptionSentinel.UnboundedStart) <= now
                            && (i.DateTo ?? InterruptionSentinel.IndefiniteEnd) >= now) == 0;
                    break;
                case "I":
                    predicate = r => beasContext.Interruptions.Count(i => i.AplatzId == r.Code
                        && i.StatusId == 0
                        && (i.DateFrom ?? InterruptionSentinel.UnboundedStart) <= now
                        && (i.DateTo ?? InterruptionSentinel.IndefiniteEnd) >= now) > 0;
                    break;
                case "W":
                    predicate = r => beasContext.WorkOrderTimeReceipts.Count(t => t.ResourceId == r.Code) == 0
                        && beasContext.Interruptions.Count(i => i.AplatzId == r.Code
                            && i.StatusId == 0
                            && (i.DateFrom ?? InterruptionSentinel.UnboundedStart) <= now
                            && (i.DateTo ?? InterruptionSentinel.IndefiniteEnd) >= now) == 0;
                    break;
                default:
                    predicate = null;
                    break;
            }

            // Unrecognized values, such as "X", return null even when exclude is set, so the
            // caller applies no status filter at all.
            if (predicate == null)
                return null;

            if (exclude)
            {
                // The negated body still refers to the original parameter, so the new lambda must
                // reuse it; a fresh parameter would leave the body's reference unbound.
                var parameter = predicate.Parameters[0];
                return Expression.Lambda<Func<ResourceDB, bool>>(Expression.Not(predicate.Body), parameter);
            }

            return predicate;
        }

        /// <summary>
        /// Maps a (Id, Description, Status) resource to its display row; capacity is
        /// "actual/planned", with 0 where the resource has no aggregated time.
        /// </summary>
        private static ResourceDto ToResourceDto((string Id, string Description, string Status) resource,
            Dictionary<string, decimal> actualByResource,
            Dictionary<string, decimal> plannedByResource)
        {
            // Lookups use the normalized key, while the returned row keeps the raw Id.
            var key = NormalizeResourceKey(resource.Id);
            var actual = actualByResource.TryGetValue(key, out var actualValue) ? actualValue : 0m;
            var planned = plannedByResource.TryGetValue(key, out var plannedValue) ? plannedValue : 0m;
            // With actual 3 and planned 8 the text is FormatCapacity(3), a slash, then
            // FormatCapacity(8); a resource found in neither dictionary formats 0 on both sides.
            var capacity = FormatCapacity(actual) + "/" + FormatCapacity(planned);
            return new ResourceDto
            {
                Id = resource.Id,
                Description = resource.Description,
                Status = resource.Status,
                Capacity = capacity
            };
        }

        private static bool IsSelectedWorkOrderLine(HashSet<(int, int)> woKeys, int docEntry, int lineNumber)
        {
            // The value tuple matches only when both the document entry and the line number are
            // equal.
            return woKeys.Contains((docEntry, lineNumber));
        }
    }
}
