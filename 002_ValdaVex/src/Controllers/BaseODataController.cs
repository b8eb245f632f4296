/*
 * Shared helpers for OData controllers that read the caller's identity and permissions from the
 * request's claims and build error responses. Not-found results take their error from an exception
 * classifier, which is resolved from request services when one is registered, and are sent in the
 * error envelope after the error headers are added.
 */
using System.Security.Claims;
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Errors;
using BeasBusiness.Models.Permission;
using BeasBusiness.Others.Exceptions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;

namespace ValdaVex.Controllers;

[ApiController]
public abstract class BaseODataController : Microsoft.AspNetCore.OData.Routing.Controllers.ODataController
{
	protected string GetCurrentUser()
	{
		return ValdaVex.Infrastructure.Authorization.ClaimsPrincipalExtensions.UserCode(User);
	}

	protected string GetSapSessionId()
	{
		// A missing SapSessionId claim throws instead of returning null, so callers get a non-null
		// id.
		return User.FindFirst("SapSessionId")?.Value ?? throw new global::System.UnauthorizedAccessException("No SAP Service Layer session available.");
	}

	protected bool HasFullControl(params string[] resources)
	{
		// Superusers pass whatever the resources. Otherwise one resource whose Perm: claim
		// satisfies Write is enough, so an empty list admits only superusers.
		return User.HasClaim("IsSuperuser", "true") || resources.Any(resource => AccessLevelExtensions.ParseCode(User.FindFirst("Perm:" + resource)?.Value).Satisfies(AccessLevel.Write));
	}

	protected StatusCodeResult RENRIZAForbidden()
	{
		return StatusCode(StatusCodes.Status403Forbidden);
	}

	protected NotFoundObjectResult RENRIZANotFound(string entity, params object[] key)
	{
		ApiError error = Classifier().EntityNotFound(new EntityReference(entity, key));

		ApiErrorWriter.AddErrorHeaders(HttpContext);

		return NotFound(ApiErrorWriter.Envelope(HttpContext, error));
	}

	private protected ExceptionClassifier Classifier()
	{
		ExceptionClassifier? injected = HttpContext?.RequestServices?.GetService<ExceptionClassifier>();

		// Without a registered classifier, fall back to a new one for the request's messages.
		return injected ?? new ExceptionClassifier(ApiErrorMessages.For(HttpContext));
	}
}
