namespace BeasBusiness.Models.Warehouse.WarehouseRule
{
    /// <summary>
    /// Duplicate request: new rule Code and its header Description.
    /// </summary>
    public class WarehouseRuleDuplicateDto
    {
        /// <summary>New rule code</summary>
        public required string Code { get; set; }
        /// <summary>
        /// Description is optional and becomes the header text of the new copy.
        /// </summary>
        public string? Description { get; set; }
    }

    /// <summary>
    /// Reorder request for the lines of one rule, identified by Code and Type.
    /// </summary>
    public class WarehouseRuleLineReorderDto
    {
        public required string Code { get; set; }
        public required string Type { get; set; }
        /// <summary>Every LineId of the rule, in the new display order.</summary>
        public required List<int> OrderedLineIds { get; set; }
    }
}
