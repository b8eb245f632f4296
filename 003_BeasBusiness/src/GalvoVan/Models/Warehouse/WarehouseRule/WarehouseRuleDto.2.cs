/*
 * Public shape of a warehouse rule header: the code and type key plus a description.
 */
using System;

namespace BeasBusiness.Models.Warehouse.WarehouseRule
{
    public class WarehouseRuleDto
    {
        public required string Code { get; set; }
        public required string Type { get; set; }
        public string? Description { get; set; }
    }
}
