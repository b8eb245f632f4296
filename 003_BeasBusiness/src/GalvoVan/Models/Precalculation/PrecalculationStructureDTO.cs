/*
 * Flat transfer shape for one line of a precalculation structure, identified by PrecalculationId
 * together with BuchnrId. One line holds item, operation, time and cost values side by side. The
 * nullable numbers let a missing value stay distinct from zero, while the bool flags default to
 * false when unset.
 */
using System;
namespace BeasBusiness.Models.Precalculation
{
    public class PrecalculationStructureDto
    {
        /// <summary>
        /// Both identifiers are required, so an instance cannot be built without the pair.
        /// </summary>
        public required int PrecalculationId { get; set; }
        public required int BuchnrId { get; set; }
        /// <summary>
        /// Level, LineType and Position are nullable, so a line can exist without a place in the
        /// tree.
        /// </summary>
        public int? Level { get; set; }
        public int? LineType { get; set; }
        public string? BitmapName { get; set; }
        public int? Color { get; set; }
        public int? Position { get; set; }
        public string? PositionText { get; set; }
        public string? ItemCode { get; set; }
        public string? Description { get; set; }
        public string? Info { get; set; }
        public string? MatchCode { get; set; }
        public string? DrawingNumber { get; set; }
        /// <summary>
        /// Quantity with Unit and InputQuantity with InputUnit are separate pairs. No conversion
        /// between them happens here.
        /// </summary>
        public decimal? Quantity { get; set; }
        public string? Unit { get; set; }
        public decimal? InputQuantity { get; set; }
        public string? InputUnit { get; set; }
        public decimal? UseFactor { get; set; }
        public string? OperationCode { get; set; }
        public string? ResourceCode { get; set; }
        public string? CostCenter { get; set; }
        public decimal? SetupTime { get; set; }
        public decimal? ProcessTime { get; set; }
        public decimal? TotalTime { get; set; }
        /// <summary>
        /// Full and marginal cost values appear as separate members throughout, and nothing here
        /// derives one from the other.
        /// </summary>
        public decimal? FullCostPerUnit { get; set; }
        public decimal? MarginalCostPerUnit { get; set; }
        public decimal? FullCostValue { get; set; }
        public string? Din { get; set; }
        public string? MaterialGroup { get; set; }
        public string? RawMaterial { get; set; }
        public decimal? MaterialCost { get; set; }
        public int? RoundType { get; set; }
        public int? CostArea { get; set; }
        public decimal? SchemaValue { get; set; }
        public decimal? SchemaValueMarginal { get; set; }
        public decimal? LaborMachineCost { get; set; }
        public decimal? LaborMachineCostMarginal { get; set; }
        public decimal? CostOfGoodsSold { get; set; }
        public decimal? CostOfGoodsSoldMarginal { get; set; }
        public string? CostElementKind { get; set; }
        public decimal? PurchasePrice { get; set; }
        public string? EvaluationProcessing { get; set; }
        public decimal? OperationMarginalCost { get; set; }
        public decimal? OperationFullCost { get; set; }
        public decimal? TrGk { get; set; }
        public decimal? TnGk { get; set; }
        public decimal? ThGk { get; set; }
        public decimal? PGk { get; set; }
        public decimal? TrVk { get; set; }
        public decimal? TnVk { get; set; }
        public decimal? ThVk { get; set; }
        public decimal? PVk { get; set; }
        public decimal? Tges1 { get; set; }
        /// <summary>
        /// Starts as an empty array rather than null. Its length is not fixed here, and single
        /// entries may be null.
        /// </summary>
        public decimal?[] UserFormulas { get; set; } = [];
        public decimal? TransportPrice { get; set; }
        /// <summary>
        /// Active and InvisibleInPrecalculation are plain bools, so an unset value reads as false.
        /// </summary>
        public bool Active { get; set; }
        public decimal? TotalQuantity { get; set; }
        public decimal? TotalQuantityInventory { get; set; }
        public bool InvisibleInPrecalculation { get; set; }
        /// <summary>
        /// No check here keeps ValidFrom before ValidTo.
        /// </summary>
        public DateTime? ValidFrom { get; set; }
        public DateTime? ValidTo { get; set; }
        public string? Version { get; set; }
        public string? ShortVariant { get; set; }

    }
}
