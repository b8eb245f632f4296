namespace BeasBusiness.Models.Permission
{
    /// <summary>
    /// Access level granted by a permission.
    /// </summary>
    public enum AccessLevel
    {
        /// <summary>
        /// The values rise with the access granted, so levels can be compared by order.
        /// </summary>
        None = 0,
        Read = 1,
        FullControl = 2
    }
}
