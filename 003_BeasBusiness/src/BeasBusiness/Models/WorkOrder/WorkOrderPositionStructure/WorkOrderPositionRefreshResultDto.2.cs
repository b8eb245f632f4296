/*
 * Reports what a structure refresh did: the behaviour token it applied, whether the BOM and
 * routing were refreshed, and which line numbers it touched, an empty list by default.
 */
namespace BeasBusiness.Models.WorkOrder.WorkOrderPositionStructure
{
    public class WorkOrderPositionRefreshResultDto
    {
        public required int DocEntry { get; set; }
        public required int LineNumber { get; set; }

        /// <summary>
        /// The behaviour token the refresh was applied with.
        /// </summary>
        public required string AppliedBehaviour { get; set; }

        public bool RefreshedBom { get; set; }
        public bool RefreshedRouting { get; set; }

        public IReadOnlyList<int> AffectedLineNumbers { get; set; } = [];
    }
}
