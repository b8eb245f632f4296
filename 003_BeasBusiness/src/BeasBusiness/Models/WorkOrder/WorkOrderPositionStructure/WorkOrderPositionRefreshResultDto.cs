namespace BeasBusiness.Models.WorkOrder.WorkOrderPositionStructure
{
    /// <summary>
    /// Result of an explicit BOM/routing structure refresh.
    /// </summary>
    public class WorkOrderPositionRefreshResultDto
    {
        /// <summary>
        /// The refreshed work-order document entry.
        /// </summary>
        public required int DocEntry { get; set; }

        /// <summary>
        /// The explicitly selected production-order line.
        /// </summary>
        public required int LineNumber { get; set; }

        /// <summary>
        /// The item master behaviour actually applied.
        /// </summary>
        public required string AppliedBehaviour { get; set; }

        /// <summary>
        /// The lines whose structure was made current.
        /// </summary>
        public IReadOnlyList<int> AffectedLineNumbers { get; set; } = Array.Empty<int>();

        /// <summary>
        /// Whether the generic BOM sync engine ran.
        /// </summary>
        public bool RefreshedBom { get; set; }

        /// <summary>
        /// Whether the routing sync engine ran.
        /// </summary>
        public bool RefreshedRouting { get; set; }
    }
}
