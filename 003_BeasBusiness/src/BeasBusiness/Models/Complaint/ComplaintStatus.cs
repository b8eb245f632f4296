/*
 * These ints leave gaps between 0, 5, 9 and 10, and no constant names the values in between.
 */
namespace BeasBusiness.Models.Complaint
{
    /// <summary>
    /// Complaint status values.
    /// </summary>
    public static class ComplaintStatus
    {
        public const int Open = 0;
        public const int InWork = 5;
        public const int Closed = 9;
        public const int ArchivedFrom = 10;
    }
}
