/*
 * Transfer shape of a warehouse rule header: Code and Type, Description, and the stamps held in
 * WarehouseRuleDB.
 */
namespace BeasBusiness.Models.Warehouse.WarehouseRule
{
    public class WarehouseRuleDto
    {
        public required string Code { get; set; }
        public required string Type { get; set; }
        public string? Description { get; set; }
        public DateTime? CreatedTimestamp { get; set; }
        public string? CreatedUser { get; set; }
        public DateTime? ModifiedTimestamp { get; set; }
        public string? ModifiedUser { get; set; }
    }
}
