/*
 * Carries the same properties as PrecalculationDB, with matching names and types, as a public
 * class. It has no column, length or precision attributes, so none of the entity's size limits are
 * checked here.
 */
namespace BeasBusiness.Models.Precalculation
{
    public class PrecalculationDto
    {
        /// <summary>
        /// required forces every object initializer to set Id. This matches the entity, whose key
        /// is supplied by the caller rather than generated.
        /// </summary>
        public required int Id { get; set; }
        public int? PrecalcNumber { get; set; }
        public int? QuotationNumber { get; set; }
        public int? DocEntry { get; set; }
        public int? DocNum { get; set; }
        public string? CustomerCode { get; set; }
        public string? CustomerName { get; set; }
        public DateTime? CompletionDate { get; set; }
        public string? SalesOrder { get; set; }
        public string? ProductionOrder { get; set; }
        /// <summary>
        /// Description is required but has no length bound here, while the BEZ column holds at most
        /// 255 characters.
        /// </summary>
        public required string Description { get; set; }
        public string? ItemCode { get; set; }
        public string? Version { get; set; }
        public string? DrawingNumber { get; set; }
        public string? RoutingId { get; set; }
        public string? BomItemCode { get; set; }
        public string? CustomerItemCode { get; set; }
        public string? CustomerDrawingNumber { get; set; }
        /// <summary>
        /// Info and NotificationInfo are the two values PrecalculationDomain.Validate caps at 255
        /// characters, so a 256-character Info yields a ValidationException there.
        /// </summary>
        public string? Info { get; set; }
        public string? NotificationInfo { get; set; }
        public decimal? Price1 { get; set; }
        public decimal? Price2 { get; set; }
        public decimal? Price3 { get; set; }
        public decimal? Price4 { get; set; }
        public decimal? Quantity1 { get; set; }
        public decimal? Quantity2 { get; set; }
        public decimal? Quantity3 { get; set; }
        public decimal? Quantity4 { get; set; }
        public decimal? NetWeight { get; set; }
        public decimal? GrossWeight { get; set; }
        public string? WeightUoM { get; set; }
        public DateTime? ValuationDate { get; set; }
        public string? Project { get; set; }
        public int? BranchId { get; set; }
        public string? BranchName { get; set; }
        public string? WarehouseCode { get; set; }
        public string? CostRate { get; set; }
        public int? DisplayLos { get; set; }
        public DateTime? CreatedTimestamp { get; set; }
        public string? CreatedUser { get; set; }
        public DateTime? ModifiedTimestamp { get; set; }
        public string? ModifiedUser { get; set; }
    }
}
