namespace BeasBusiness.Models.Permission;

// Names of permission categories and modules, as [PermissionResource] attributes use them.
// Written from the callers; each value is the name the other resources spell out as a literal.

/// <summary>Category names of permission resources.</summary>
public static class AppPermissionCategories
{
    public const string Documents = "Documents";
    public const string Inventory = "Inventory";
}

/// <summary>Module names of permission resources.</summary>
public static class AppPermissionModules
{
    public const string Sales = "Sales";
}

/// <summary>Categories of permission resources, used through nameof().</summary>
public enum PermissionCategory
{
    Calculation
}

/// <summary>Modules of permission resources, used through nameof().</summary>
public enum PermissionModule
{
    Precalculation
}
