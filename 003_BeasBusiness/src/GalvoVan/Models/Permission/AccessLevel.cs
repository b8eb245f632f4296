namespace BeasBusiness.Models.Permission;

/// <summary>The three ordered levels a <c>sysPermissionGroup</c> resource permission can take.</summary>
public enum AccessLevel
{
    /// <summary>No access. Also what is returned when no row exists at all.</summary>
    None = 0,

    /// <summary>Read-only.</summary>
    Read = 1,

    /// <summary>Full control (create / update / delete).</summary>
    FullControl = 2,
}
