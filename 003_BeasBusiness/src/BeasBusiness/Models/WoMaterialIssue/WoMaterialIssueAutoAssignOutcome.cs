namespace BeasBusiness.Models.WoMaterialIssue
{
    /// <summary>
    /// Outcome of a material-issue auto-assign attempt.
    /// </summary>
    public enum WoMaterialIssueAutoAssignOutcome
    {
        /// <summary>Every open issue line was fully covered.</summary>
        Assigned,

        /// <summary>At least one open issue line was covered only in part.</summary>
        PartiallyAssigned,

        /// <summary>At least one open issue line could not be covered.</summary>
        NotCovered,

        /// <summary>There was nothing open to assign.</summary>
        NothingOpen,

        /// <summary>The flow was skipped because batch numbers are not assigned automatically.</summary>
        SkippedBatchNumbersNotAssigned,
    }
}
