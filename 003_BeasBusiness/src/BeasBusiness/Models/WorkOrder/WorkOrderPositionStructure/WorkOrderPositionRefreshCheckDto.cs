namespace BeasBusiness.Models.WorkOrder.WorkOrderPositionStructure
{
    /// <summary>
    /// Read-only BOM/routing refresh preflight result.
    /// </summary>
    public class WorkOrderPositionRefreshCheckDto
    {
        /// <summary>
        /// The selected work-order document entry.
        /// </summary>
        public required int DocEntry { get; set; }

        /// <summary>
        /// The selected production-order line.
        /// </summary>
        public required int LineNumber { get; set; }

        /// <summary>
        /// Whether the selected line may be refreshed immediately.
        /// </summary>
        public bool CanRefresh { get; set; }

        /// <summary>
        /// The escape-hatch target when refresh is not allowed.
        /// </summary>
        public WorkOrderPositionRefreshBlocker Blocker { get; set; }

        /// <summary>
        /// The localization key for the relevant blocker or warning.
        /// </summary>
        public string? ReasonKey { get; set; }

        /// <summary>
        /// The item master FormulaBehaviour value.
        /// </summary>
        public required string ConfiguredBehaviour { get; set; }

        /// <summary>
        /// The inheritance-resolved FormulaBehaviour value.
        /// </summary>
        public required string EffectiveBehaviour { get; set; }

        /// <summary>
        /// Whether stored downstream work-order documents exist.
        /// </summary>
        public bool DocumentsExist { get; set; }

        /// <summary>
        /// The lines that would receive BOM refresh.
        /// </summary>
        public IReadOnlyList<int> AffectedLineNumbers { get; set; } = Array.Empty<int>();

        /// <summary>
        /// The children sharing the selected Type = 3 occurrence.
        /// </summary>
        public IReadOnlyList<int> SkippedLineNumbers { get; set; } = Array.Empty<int>();

        /// <summary>
        /// Whether BOM refresh would run for the affected lines.
        /// </summary>
        public bool RefreshesBom { get; set; }

        /// <summary>
        /// Whether routing refresh would run for the affected lines.
        /// </summary>
        public bool RefreshesRouting { get; set; }

        /// <summary>
        /// Whether BOM refresh may delete a vanished Type = 3 child.
        /// </summary>
        public bool DeletesRemovedBom { get; set; }

        /// <summary>
        /// Whether routing refresh may delete vanished routing rows.
        /// </summary>
        public bool DeletesRemovedRouting { get; set; }

        /// <summary>
        /// Whether the only structural drift is one or more BOM data-only appends.
        /// </summary>
        public bool AppendsOnly { get; set; }
    }
}
