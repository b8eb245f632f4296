/*
 * Domain copy of a warehouse rule header, holding the code and type key plus a description.
 */
using System;

namespace BeasBusiness.Models.Warehouse.WarehouseRule
{
    public class WarehouseRuleDomain
    {
        public required string Code { get; set; }
        public required string Type { get; set; }
        public string? Description { get; set; }
    }
}
