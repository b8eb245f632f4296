namespace BeasBusiness.Models.WorkOrder.WorkOrderPosition
{

    /// <summary>
    /// One row of the per-position accounting journal as returned to the client.
    /// </summary>
    public class WorkOrderPositionJournalDto
    {
        public string? Account { get; set; }
        public string? Description { get; set; }
        /// <summary>
        /// Bool form of the integer WIP column on the journal entity.
        /// </summary>
        public bool Wip { get; set; }
        public decimal? Amount { get; set; }
    }
}
