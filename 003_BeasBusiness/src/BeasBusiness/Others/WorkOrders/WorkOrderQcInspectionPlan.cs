using BeasBusiness.Data;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Others.WorkOrders;

/// <summary>
/// Written from its callers (work order positions, MRP proposals): the QC inspection plan
/// (BEAS_QSARTIKELHAUPT) that applies to an item for a customer.
/// </summary>
internal static class WorkOrderQcInspectionPlan
{
    /// <summary>
    /// The plan id for the item: the customer's own plan wins over the general one (blank
    /// customer); a plan outside its validity dates on the given day, or of another plan version
    /// when a version is given, does not count. "" when there is none. The plan head has no
    /// quantity bounds, so the quantity does not narrow the choice.
    /// </summary>
    public static async Task<string> FindAsync(BeasDbContext beasContext, string itemCode, string customer,
        decimal quantity, string version, CancellationToken ct = default)
    {
        var item = (itemCode ?? "").Trim();
        if (item.Length == 0)
            return "";
        var cust = (customer ?? "").Trim();
        var ver = (version ?? "").Trim();
        var today = DateTime.Today;

        var plans = await beasContext.QcInspectionPlans.AsNoTracking()
            .Where(p => p.ItemCode == item && (p.CustomerId == cust || p.CustomerId == ""))
            .Where(p => (p.ValidFrom == null || p.ValidFrom <= today) && (p.ValidTo == null || p.ValidTo >= today))
            .Select(p => new { p.ItemCode, p.CustomerId, p.QcPlanVersion })
            .ToListAsync(ct);
        var plan = plans
            .Where(p => ver.Length == 0 || string.IsNullOrWhiteSpace(p.QcPlanVersion) || p.QcPlanVersion.Trim() == ver)
            .OrderByDescending(p => p.CustomerId.Trim().Length > 0)
            .FirstOrDefault();
        return plan?.ItemCode.Trim() ?? "";
    }
}
