using ValdaVex.Middlewares;
using ValdaVex.Others.Shared;
using BeasBusiness.Services.Repositories.System.Auth;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.Views.Auth;

/// <summary>
/// Authentication support endpoints: the company/database picker and the database
/// connection self-test.
/// </summary>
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

    /// <summary>
    /// Lists the companies to choose from. Anonymous so the login screen can populate its database
    /// picker before authenticating; when the database cannot be reached it returns the typed
    /// connection failure (503) instead of an empty list.
    /// </summary>
    [HttpGet("get-companies")]
    [NoAuthNeeded]
    [ProducesResponseType(typeof(IEnumerable<BeasBusiness.Models.SBOCommon.SBOCompanyDto>), 200)]
    [ProducesResponseType(503)]
    public async Task<IActionResult> GetCompanyDBs(CancellationToken cancellationToken)
    {
        var result = await authService.GetCompaniesAsync(cancellationToken);

        // Only a successful result carries the company list; on failure the typed reason is used
        // instead, so an unreachable server never shows up as an empty picker.
        if (result.Success)
            return Ok(result.Companies);

        // A result that is not successful is assumed to carry a Failure; a null Failure here would
        // throw before the 503 is written.
        var failure = result.Failure!;
        // Server, port and the technical message go only to the log, never to the anonymous
        // caller.
        logger.LogWarning(
            "Company list could not be loaded from {Provider} server {Server}:{Port}: {Reason} - {TechnicalMessage}",
            failure.Provider,
            failure.Server,
            failure.Port,
            failure.Reason,
            failure.TechnicalMessage);

        // The anonymous response holds just the status, a fixed message and the classified Reason,
        // so no connection details leave the server.
        var payload = new
        {
            error = new
            {
                status = 503,
                message = "The company list could not be loaded from the database server.",
                failure.Reason
            }
        };

        // PascalCase options keep the payload's property names as written, and the status is set
        // on the JsonResult because Ok cannot carry 503.
        return new JsonResult(payload, RenrizaJsonOptions.PascalCase)
        {
            StatusCode = StatusCodes.Status503ServiceUnavailable
        };
    }

    /// <summary>
    /// Reports whether the configured database credentials can reach the configured server, and
    /// classifies the provider failure when they cannot. Failures are logged as warnings.
    ///
    /// Anonymous by design, like GetCompanyDBs. It never echoes request input.
    /// </summary>
    [HttpGet("connection-diagnostics")]
    [NoAuthNeeded]
    [ProducesResponseType(typeof(BeasBusiness.Models.Auth.DbConnectionDiagnostics), 200)]
    public async Task<IActionResult> GetConnectionDiagnostics(CancellationToken cancellationToken)
    {
        var diagnostics = await authService.DiagnoseConnectionAsync(cancellationToken);

        // A failed self-test still answers 200 with the diagnostics body; the caller reads Success
        // rather than the status code.
        if (!diagnostics.Success)
            logger.LogWarning(
                "Database connection self-test failed on {Provider} server {Server}: {Reason} ({TechnicalMessage})",
                diagnostics.Provider,
                diagnostics.Server,
                diagnostics.Reason,
                diagnostics.TechnicalMessage);

        // Only the technical failure message is withheld (it stays in the log); the rest is the
        // self-test's report.
        diagnostics.TechnicalMessage = string.Empty;
        return new JsonResult(diagnostics, RenrizaJsonOptions.PascalCase);
    }
}
