/*
 * Carries one alternative position of an operation as plain data, with no behaviour or validation
 * of its own. OperationCode and AlternativePositionId are the only required members, so every
 * object initializer must set both. Every other value except IsActive is nullable, and null there
 * means no value was given.
 */
namespace BeasBusiness.Models.Operation.OperationDALROREL
{
    public class OperationAlternativeDto
    {
        public required string OperationCode { get; set; }
        /// <summary>
        /// Together with OperationCode, this is the only member callers must set. Zero or a
        /// negative number is accepted, since nothing here checks its range.
        /// </summary>
        public required int AlternativePositionId { get; set; }
        public string? ResourceType { get; set; }
        public int? SortPosition { get; set; }
        /// <summary>
        /// Unlike the fields around it, this flag is not nullable, so an instance built without
        /// setting it reads as false rather than as unknown.
        /// </summary>
        public bool IsActive { get; set; }
        public string? ToolCode { get; set; }
        public string? Description { get; set; }
        public string? BitmapId { get; set; }
        public int? ColorId { get; set; }
        public int? Quantity { get; set; }
        public decimal? SetupTime { get; set; }
        public decimal? ProcessTime { get; set; }
        public decimal? QuantityPer { get; set; }
        public int? QuantityTimePer { get; set; }
        public string? AdditionalInfo { get; set; }
        public decimal? Count { get; set; }
        public decimal? Yield { get; set; }
        public string? TimeTypeId { get; set; }
        public int? WaitTime { get; set; }
        public int? WaitTimeType { get; set; }
        public decimal? Share { get; set; }
        public int? Alternative { get; set; }
        public string? WorkGroupType { get; set; }
        public int? OptimizedId { get; set; }
        public int? IgnoreOwnResourcePrice { get; set; }
        public int? AllowManualChange { get; set; }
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
        /// The audit members have the same names as OperationDB's properties for the ERFTSTAMP,
        /// ERFUSER, ANDTSTAMP and ANDUSER columns; nothing in this class sets them.
        /// </summary>
        public DateTime? CreatedTimestamp { get; set; }
        public string? CreatedUser { get; set; }
        public DateTime? ModifiedTimestamp { get; set; }
        public string? ModifiedUser { get; set; }
    }
}
