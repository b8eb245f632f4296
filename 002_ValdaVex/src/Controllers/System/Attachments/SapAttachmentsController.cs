/*
 * Serves files addressed by a path query string, but only when the path's extension passes the
 * attachment rules. GetFile and Exists apply the same checks in the same order: a non-empty path,
 * a permitted extension, then a physical path resolved by the repository. Every action needs
 * ReadOnly on any of four permission areas.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Files;
using ValdaVex.Infrastructure.Serialization;
using ValdaVex.Infrastructure.Localization;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.System;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Localization;

namespace ValdaVex.Controllers.System.Attachments
{
    [ApiController]
    [Route("api/system/sap-attachments")]
    [Tags("Attachments")]
    [RequirePermissionAny(BeasBusiness.Models.Permission.AccessLevel.ReadOnly,
        "documents",
        "work-orders",
        "work-order-positions",
        "resources")]
    public class SapAttachmentsController : ControllerBase
    {
        private readonly ISapAttachmentsRepository attachmentsService;
        private readonly IAttachmentRulesRepository attachmentRules;
        private readonly IStringLocalizer<SharedMessages> localizer;

        public SapAttachmentsController(ISapAttachmentsRepository attachmentsService, IAttachmentRulesRepository attachmentRules, IStringLocalizer<SharedMessages> localizer)
        {
            this.attachmentsService = attachmentsService;
            this.attachmentRules = attachmentRules;
            this.localizer = localizer;
        }

        [HttpGet]
        [ProducesResponseType(typeof(FileStreamResult), 200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        public async Task<IActionResult> GetFile([FromQuery] string path)
        {
            // An empty or missing path answers 404, the same as an unresolved path below, rather
            // than a validation error.
            if (string.IsNullOrEmpty(path))
            {
                return NotFound();
            }

            // The extension check runs before the repository lookup, so a disallowed type is
            // refused even when the file exists.
            if (!await IsServableTypeAsync(path))
            {
                throw new ArgumentException(localizer["SYSTEM.VALIDATION.INVALID_FILE_TYPE"].Value);
            }

            var filePath = await attachmentsService.GetFilePathAsync(path);
            if (filePath == null)
            {
                return NotFound();
            }

            // Unlike the other download actions, the download name comes from the resolved
            // physical path, not from the requested one.
            return FileDownloads.Serve(this, filePath, Path.GetFileName(filePath));
        }

        [HttpGet("exists")]
        [ProducesResponseType(200)]
        public async Task<IActionResult> Exists([FromQuery] string path)
        {
            // Evaluation stops at the first failing check, so the rules and the repository are
            // queried only when the earlier checks pass. A disallowed type yields false here
            // instead of throwing.
            var exists = !string.IsNullOrEmpty(path)
                && await IsServableTypeAsync(path)
                && await attachmentsService.GetFilePathAsync(path) != null;

            // The result is wrapped in a RENRIZA response so the client receives the boolean in the
            // usual envelope.
            return new JsonResult(new BeasBusiness.Others.Response.RENRIZAResponse<bool>(exists), RenrizaJsonOptions.PascalCase);
        }

        // Only file types permitted by the attachment rules can be served.
        private async Task<bool> IsServableTypeAsync(string path)
        {
            // The rules are requested on every call rather than held by the controller.
            var rules = await attachmentRules.GetAsync();
            // The extension keeps its dot and is lowercased, so docs/Plan.PDF yields .pdf. A name
            // with no extension yields an empty string and is refused.
            var ext = Path.GetExtension(path).ToLowerInvariant();
            return ext.Length > 0 && rules.Permits(ext);
        }
    }
}
