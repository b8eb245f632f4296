/*
 * Reads one setup flag from the database and forwards an available-to-promise calculation to the
 * Legacy extended API. GetOnlyWorkingDaysAsync looks up the system-wide `atp_onlywd` row and turns
 * its value into a boolean. GetAnalysisAsync builds an OData function path from the query, returns
 * the raw response body, and throws on a non-success status. The two methods share no state.
 */
using BeasBusiness.Models.AvailableToPromise;
using BeasBusiness.Others.LegacyApi;
using BeasBusiness.Services.Repositories.Views;
using BeasBusiness.Data;
using BeasBusiness.Models.BeasSysSetup;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Views.AvailableToPromise;

/// <summary>
/// Read-side consumer of the Legacy extended API: proxies its <c>CalculateATP</c> endpoint
/// and reads the working-day setting.
/// </summary>
public class AvailableToPromiseService(
    ILegacyApiClient legacyApiClient,
    BeasDbContext beasContext) : IAvailableToPromiseRepository
{
    public async Task<bool> GetOnlyWorkingDaysAsync(CancellationToken ct)
    {
        // A blank user after trimming selects the system-wide row rather than a per-user one. When
        // no row matches, FirstOrDefaultAsync yields null.
        var value = await beasContext.BeasSysSetup
            .AsNoTracking()
            .Where(s => s.User.Trim() == "" && s.VariableId.Trim() == "atp_onlywd")
            .Select(s => s.Value)
            .FirstOrDefaultAsync(ct);

        // Only "J" counts as true, ignoring case and surrounding spaces, so " j " gives true while
        // "N", an empty value or a missing row give false.
        return string.Equals(value?.Trim(), "J", StringComparison.OrdinalIgnoreCase);
    }

    public async Task<string> GetAnalysisAsync(
        AvailableToPromiseQuery query, CancellationToken ct)
    {
        // Text arguments are escaped and double-quoted; Quantity is inserted with invariant
        // culture formatting and no quoting.
        var path =
            $"/odata4/MRP/CalculateATP(" +
            $"\"{Uri.EscapeDataString(query.ItemCode)}\"," +
            $"\"{Uri.EscapeDataString(query.Version)}\",{Convert.ToString(query.Quantity, global::System.Globalization.CultureInfo.InvariantCulture)}," +
            $"\"{Uri.EscapeDataString(query.Warehouse)}\"," +
            $"\"{Uri.EscapeDataString(query.Variant)}\")";

        var response = await legacyApiClient.GetAsync(path, ct);
        // The body is read before the status check so that a refusal can carry the server's error
        // text.
        var body = await response.Content.ReadAsStringAsync(ct);

        if (!response.IsSuccessStatusCode)
            throw LegacyApiError.Refused(response, body);

        // The body is returned unparsed.
        return body;
    }
}
