using System.Collections.Generic;

namespace BeasBusiness.Models.Permission
{
    /// <summary>
    /// Level defaults to the Read code, so a DTO built without setting Level grants read rather
    /// than none.
    /// </summary>
    public class GroupPermissionDto
    {
        public short GroupId { get; set; }
        public string PermissionCode { get; set; } = string.Empty;

        /// <summary>Access level code shown to clients ("F"/"R"/"N").</summary>
        public string Level { get; set; } = AccessLevel.Read.ToCode();
    }

    /// <summary>Copy every permission row of one group into many target groups.</summary>
    public class GroupPermissionCopyRequestDto
    {
        /// <summary>
        /// The source is not excluded from the targets here, so the list may include it or hold
        /// duplicates.
        /// </summary>
        public short SourceGroupId { get; set; }
        /// <summary>
        /// An empty target list defaults to a new list rather than null.
        /// </summary>
        public List<short> TargetGroupIds { get; set; } = new();
    }

    /// <summary>Copy every permission override of one user into many target users.</summary>
    public class UserPermissionCopyRequestDto
    {
        public short SourceUserId { get; set; }
        public List<short> TargetUserIds { get; set; } = new();
    }

    /// <summary>Outcome of a bulk copy — targets updated and rows copied/removed.</summary>
    public class PermissionCopyResultDto
    {
        /// <summary>
        /// TargetCount counts target groups or users; the other two count individual permission
        /// rows.
        /// </summary>
        public int TargetCount { get; set; }
        public int CopiedCount { get; set; }
        public int RemovedCount { get; set; }
    }
}
