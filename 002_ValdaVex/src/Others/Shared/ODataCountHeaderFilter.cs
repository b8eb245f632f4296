using System.Globalization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.OData.Extensions;

namespace ValdaVex.Others.Shared;

/// <summary>
/// Promotes the OData `$count` total to a header so consumers that want it out of the envelope
/// body can read it without reparsing the OData metadata. The body keeps `@odata.count`, so
/// anything already consuming that contract is unaffected. It does nothing for a response that
/// carries no count.
/// </summary>
public sealed class ODataCountHeaderFilter(ILogger<ODataCountHeaderFilter> logger) : IActionFilter
{
    public const string CountHeader = "X-Total-Count";

    public void OnActionExecuting(ActionExecutingContext context)
    {
    }

    public void OnActionExecuted(ActionExecutedContext context)
    {
        // Headers cannot be added once the response has started, and a failed action has no list
        // to count.
        if (context.Exception is not null || context.HttpContext.Response.HasStarted)
            return;

        long? total;
        try
        {
            // Reading the feature can throw; the header is optional, so a failure is logged and
            // the list is still served.
            total = context.HttpContext.ODataFeature().TotalCount;
        }
        catch (Exception exception)
        {
            logger.LogWarning(exception, "Could not read the $count total; serving the list without {Header}.", CountHeader);
            return;
        }

        // TotalCount is only set when the request asked for $count, so other lists get no header.
        if (total is not null)
            context.HttpContext.Response.Headers[CountHeader] = total.Value.ToString(CultureInfo.InvariantCulture);
    }
}
