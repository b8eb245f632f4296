/*
 * Serves the available-to-promise view from two sources. A system-setup flag is read directly from
 * the database, and the ATP calculation is delegated to the legacy OData API. A non-success API
 * response becomes an HttpRequestException carrying the status code and the response body.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.AvailableToPromise;
using BeasBusiness.Others.LegacyApi;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Views.AvailableToPromise;

public class AvailableToPromiseService(ILegacyApiClient legacyApiClient, BeasDbContext beasContext)
    : IAvailableToPromiseRepository
{
    public async Task<bool> GetOnlyWorkingDaysAsync(CancellationToken ct)
    {
        // Only the global row with a blank user and id atp_onlywd is read, after trimming both
        // columns. If no row exists, value is null and the method returns false.
        var value = await beasContext.BeasSysSetup.AsNoTracking()
            .Where(s => s.User.Trim() == "" && s.VariableId.Trim() == "atp_onlywd")
            .Select(s => s.Value)
            .FirstOrDefaultAsync(ct);

        return string.Equals(value?.Trim(), "J", StringComparison.OrdinalIgnoreCase);
    }

    public async Task<string> GetAnalysisAsync(AvailableToPromiseQuery query, CancellationToken ct)
    {
        // String arguments are quoted and escaped; Quantity is inserted with invariant culture
        // formatting.
        var url = $"/odata4/MRP/CalculateATP(" +
            $"\"{Uri.EscapeDataString(query.ItemCode)}\"," +
            $"\"{Uri.EscapeDataString(query.Version)}\"," +
            $"{Convert.ToString(query.Quantity, global::System.Globalization.CultureInfo.InvariantCulture)}," +
            $"\"{Uri.EscapeDataString(query.Warehouse)}\"," +
            $"\"{Uri.EscapeDataString(query.Variant)}\")";

        var response = await legacyApiClient.GetAsync(url, ct);
        // The body is read before the status check so that a failure message can include the
        // server's response text.
        var body = await response.Content.ReadAsStringAsync(ct);

        if (!response.IsSuccessStatusCode)
        {
            throw new HttpRequestException(
                $"RENRIZA Error ({(int)response.StatusCode}): {body}",
                null,
                response.StatusCode
            );
        }

        return body;
    }
}
