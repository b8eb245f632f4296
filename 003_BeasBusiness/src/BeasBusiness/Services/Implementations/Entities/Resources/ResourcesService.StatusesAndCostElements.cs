/*
 * Resource queries and updates. BuildStatusesQuery derives a one-letter status for each non-group
 * resource from downtimes and time receipts. GetSchedulingPeriodDaysAsync turns a system setting
 * into a day count. UpdateCostElementsAsync copies time-type codes from a resource onto its
 * routing operations, either all of them or only blank ones, through ApplyCostElement and the mode
 * parser. OrderDispatchRows and NormalizeResourceCode are stateless helpers.
 */
using System.Globalization;
using BeasBusiness.Models.ChangeLog;
using BeasBusiness.Models.Resource.ResourceDowntime;
using BeasBusiness.Models.WorkOrder.WorkOrderTimeReceipt;
using BeasBusiness.Others.Exceptions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BeasBusiness.Data;
using BeasBusiness.Models.Resource;
using BeasBusiness.Others.Shared;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Resources;


public partial class ResourcesService : IResourcesRepository
{
    internal IQueryable<ResourceStatusDto> BuildStatusesQuery()
        {
            // Captured once so every resource is compared against the same local-time instant.
            var now = DateTime.Now;

            return beasContext.Resources
                .AsNoTracking()
                .Where(r => (r.IsGroupResource ?? "N") != "J" && (r.IsGroupResource ?? "N") != "Y")
                .Select(r => new
                {
                    r.Code,
                    HasActiveDowntime = beasContext.ResourceDowntimes.Any(d =>
                           d.ResourceCode == r.Code
                        && (d.StatusId ?? 0) <= 0
                        && (d.DateFrom ?? InterruptionSentinel.UnboundedStart) <= now
                        && (d.DateTo   ?? InterruptionSentinel.IndefiniteEnd)  >= now),
                    HasTimeStamp = beasContext.WorkOrderTimeReceipts.Any(t => t.ResourceId == r.Code)
                })
                .Select(x => new ResourceStatusDto
                {
                    Code   = x.Code.Trim(),
                    Status = x.HasActiveDowntime ? "I" : x.HasTimeStamp ? "P" : "W"
                });
        }

        public async Task<int> GetSchedulingPeriodDaysAsync()
        {
            // Takes the first matching setup value; when there is no row the value is null, which
            // the check below turns into the default of 8.
            string variableValue = await beasContext.BeasSysSetup
                .AsNoTracking()
                .Where(x => x.User == "" && x.VariableId == "fert_kapanztag")
                .Select(x => x.Value)
                .FirstOrDefaultAsync();
            int days = 0;
            // A positive setting gains one day, so "7" gives 8. A missing, unparsable, zero or
            // negative value also gives 8.
            return !int.TryParse(variableValue?.Trim(), out days) || days <= 0 ? 8 : days + 1;
        }

        public async Task<int> UpdateCostElementsAsync(string code, string mode, string currentUser)
        {
            // Parsed before any query, so an unknown mode fails without touching the database.
            bool onlyEmpty = ParseUpdateCostElementsMode(mode);

            string trimmedCode = code.Trim();

            // Looked up by exact match on the trimmed code, and untracked because it is only read.
            var resource = await beasContext.Resources
                .AsNoTracking()
                .FirstOrDefaultAsync(x => x.Code == trimmedCode);

            // A missing resource throws before any operation is read or changed.
            if (resource is null)
            {
                throw new ArgumentException($"Resource '{trimmedCode}' does not exist.");
            }

            // Tracked, unlike the resource, so the assignments below are saved by
            // SaveChangesAsync.
            var operations = await beasContext.ItemRoutings
                .Where(x => x.ResourceCode == trimmedCode)
                .ToListAsync();

            // One timestamp is shared by every operation changed in this call.
            DateTime now = DateTime.Now;
            int updated = 0;

            // Each operation goes through all five fields; |= on bool does not short-circuit, so a
            // change in the first field does not stop the others from being applied.
            foreach (var operation in operations)
            {
                bool changed = false;
                changed |= ApplyCostElement(resource.ProcessingTimeTypeId, operation.SetupTimeTypeId, onlyEmpty, value => operation.SetupTimeTypeId = value);
                changed |= ApplyCostElement(resource.SetupTimeTypeId, operation.TimeTypeId, onlyEmpty, value => operation.TimeTypeId = value);
                changed |= ApplyCostElement(resource.PersonalTimeTypeId, operation.PersonnelTimeTypeId, onlyEmpty, value => operation.PersonnelTimeTypeId = value);
                changed |= ApplyCostElement(resource.PostProcessingTimeTypeId, operation.PostProcessTimeTypeId, onlyEmpty, value => operation.PostProcessTimeTypeId = value);
                changed |= ApplyCostElement(resource.AuxiliaryTimeTypeId, operation.AuxiliaryTimeTypeId, onlyEmpty, value => operation.AuxiliaryTimeTypeId = value);

                // Operations with no changed field keep their previous modification stamp.
                if (changed)
                {
                    operation.ModifiedTimestamp = now;
                    operation.ModifiedUser = currentUser;
                    updated++;
                }
            }

            // Runs even when nothing changed, in which case no tracked operation is marked
            // modified.
            await beasContext.SaveChangesAsync();

            // Counts operations with at least one changed field, not individual fields.
            return updated;
        }

