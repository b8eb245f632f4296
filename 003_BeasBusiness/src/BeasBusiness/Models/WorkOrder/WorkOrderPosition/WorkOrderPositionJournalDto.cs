
namespace BeasBusiness.Models.WorkOrder.WorkOrderPosition
{
    /// <summary>
    /// One calculated GL posting on a work-order position, written by the BEAS calculation engine.
    /// </summary>
    public class WorkOrderPositionJournalDto
    {
        /// <summary>
        /// The G/L account the surcharge is posted to, as a balance-sheet account key.
        /// </summary>
        public string? Account { get; set; }

        /// <summary>
        /// The account's read-only description from BEAS_CALCACC.
        /// </summary>
        public string? Description { get; set; }

        /// <summary>
        /// Whether the surcharge is posted to a work-in-process account - true for a WIP account,
        /// false for a secondary cost account.
        /// </summary>
        public bool Wip { get; set; }

        /// <summary>
        /// The posted amount, in the controlling currency.
        /// </summary>
        public decimal? Amount { get; set; }
    }
}
