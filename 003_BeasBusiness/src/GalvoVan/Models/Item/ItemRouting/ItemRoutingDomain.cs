/*
 * A plain in-memory model of one item routing position, carrying the same business fields as the
 * BEAS_APL entity. Its only behavior is Validate, which checks that ItemCode and ResourceCode are
 * present. It reports every failure at once by throwing a single ValidationException. Callers are
 * expected to fill the properties first and then call Validate before acting on the object.
 */
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace BeasBusiness.Models.Item.ItemRouting {
    /// <summary>
    /// Unlike the entity, this class has no table mapping, key attributes or navigation, so
    /// equality and persistence depend entirely on the code that uses it.
    /// </summary>
    internal class ItemRoutingDomain {
        /// <summary>
        /// The required modifier only forces an assignment at creation time; Validate is what
        /// rejects empty or whitespace values.
        /// </summary>
        public required string ItemCode { get; set; }

        public required int PositionId { get; set; }

        public string? PositionText { get; set; }

        public string? OperationCode { get; set; }

        public string? OperationDescription { get; set; }

        public string? OperationType { get; set; }

        public string? ResourceCode { get; set; }

        /// <summary>
        /// SetupTime and ProcessTime are non-nullable here, while the matching entity columns are
        /// nullable. A null column has no direct counterpart in this class, and an unset value
        /// reads as 0.
        /// </summary>
        public decimal SetupTime { get; set; }

        public decimal ProcessTime { get; set; }

        public DateTime? DateFrom { get; set; }

        public DateTime? DateTo { get; set; }

        public string? IVersionFrom { get; set; }

        public string? IVersionTo { get; set; }

        public string? IVersionRange { get; set; }

        public decimal? ScrapPercent { get; set; }

        public decimal? ScrapFixedQty { get; set; }

        public decimal? FactorPerProductionUoM { get; set; }

        public string? ConfirmInUnits { get; set; }

        public int? SlaveOpBelongsToMaster { get; set; }

        public string? Flags { get; set; }

        public string? ShortVariantDef { get; set; }

        public string? BitmapName { get; set; }

        public int? ColorId { get; set; }

        public int? NonSynchronized { get; set; }

        public string? CostCenterId { get; set; }

        public string? TimeRecordingFlag { get; set; }

        public DateTime? TimeRecordingDate { get; set; }

        public decimal? SetupTime2 { get; set; }

        public decimal? AuxiliaryTime { get; set; }

        public decimal? PostProcessTime { get; set; }

        public decimal? Yield { get; set; }

        public decimal? Quantity { get; set; }

        public decimal? OverlapLimit { get; set; }

        public decimal? LotSize { get; set; }

        public decimal? PartialLotSize { get; set; }

        public string? WageGroup { get; set; }

        public string? ProcessingType { get; set; }

        public string? ProcessingTypeId { get; set; }

        public int? MultiMachineOperator { get; set; }

        public string? MultiMachineAllocation { get; set; }

        public decimal? MultiMachineAllocationQty { get; set; }

        public string? TimeType { get; set; }

        public int? QuantityPerTime { get; set; }

        public string? BdeFlag { get; set; }

        public string? ActiveFormula { get; set; }

        public string? Formula { get; set; }

        public string? CaftInfo { get; set; }

        public string? QualityControlId { get; set; }

        public string? VendorCode { get; set; }

        public decimal? ConfirmFactor { get; set; }

        public string? SubcontractItemCode { get; set; }

        public string? SubcontractFlag { get; set; }

        public decimal? SubcontractPrice { get; set; }

        public decimal? SubcontractPricePer { get; set; }

        public decimal? SubcontractMinPrice { get; set; }

        public decimal? SubcontractTransportPrice { get; set; }

        public int? SubcontractTransportPriceType { get; set; }

        public string? SubcontractCurrency { get; set; }

        public string? TimeTypeId { get; set; }

        public string? Milestone { get; set; }

        public string? SetupTimeTypeId { get; set; }

        public string? AuxiliaryTimeTypeId { get; set; }

        public string? PostProcessTimeTypeId { get; set; }

        public string? PersonnelTimeTypeId { get; set; }

        public string? Scripts { get; set; }

        public string? BeasVersion { get; set; }

        public int? SortId { get; set; }

        public string? Instructions { get; set; }

        public string? PurchaseOrderWarehouse { get; set; }

        public string? UDF1 { get; set; }

        public string? UDF2 { get; set; }

        public string? UDF3 { get; set; }

        public string? UDF4 { get; set; }

        public string? UDF5 { get; set; }

        public string? UDF6 { get; set; }

        public string? UDF7 { get; set; }

        public string? UDF8 { get; set; }

        public string? UDF9 { get; set; }

        public string? UDF10 { get; set; }

        public string? UDF11 { get; set; }

        public string? UDF12 { get; set; }

        public string? UDF13 { get; set; }

        public string? UDF14 { get; set; }

        public string? UDF15 { get; set; }

        /// <summary>
        /// Collects all failures before throwing, so a caller sees every missing field at once
        /// instead of fixing them one by one. The method returns normally when nothing is wrong.
        /// PositionId is not checked, so 0 or a negative value passes.
        /// </summary>
        public void Validate() {
            var errors = new List<string>();
            // IsNullOrWhiteSpace treats null, an empty string and a string of only spaces alike.
            // For example, an ItemCode of three spaces fails this check.
            if (string.IsNullOrWhiteSpace(ItemCode)) errors.Add("ItemCode is required.");
            // ResourceCode is optional in the entity but mandatory here, so a row loaded with a
            // null ResourceCode fails validation after it is copied into this class.
            if (string.IsNullOrWhiteSpace(ResourceCode)) errors.Add("ResourceCode is required.");
            // The messages are joined with single spaces. For example, with both fields blank the
            // exception text is "ItemCode is required. ResourceCode is required."
            if (errors.Count > 0)
                throw new ValidationException(string.Join(" ", errors));
        }
    }
}
