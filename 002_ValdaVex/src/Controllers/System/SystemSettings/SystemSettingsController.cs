/*
 * Serves reads and company-wide saves of system settings over HTTP. A read may name another user
 * only when that user code matches the caller's UserCode claim or the caller has full control of
 * admin.configuration. The requested variable ids then pass through SystemSettingReadPolicy, which
 * drops credential variables before the repository is queried. Saving company settings needs full
 * control of admin.configuration and passes an empty string in the user slot that a read fills
 * from request.User. Both responses use PascalCase JSON options.
 */
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Serialization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.System.SystemSetting;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.System;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.System.SystemSettings;

internal static class SystemSettingReadPolicy
{
    //Credentials are write-only after save. A general read doesn't expose a secret
    //The [Authorize] default already demands an authenticated identity. Every endpoint here requires one
    private static readonly HashSet<string> CredentialVariables = new(StringComparer.OrdinalIgnoreCase)
    {
        "sysapi_user",
        "sysapi_pw"
    };

    /// <summary>
    /// Trimming before a case-insensitive lookup means ' SYSAPI_PW ' still counts as a credential.
    /// </summary>
    public static bool IsCredential(string variableId) => CredentialVariables.Contains(variableId.Trim());

    public static List<string> Readable(IEnumerable<string> variableIds)
    {
        // Keeps input order and duplicates; if every id is filtered out, the repository receives
        // an empty list.
        return variableIds.Where(variableId => !IsCredential(variableId)).ToList();
    }
}

/// <summary>
/// Manage company system settings.
/// </summary>
[ApiController]
[Route("api/system/settings")]
[Tags("System Settings")]
[Authorize]
public class SystemSettingsController : ControllerBase
{
    private readonly ISystemSettingsRepository systemSettingsService;

    /// <summary>
    /// Creates a system settings controller.
    /// </summary>
    public SystemSettingsController(ISystemSettingsRepository systemSettingsService)
    {
        this.systemSettingsService = systemSettingsService;
    }

    [HttpPost]
    [ProducesResponseType(typeof(SystemSettingDto[]), 200)]
    public async Task<ActionResult> Get([FromBody] SystemSettingsRequestDto request)
    {
        // Returns 403 only when all three hold: a non-blank User was sent, it differs from the
        // caller's code (trimmed, case-insensitive), and the caller lacks full control. A blank
        // User skips the check, and short-circuiting means CurrentUserCode runs only for a
        // non-blank User.
        if (!string.IsNullOrWhiteSpace(request.User)
            && !string.Equals(request.User.Trim(), CurrentUserCode(), StringComparison.OrdinalIgnoreCase)
            && !User.HasFullControl("admin.configuration"))
        {
            return StatusCode(StatusCodes.Status403Forbidden);
        }

        IReadOnlyList<SystemSettingDto> settings = await systemSettingsService.GetAsync(
            SystemSettingReadPolicy.Readable(request.VariableIds), request.User);
        return new JsonResult(settings, RenrizaJsonOptions.PascalCase);
    }

    [HttpPut("company")]
    [RequirePermission("admin.configuration", AccessLevel.FullControl)]
    [ProducesResponseType(typeof(SystemSettingDto[]), 200)]
    public async Task<ActionResult> SaveCompany([FromBody] SystemSettingsSaveRequestDto request)
    {
        IReadOnlyList<SystemSettingDto> saved = await systemSettingsService.SaveAsync(request.Settings, "");
        return new JsonResult(saved, RenrizaJsonOptions.PascalCase);
    }

    private string CurrentUserCode()
    {
        // A missing claim throws instead of returning null, so the comparison never runs against a
        // null code.
        return User.FindFirst("UserCode")?.Value
            ?? throw new InvalidOperationException("Authenticated request without a UserCode claim.");
    }
}
