/*
 * Reads system setting values for a list of variable ids and a user, both taken from the request
 * body. The repository result is returned as PascalCase JSON, and nothing is written.
 */
using ValdaVex.Others.Shared;
using BeasBusiness.Models.System.SystemSetting;
using BeasBusiness.Services.Repositories.System;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.System.SystemSettings
{
    [ApiController, Route("api/system/settings")]
    [Tags("System Settings")]
    public class SystemSettingsController : ControllerBase
    {
        private readonly ISystemSettingsRepository systemSettingsService;

        public SystemSettingsController(ISystemSettingsRepository systemSettingsService)
        {
            this.systemSettingsService = systemSettingsService;
        }

        /// <summary>
        /// POST carries the id list in the body; the action only reads.
        /// </summary>
        [HttpPost]
        [ProducesResponseType(typeof(SystemSettingDto[]), 200)]
        public async Task<ActionResult> Get([FromBody] SystemSettingsRequestDto request)
        {
            // The user comes from the body along with the ids, not from the current identity.
            var settings = await systemSettingsService.GetAsync(request.VariableIds, request.User);
            return new JsonResult(settings, RenrizaJsonOptions.PascalCase);
        }
    }
}
