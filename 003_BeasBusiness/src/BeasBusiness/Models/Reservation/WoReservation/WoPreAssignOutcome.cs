namespace BeasBusiness.Models.Reservation.WoReservation
{
    /// <summary>
    /// Outcome of a work-order pre-assign attempt.
    /// </summary>
    public enum WoPreAssignOutcome
    {
        /// <summary>Every requirement line was reserved.</summary>
        Reserved,

        /// <summary>Some lines were reserved only in part.</summary>
        PartiallyReserved,

        /// <summary>At least one requirement line could not be covered.</summary>
        NotCovered,

        /// <summary>There was nothing open to reserve.</summary>
        NothingOpen,

        /// <summary>The flow was skipped because of the work order's manual issue setting.</summary>
        SkippedManualIssue,

        /// <summary>The flow was skipped because batch numbers are not assigned automatically.</summary>
        SkippedBatchNumbersNotAssigned
    }
}