        /// <summary>
        /// Worked cases: in EmptyOnly mode, resource "L1" against a blank operation writes "L1" and
        /// against "L2" writes nothing; in All mode, "L1" against "L2" writes "L1". The setter runs
        /// only when the trimmed values differ.
        /// </summary>
        private static bool ApplyCostElement(string? resourceValue, string? operationValue, bool onlyEmpty, Action<string> setOperationValue)
        {
            if (onlyEmpty)
            {
                // In EmptyOnly mode, an operation value is filled only when it is blank and the
                // resource has a value.
                if (string.IsNullOrWhiteSpace(resourceValue) || !string.IsNullOrWhiteSpace(operationValue))
                {
                    return false;
                }
            }

            string? targetValue = resourceValue;
            string? currentValue = operationValue;

            // Values are compared trimmed, with null as empty, so "A " against "A" writes nothing.
            if ((currentValue ?? "").Trim() == (targetValue ?? "").Trim())
            {
                return false;
            }

            setOperationValue(targetValue!);
            return true;
        }

        /// <summary>
        /// Returns whether only blank fields are filled; anything other than the two mode names,
        /// including null, throws.
        /// </summary>
        private static bool ParseUpdateCostElementsMode(string mode)
        {
            // Mode matching ignores case, so "emptyonly" selects EmptyOnly.
            if (string.Equals(mode, nameof(UpdateCostElementsMode.All), StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            if (string.Equals(mode, nameof(UpdateCostElementsMode.EmptyOnly), StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            throw new ArgumentException($"Unknown cost-elements update mode '{mode}'. Expected '{nameof(UpdateCostElementsMode.All)}' or '{nameof(UpdateCostElementsMode.EmptyOnly)}'.");
        }

    internal sealed class ResourceRecalcTarget
        {
            public string Code { get; set; } = string.Empty;
            public string? Group { get; set; }
        }

    /// <summary>
    /// Keyed like ResourceDispatchReported by DocEntry, LineNumber and OperationSequence; this one
    /// carries minutes and the other a quantity.
    /// </summary>
    internal sealed class ResourceDispatchLoad
        {
            public int DocEntry { get; set; }
            public int LineNumber { get; set; }
            public int OperationSequence { get; set; }
            public int Minutes { get; set; }
        }
    internal sealed class ResourceDispatchReported
        {
            public int DocEntry { get; set; }
            public int LineNumber { get; set; }
            public int OperationSequence { get; set; }
            public decimal Quantity { get; set; }
        }

    /// <summary>
    /// Sorts by TotalStartDate, falling back to StartDate, so rows with neither date come first;
    /// ties go by DocEntry, LineNumber and OperationSequenceInternal.
    /// </summary>
    internal static IEnumerable<ResourceDispatchDto> OrderDispatchRows(IEnumerable<ResourceDispatchDto> rows)
        {
            return rows
                .OrderBy(d => d.TotalStartDate ?? d.StartDate)
                .ThenBy(d => d.DocEntry)
                .ThenBy(d => d.LineNumber)
                .ThenBy(d => d.OperationSequenceInternal);
        }

    /// <summary>
    /// Trims and upper-cases without regard to culture, so " ab1 " becomes "AB1"; a null code
    /// throws.
    /// </summary>
    internal static string NormalizeResourceCode(string code)
    {
      return code.Trim().ToUpperInvariant();
    }
}
