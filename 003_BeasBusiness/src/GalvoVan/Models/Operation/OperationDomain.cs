/*
 * Checks three operation fields against their allowed ranges and collects every failure before
 * throwing a single FieldValidationException, so callers see all the bad fields at once.
 */
using BeasBusiness.Others.Exceptions;
using System.Collections.Generic;

namespace BeasBusiness.Models.Operation
{
    internal class OperationDomain
    {
        /// <summary>
        /// This is the only negative OverlapLimit allowed: -1 passes, while -2 or -0.5 fail.
        /// </summary>
        public const decimal ParallelOverlapLimit = -1m;

        /// <summary>
        /// Uses the default ordinal comparer, so a lowercase "n" fails.
        /// </summary>
        private static readonly HashSet<string> ResourceAllocations = new() { "N", "J", "P" };

        public required string Code { get; set; }
        public decimal? NumberOfLotSizes { get; set; }
        public decimal? OverlapLimit { get; set; }
        public string? MultiMachineOccupation { get; set; }

        public void Validate()
        {
            var errors = new List<FieldError>();

            // This is a lifted comparison, so a null value yields false and passes.
            if (NumberOfLotSizes < 0)
            {
                errors.Add(new FieldError(nameof(NumberOfLotSizes), FieldRule.Range) { Min = 0 });
            }

            if (OverlapLimit < 0 && OverlapLimit != ParallelOverlapLimit)
            {
                errors.Add(new FieldError(nameof(OverlapLimit), FieldRule.Range));
            }

            if (!string.IsNullOrWhiteSpace(MultiMachineOccupation) && !ResourceAllocations.Contains(MultiMachineOccupation))
            {
                errors.Add(new FieldError(nameof(MultiMachineOccupation), FieldRule.Range));
            }

            if (errors.Count > 0)
            {
                throw new FieldValidationException(errors);
            }
        }
    }
}
