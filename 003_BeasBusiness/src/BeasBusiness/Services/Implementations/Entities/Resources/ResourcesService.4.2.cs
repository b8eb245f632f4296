using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using LinqKit;
using BeasBusiness.Models.Resource;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Data;
using BeasBusiness.Models.ChangeLog;
using BeasBusiness.Models.Item.ItemRouting;

namespace BeasBusiness.Services.Implementations.Entities.Resources {
    public partial class ResourcesService : IResourcesRepository {
        /// <summary>
        /// Overwrites the five <c>TimeTypeId</c> cost-elements of every routing of the given
        /// Resource by the Resource master data's cost-elements.
        ///
        /// <c>All</c> overwrites whatever is there; <c>EmptyOnly</c> fills only routings whose
        /// time-type is still empty. Returns the number of changed routings.
        /// </summary>
        public async Task<int> UpdateCostElementsAsync(string code, string mode, string currentUser) {
            // The mode is validated before any database read, so an unknown mode fails without
            // issuing queries.
            var onlyEmpty = ParseUpdateCostElementsMode(mode);
            // code must be non-null because Trim throws otherwise. The trimmed value is used both
            // for the Resource lookup and for the routing filter.
            var trimmedCode = code.Trim();

            // Read-only load: no tracking / no identity-map conflicts with the entities we
            // mutate + SaveChangesAsync below.
            var resource = await beasContext.Resources.AsNoTracking()
                .FirstOrDefaultAsync(x => x.Code == trimmedCode)
                ?? throw new ArgumentException($"Resource '{trimmedCode}' does not exist.");

            // This is a tracked load, so the setters below are picked up by change tracking. A
            // Resource with no routings returns 0.
            var operations = await beasContext.ItemRoutings
                .Where(x => x.ResourceCode == trimmedCode)
                .ToListAsync();

            // Load entities, mutate, shared ModifiedUser/ModifiedTimestamp stamp, one SaveChangesAsync.
            var now = DateTime.Now;
            var updated = 0;
            foreach (var operation in operations) {
                // Uses |= rather than || so every cost element is evaluated and written even after
                // an earlier one has changed.
                var changed = false;
                changed |= ApplyCostElement(resource.ProcessingTimeTypeId, operation.SetupTimeTypeId, onlyEmpty, value => operation.SetupTimeTypeId = value);
                changed |= ApplyCostElement(resource.SetupTimeTypeId, operation.TimeTypeId, onlyEmpty, value => operation.TimeTypeId = value);
                changed |= ApplyCostElement(resource.PersonalTimeTypeId, operation.PersonnelTimeTypeId, onlyEmpty, value => operation.PersonnelTimeTypeId = value);
                changed |= ApplyCostElement(resource.PostProcessingTimeTypeId, operation.PostProcessTimeTypeId, onlyEmpty, value => operation.PostProcessTimeTypeId = value);
                changed |= ApplyCostElement(resource.AuxiliaryTimeTypeId, operation.AuxiliaryTimeTypeId, onlyEmpty, value => operation.AuxiliaryTimeTypeId = value);
                if (changed) {
                    // Only changed operations are stamped, and all of them get the same now value,
                    // so one run shares one timestamp. DateTime.Now is local server time.
                    operation.ModifiedTimestamp = now;
                    operation.ModifiedUser = currentUser;
                    updated++;
                }
            }

            // One save commits all changed operations together. It runs even when updated is 0.
            await beasContext.SaveChangesAsync();
            return updated;
        }

        /// <summary>
        /// Writes the Resource-level cost-element into the operation through
        /// <paramref name="setOperationValue"/> when it differs; returns whether it did.
        /// In <paramref name="onlyEmpty"/> mode only an empty operation value is filled,
        /// and only with a non-empty Resource value.
        /// </summary>
        static bool ApplyCostElement(string resourceValue, string operationValue, bool onlyEmpty, Action<string> setOperationValue) {
            // In EmptyOnly mode a blank Resource value never clears anything, and an operation
            // value that is already filled is never touched. Whitespace-only counts as empty on
            // both sides.
            if (onlyEmpty && (string.IsNullOrWhiteSpace(resourceValue) || !string.IsNullOrWhiteSpace(operationValue))) {
                return false;
            }

            // Null-safe comparison that ignores surrounding whitespace.
            if ((operationValue ?? "").Trim() == (resourceValue ?? "").Trim()) {
                // Values equal after trimming count as unchanged, so " A " against "A" leaves the
                // operation and its stamp alone. Null and "" also compare equal here.
                return false;
            }

            // The Resource value is written as stored, untrimmed. In All mode a null or blank
            // Resource value clears the operation's value.
            setOperationValue(resourceValue);
            return true;
        }

        /// <summary>
        /// "All" → overwrite (false); "EmptyOnly" → fill only empty ops (true); anything
        /// else fails loudly (an unknown mode is a client bug, not something to paper over).
        /// </summary>
        static bool ParseUpdateCostElementsMode(string mode) {
            // Comparison is case-insensitive, so "all" and "ALL" are both accepted. A null mode
            // matches neither value and throws.
            if (string.Equals(mode, "All", StringComparison.OrdinalIgnoreCase)) {
                return false;
            }
            if (string.Equals(mode, "EmptyOnly", StringComparison.OrdinalIgnoreCase)) {
                return true;
            }
            throw new ArgumentException($"Unknown cost-elements update mode '{mode}'. Expected 'All' or 'EmptyOnly'.");
        }

        /// <summary>
        /// Orders by projected start (TotalStartDate, falling back to StartDate), then by
        /// DocEntry, line number and operation sequence for determinism.
        /// </summary>
        internal static IEnumerable<ResourceDispatchDto> SortDispatchRows(IEnumerable<ResourceDispatchDto> rows)
            => rows.OrderBy(d => d.TotalStartDate ?? d.StartDate)
                .ThenBy(d => d.DocEntry)
                .ThenBy(d => d.LineNumber)
                .ThenBy(d => d.OperationSequenceInternal);

        internal sealed class ResourceRecalcTarget {
            public string? Group { get; set; }
            public string Code { get; set; } = string.Empty;
        }

        /// <summary>
        /// Trim plus invariant upper-casing makes "abc " and "ABC" the same key regardless of
        /// culture.
        /// </summary>
        internal static string NormalizeCode(string code) => code.Trim().ToUpperInvariant();

        internal sealed class ResourceDispatchLoad {
            public int DocEntry { get; set; }
            public int LineNumber { get; set; }
            public int OperationSequence { get; set; }
            public int Minutes { get; set; }
        }

        internal sealed class ResourceDispatchReported {
            public int DocEntry { get; set; }
            public int LineNumber { get; set; }
            public int OperationSequence { get; set; }
            public decimal Quantity { get; set; }
        }
    }
}
