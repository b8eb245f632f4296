namespace BeasBusiness.Models.Permission;

/// <summary>
/// Resource names the RENRIZA controllers name as <c>Permission.Scope.*</c>; each is the name the
/// entity's <c>[PermissionResource]</c> and the other permission attributes use.
/// </summary>
public static class Scope
{
    public const string AbsenceTypes = "absence-types";
    public const string ActiveWorkOrderTimes = "active-work-order-times";
    public const string Aps = "aps";
    public const string AttendanceReports = "attendance-reports";
    public const string BillOfMaterials = "bill-of-materials";
    public const string RoutingHeaders = "routing-headers";
}
