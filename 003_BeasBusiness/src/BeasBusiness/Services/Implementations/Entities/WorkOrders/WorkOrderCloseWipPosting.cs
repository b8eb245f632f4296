/*
 * Refuses a web-client close of a work order when the setup says overhead posts to the WIP account
 * at closing and continuous inventory is on; in every other case it just returns. It only reads:
 * at most two no-tracking queries, then it either returns or throws. Callers await
 * EnsureNotRequiredAsync before they close the order.
 */
using BeasBusiness.Data;
using BeasBusiness.Others.Exceptions;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.WorkOrders;

/// <summary>
/// The desktop-only close gate for the WIP-account posting: SAP stores no WIP
/// account in the projects table, so the SAP COM layer derives it from the work center's cost account
/// (<c>ISBETrackingDB.GetPrCtrWipAccount</c>, lib5425.dll) — and a direct-DB port would silently invent
/// one SAP did not. Hence a close that would post overhead to WIP is refused in the web client.
///
/// NOT the same as the lump posting on the project DUE DATE, which the desktop also runs ("schedule
/// end"): that one posts the wip account balance — manual overhead positions Kst./Plan.EK plus actual
/// documents' costs on already-closed positions — and its WT path carries its own SAP coding refusal
/// (WorkOrderDueAccountPostingService, SCHED_END_WIP_REQUIRES_DESKTOP_POSTING). Distinct message key.
///
/// Gated on concrete, active mw_gemeinksttl = C; a missing/invalid setup, inactive inventory, or the
/// legacy default stays web-doable.
/// </summary>
internal static class WorkOrderCloseWipPosting
{
    private const string OverheadPostingKey = "mw_gemeinksttl"; // the variable that decides where overhead posts
    private const string PostAtClosing = "C";                   // SBO_SP_BEASProjectPostAtClosing

    /// <summary>
    /// The setup is read first and company info only when the setup asks for posting at closing, so
    /// the common case costs one query. docEntry is used only in the error text and its parameters.
    /// </summary>
    public static async Task EnsureNotRequiredAsync(BeasDbContext beasContext, int docEntry, CancellationToken ct)
    {
        // Takes the first row whose trimmed variable id equals the key and whose user column is
        // blank after trimming. The value is trimmed and upper-cased before the comparison, so "
        // c" counts as "C" and null falls through to the early return.
        var setupValue = await beasContext.BeasSysSetup.AsNoTracking()
            .Where(s => s.VariableId.Trim() == OverheadPostingKey && s.User.Trim() == "")
            .Select(s => s.Value)
            .FirstOrDefaultAsync(ct);
        if (setupValue?.Trim().ToUpperInvariant() != PostAtClosing)
            return; // missing/invalid setup or the legacy default — the close stays web-doable

        var companyInfo = await beasContext.CompanyInfo.AsNoTracking()
            .Select(c => c.ContinuousInventory)
            .FirstOrDefaultAsync(ct);
        if (!BeasBusiness.Models.CompanyInfo.ContinuousInventory.IsOn(companyInfo))
            return; // the desktop would post nothing either

        // The exception carries docEntry in both Params and MessageParams, and its text names the
        // order.
        throw new BusinessRuleException(
            "WO_CLOSE_REQUIRES_DESKTOP_WIP_POSTING",
            "SYSTEM.MESSAGES.ERRORS.WO_CLOSE_REQUIRES_DESKTOP_WIP_POSTING",
            $"Work order {docEntry} cannot be closed in the web client: the setup posts overhead costs to the WIP account at closing, which only the beas desktop does. Close it in the desktop.")
        { Params = new Dictionary<string, object> { ["docEntry"] = docEntry }, MessageParams = new Dictionary<string, object> { ["docEntry"] = docEntry } };
    }
}
