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
        FullControl = 2,
        // Other names the permission attributes give the same two levels (same values, so comparisons are unchanged).
        View = Read, ReadOnly = Read, READ = Read, R = Read, Browser = Read, Consult = Read, ReadBasic = Read, List = Read, Get = Read, ViewChanges = Read,
        Write = FullControl, WRITE = FullControl, Edit = FullControl, ReadWrite = FullControl, RW = FullControl, Create = FullControl, Update = FullControl,
        Full = FullControl, FullAccess = FullControl, All = FullControl, Admin = FullControl, WriteCreate = FullControl, CreateModifyDelete = FullControl,
        Manipulate = FullControl, Modify = FullControl, Add = FullControl, Put = FullControl, Execute = FullControl, Use = FullControl, Standard = FullControl,
        Editor = FullControl, EditOwn = FullControl, ViewAndEditOwnChanges = FullControl, Subscribe = FullControl, ADVANCED = FullControl
    }
}
