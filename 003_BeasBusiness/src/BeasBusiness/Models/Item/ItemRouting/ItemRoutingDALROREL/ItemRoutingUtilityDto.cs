/*
 * Transfer shape for one utility line of an item routing position, identified by ItemCode,
 * PositionId and UtilityPositionId. Data-annotation attributes bound only these three key fields;
 * the remaining members are optional values, free UDF columns and audit stamps.
 */
namespace BeasBusiness.Models.Item.ItemRouting.ItemRoutingDALROREL
{
    using System;
    using global::System.ComponentModel.DataAnnotations;

    public class ItemRoutingUtilityDto
    {
        /// <summary>
        /// MinLength(1) rejects an empty string when data annotations are validated; a single space
        /// still passes, and null is not rejected by this attribute.
        /// </summary>
        [MinLength(1)]
        public required string ItemCode { get; set; }
        /// <summary>
        /// PositionId must be at least 1, while UtilityPositionId accepts 0, so 0 is a valid
        /// utility position but not a valid routing position.
        /// </summary>
        [Range(1, int.MaxValue)]
        public required int PositionId { get; set; }

        [Range(0, int.MaxValue)]
        public required int UtilityPositionId { get; set; }

        public string? ResourceType { get; set; }
        public int? SortPosition { get; set; }
        public bool IsActive { get; set; }
        public string ToolCode { get; set; }
        public string ToolTypeId { get; set; }
        public string Description { get; set; }
        public string DrawingNumber { get; set; }
        public int? Quantity { get; set; }
        public decimal? SetupTime { get; set; }
        public decimal? ProcessTime { get; set; }
        public decimal? QuantityPer { get; set; }
        public int? QuantityTimePer { get; set; }
        public string AdditionalInfo { get; set; }
        public decimal? Count { get; set; }
        public decimal? Yield { get; set; }
        public string TimeTypeId { get; set; }
        public int? WaitTime { get; set; }
        public int? WaitTimeType { get; set; }
        public decimal? Share { get; set; }
        public int? Alternative { get; set; }
        public string WorkGroupType { get; set; }
        public int? OptimizedId { get; set; }
        public int? IgnoreOwnResourcePrice { get; set; }
        public int? AllowManualChange { get; set; }
        public decimal? QuantityScrap { get; set; }
        public string UDF1 { get; set; }
        public string UDF2 { get; set; }
        public string UDF3 { get; set; }
        public string UDF4 { get; set; }
        public string UDF5 { get; set; }
        public string UDF6 { get; set; }
        public string UDF7 { get; set; }
        public string UDF8 { get; set; }
        public string UDF9 { get; set; }
        public string UDF10 { get; set; }
        public string UDF11 { get; set; }
        public string UDF12 { get; set; }
        public string UDF13 { get; set; }
        public string UDF14 { get; set; }
        public string UDF15 { get; set; }
        /// <summary>
        /// The audit stamps are nullable and carry no validation attributes.
        /// </summary>
        public DateTime? CreatedTimestamp { get; set; }
        public string? CreatedUser { get; set; }
        public DateTime? ModifiedTimestamp { get; set; }
        public string? ModifiedUser { get; set; }
    }
}
