using ValdaVex.Infrastructure.Authentication;
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Errors;
using ValdaVex.Infrastructure.Serialization;
using BeasBusiness.Models.Auth;
using BeasBusiness.Services.Repositories.System.Auth;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.Views.Auth;

[ApiController]
[Route("api/views/auth")]
[Tags("Views")]
public class AuthController : ControllerBase
{
    private readonly IAuthRepository authService;
    private readonly ILogger<AuthController> logger;

    public AuthController(IAuthRepository authService, ILogger<AuthController> logger)
    {
        this.authService = authService;
        this.logger = logger;
    }

    /// <summary>Get list of companies for the active licensing provider</summary>
    [HttpGet("get-companies")]
    [NoAuthNeeded]
    [ProducesResponseType(typeof(IEnumerable<BeasBusiness.Models.SBOCommon.SBOCompanyDto>), 200)]
    [ProducesResponseType(503)]
    public async Task<IActionResult> GetCompanyDBs(CancellationToken cancellationToken)
    {
        var result = await authService.GetCompaniesAsync(cancellationToken);
        return ToResponse(result);
    }

    /// <summary>Fetch the companies visible to a SAP general user (company-selection screen at login)</summary>
    [HttpPost("user-companies")]
    [NoAuthNeeded]
    [Microsoft.AspNetCore.RateLimiting.EnableRateLimiting("login")]
    [ProducesResponseType(typeof(IEnumerable<BeasBusiness.Models.SBOCommon.SBOCompanyDto>), 200)]
    [ProducesResponseType(401)]
    [ProducesResponseType(503)]
    public async Task<IActionResult> GetUserCompanies([FromBody] UserCompaniesDto request, CancellationToken cancellationToken)
    {
        // Missing credentials become empty strings, so the repository never receives null and
        // reports the outcome through its result instead.
        var result = await authService.GetUserCompaniesAsync(
            request.UserName ?? string.Empty,
            request.Password ?? string.Empty,
            cancellationToken);
        return ToResponse(result);
    }

    /// <summary>
    /// How the login page should authenticate: the selectable database provider(s) and whether the deployment
    /// is on the SAP Business One Semantic Layer (logging in only to choose a company database) or on a database
    /// provider account (logging in to reach the multi-company landscape).
    /// </summary>
    [HttpGet("login-approach")]
    [NoAuthNeeded]
    [ProducesResponseType(typeof(LoginApproachDto), 200)]
    public async Task<LoginApproachDto> GetLoginApproach(CancellationToken cancellationToken)
        => await authService.GetLoginApproachAsync(cancellationToken);

    /// <summary>
    /// Convert a repository result into an HTTP response. A connection failure becomes a <see cref="ApiErrorException"/>
    /// raw problem with the SLD failure reason — request/network detail only for LAN callers.
    /// </summary>
    private IActionResult ToResponse(CompanyListResult result)
    {
        if (result.Success)
        {
            return Ok(result.Companies);
        }

        // A result without Success is expected to carry a Failure; the null-forgiving operator
        // assumes that pairing.
        var failure = result.Failure!;
        logger.LogWarning(
            "Company list unavailable from {Server}: {Reason} ({TechnicalMessage})",
            failure.Server, failure.Reason, failure.TechnicalMessage);

        // Only invalid credentials map to 401; every other failure reason, including unknown ones,
        // is treated as the upstream being unavailable.
        var status = failure.Reason == "SLD_INVALID_CREDENTIALS" ? 401 : 503;
        // Null provider and server become empty strings so the error parameters always hold the
        // same keys with non-null values.
        var errorParams = new Dictionary<string, object>
        {
            ["reason"] = failure.Reason,
            ["provider"] = failure.Provider ?? string.Empty,
            ["server"] = failure.Server ?? string.Empty
        };
        // Technical failure detail only for LAN callers; internet callers get the localized reason alone.
        if (!string.IsNullOrEmpty(failure.TechnicalMessage) && IsLocalRequest())
        {
            errorParams["technicalMessage"] = failure.TechnicalMessage;
        }
        // Port is added only when known, so clients must treat it as optional.
        if (failure.Port is int port)
        {
            errorParams["port"] = port;
        }

        // The code follows the status chosen above, so a 401 always carries Unauthenticated and a
        // 503 UpstreamUnavailable.
        var code = status == 401 ? "Unauthenticated" : "UpstreamUnavailable";
        // The message text is one localized key for both statuses; the reason in the parameters is
        // what tells them apart.
        var message = ApiErrorMessages.For(HttpContext).Text("SYSTEM.LOGIN.ERROR_COMPANY_LIST_UNAVAILABLE");

        // The method never returns a response for a failure: it throws, and the error pipeline
        // turns the ApiError into the response body.
        throw new ApiErrorException(new ApiError(status, code, message) { Params = errorParams });
    }

    /// <summary>
    /// Runs the SLD connection self-test (login page). The technical failure message is exposed only
    /// to callers on the direct local connection (LAN); internet callers get the classified reason alone.
    /// </summary>
    [HttpGet("connection-diagnostics")]
    [NoAuthNeeded]
    [ProducesResponseType(typeof(DbConnectionDiagnostics), 200)]
    public async Task<IActionResult> GetConnectionDiagnostics(CancellationToken cancellationToken)
    {
        var diagnostics = await authService.DiagnoseConnectionAsync(cancellationToken);

        if (!diagnostics.Success)
        {
            // Failures are logged in full, including the technical message, before it may be
            // blanked for the caller below.
            logger.LogWarning(
                "Database connection self-test failed on {Provider} server {Server}: {Reason} ({TechnicalMessage})",
                diagnostics.Provider, diagnostics.Server, diagnostics.Reason, diagnostics.TechnicalMessage);
        }

        // The diagnostics object is changed in place after logging, so the log keeps the detail
        // that internet callers do not get.
        if (!IsLocalRequest())
        {
            diagnostics.TechnicalMessage = string.Empty;
        }

        // A failed self-test still answers 200; clients read Success and Reason from the body.
        return new JsonResult(diagnostics, RenrizaJsonOptions.PascalCase);
    }

    /// <summary>
    /// Both detail-hiding checks go through this one test, so LAN and internet callers are told
    /// apart the same way in each.
    /// </summary>
    private bool IsLocalRequest() => DirectLocalRequest.IsDirectLocal(HttpContext);
}
