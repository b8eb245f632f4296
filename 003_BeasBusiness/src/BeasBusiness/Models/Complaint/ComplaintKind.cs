namespace BeasBusiness.Models.Complaint
{
    /// <summary>
    /// The kind of a complaint.
    /// </summary>
    public enum ComplaintKind
    {
        /// <summary>
        /// Explicit values start at one, so a default zero is not a valid kind.
        /// </summary>
        Sales = 1,
        Purchase = 2,
        Internal = 3
    }
}
