using System;
using System.Linq;
using ValdaVex.Others.Shared;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.OData.Edm;
using Microsoft.OData.UriParser;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.OData.Routing.Controllers;

namespace ValdaVex.Controllers;

/// <summary>
/// Base controller for OData v4.0 endpoints.
/// </summary>
[ApiController]
public abstract class BaseODataController : ODataController
{
    /// <summary>
    /// Falls back to "System" when no UserCode claim exists, so callers never receive null.
    /// </summary>
    protected string GetCurrentUser() => User.FindFirst("UserCode")?.Value ?? "System";

    /// <summary>
    /// Throws rather than returning null, so every caller can assume a session id is present.
    /// </summary>
    protected string GetSapSessionId()
        => User.FindFirst("SapSessionId")?.Value
            ?? throw new UnauthorizedAccessException("No SAP Service Layer session available.");

    /// <summary>
    /// Builds the standard Not Found response for an entity looked up by
    /// one or more key fields, with a localized message when available.
    /// </summary>
    protected NotFoundObjectResult RENRIZANotFound(string entityName, params (string Field, object Value)[] keys)
    {
        // One key gives "key DocEntry=5"; two give "keys A=1 and B=2".
        string keyText = keys.Length == 1
            ? $"key {keys[0].Field}={keys[0].Value}"
            : "keys " + string.Join(" and ", keys.Select(k => $"{k.Field}={k.Value}"));
        // The localizer is optional; without one, an English message built from the same parts is
        // returned.
        var localizer = HttpContext.RequestServices.GetService<IStringLocalizer<ValdaVex.Others.Shared.SharedMessages>>();
        var detail = localizer is not null
            ? string.Format((string)localizer["EntityNotFound"], entityName, keyText)
            : $"{entityName} with {keyText} does not exist.";
        // The body nests code and message under "error", in the OData error shape.
        return NotFound(new
        {
            error = new
            {
                code = StatusCodes.Status404NotFound,
                message = detail,
            }
        });
    }
}
