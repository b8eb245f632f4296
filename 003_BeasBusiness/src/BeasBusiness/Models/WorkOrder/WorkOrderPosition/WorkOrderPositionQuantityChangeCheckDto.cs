namespace BeasBusiness.Models.WorkOrder.WorkOrderPosition
{
    /// <summary>
    /// Flags for whether the position has linked reservations or material reservations, read before
    /// its quantity is changed.
    /// </summary>
    public class WorkOrderPositionQuantityChangeCheckDto
    {
        /// <summary>
        /// Key part 1: the work-order document entry.
        /// </summary>
        public required int DocEntry { get; set; }

        /// <summary>
        /// Key part 2: the position line number.
        /// </summary>
        public required int LineNumber { get; set; }

        /// <summary>
        /// Whether the position has linked reservations.
        /// </summary>
        public bool HasLinkedReservations { get; set; }

        /// <summary>
        /// Whether the position has material reservations.
        /// </summary>
        public bool HasMaterialReservations { get; set; }
    }
}
