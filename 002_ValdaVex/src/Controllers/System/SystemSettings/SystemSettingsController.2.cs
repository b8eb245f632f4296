/*
 * Serves a POST endpoint that reads system settings for a list of variable ids, optionally for a
 * named user. Get first checks that the caller may read that user's settings. It then drops
 * credential ids from the list, asks the repository for the rest and returns them as PascalCase
 * JSON.
 */
using ValdaVex.Others.Shared;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.System.SystemSetting;
using BeasBusiness.Services.Repositories.System;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.System.SystemSettings
{
    [ApiController, Route("api/system/settings")]
    [Tags("System Settings")]
    [Authorize]
    public class SystemSettingsController : ControllerBase
    {
        // Credentials are write-only after save, so a general read never returns them.
        private static readonly HashSet<string> CredentialVariables = new(StringComparer.OrdinalIgnoreCase) { "sysapi_user", "sysapi_pw" };

        private readonly ISystemSettingsRepository systemSettingsService;

        public SystemSettingsController(ISystemSettingsRepository systemSettingsService)
        {
            this.systemSettingsService = systemSettingsService;
        }

        [HttpPost]
        [ProducesResponseType(typeof(SystemSettingDto[]), 200)]
        public async Task<ActionResult> Get([FromBody] SystemSettingsRequestDto request)
        {
            // Reading another user's settings needs full control of admin.configuration; a blank User,
            // or the caller's own code, passes.
            if (!string.IsNullOrWhiteSpace(request.User)
                && !string.Equals(request.User.Trim(), User.FindFirst("UserCode")?.Value, StringComparison.OrdinalIgnoreCase)
                && !User.HasClaim("IsSuperuser", "true")
                && !AccessLevelExtensions.Satisfies(AccessLevelExtensions.ParseCode(User.FindFirst("Perm:admin.configuration")?.Value), AccessLevel.Full))
            {
                // Forbidden carries no body, so the caller is not told which condition failed.
                return StatusCode(StatusCodes.Status403Forbidden);
            }

            // Ids are trimmed and compared case-insensitively, so " SYSAPI_PW " is dropped too;
            // request.User goes to the repository untrimmed.
            var settings = await systemSettingsService.GetAsync(request.VariableIds.Where(id => !CredentialVariables.Contains(id.Trim())).ToList(), request.User);
            // The PascalCase options override the camelCase that ASP.NET Core uses by default.
            return new JsonResult(settings, RenrizaJsonOptions.PascalCase);
        }
    }
}
