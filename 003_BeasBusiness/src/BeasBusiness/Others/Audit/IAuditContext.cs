namespace BeasBusiness.Others.Audit
{
    /// <summary>
    /// Context values written with each audit entry.
    /// </summary>
    public interface IAuditContext
    {
        /// <summary>
        /// Supplies the values written alongside each audit entry.
        /// </summary>
        string GetUserCode();

        string GetUserName();

        string GetReason();

        string GetVersion();

        string GetSource();
    }
}
