/*
 * Reports whether a position's structure refresh may run and, if not, which blocker and reason key
 * apply. It also gives the configured and effective behaviour, whether documents exist, which BOM
 * and routing parts would be refreshed or deleted, and which lines would be affected.
 */
namespace BeasBusiness.Models.WorkOrder.WorkOrderPositionStructure
{
    public class WorkOrderPositionRefreshCheckDto
    {
        public required int DocEntry { get; set; }
        public required int LineNumber { get; set; }

        public bool CanRefresh { get; set; }

        public WorkOrderPositionRefreshBlocker Blocker { get; set; }

        public string? ReasonKey { get; set; }

        /// <summary>The work order's stored refresh behaviour.</summary>
        public required string ConfiguredBehaviour { get; set; }

        /// <summary>The behaviour the refresh would apply now.</summary>
        public required string EffectiveBehaviour { get; set; }

        public bool DocumentsExist { get; set; }

        public bool RefreshesBom { get; set; }
        public bool RefreshesRouting { get; set; }
        public bool DeletesRemovedBom { get; set; }
        public bool DeletesRemovedRouting { get; set; }

        /// <summary>
        /// Starts empty, so a blocked check still returns a list.
        /// </summary>
        public IReadOnlyList<int> AffectedLineNumbers { get; set; } = [];
    }
}
