/*
 * Lists custom icons, reports their upload rules, serves stored icon files, accepts uploads and
 * deletes files. The repository decides where files live and what they are called. This controller
 * only turns a requested name into a file response with a content type taken from the extension.
 * The file routes use a catch-all parameter, so a name may contain slashes. Uploads are limited to
 * 20 MB by the request size limit and rejected here when empty. Deletion requires Update on
 * admin.configuration.
 */
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Serialization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.System;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.System.CustomIcons
{
    [ApiController]
    [Route("api/system/custom-icons")]
    [Tags("Custom Icons")]
    public class CustomIconsController : ControllerBase
    {
        private readonly ICustomIconsRepository customIconsService;

        public CustomIconsController(ICustomIconsRepository customIconsService)
        {
            this.customIconsService = customIconsService;
        }

        /// <summary>
        /// Returns the list of all custom icons.
        /// </summary>
        [HttpGet]
        [ProducesResponseType(typeof(BeasBusiness.Models.CustomIcon.CustomIconDto[]), 200)]
        public async Task<ActionResult> GetAll()
        {
            var result = await customIconsService.GetAllAsync();
            return new JsonResult(result, RenrizaJsonOptions.PascalCase);
        }

        /// <summary>
        /// Returns the validation rules for custom icon uploads.
        /// </summary>
        [HttpGet("rules")]
        [ProducesResponseType(typeof(BeasBusiness.Models.FileStore.FileStoreRulesDto), 200)]
        public async Task<ActionResult> GetRules()
        {
            var result = await customIconsService.GetRulesAsync();
            return new JsonResult(result, RenrizaJsonOptions.PascalCase);
        }

        /// <summary>
        /// Returns the binary content of a stored custom icon file.
        /// </summary>
        [HttpGet("{**fileName}")]
        [ProducesResponseType(200)]
        [ProducesResponseType(404)]
        public async Task<ActionResult> GetFile([FromRoute] string fileName)
        {
            // When GetFilePathAsync returns null, the name is reported as missing by throwing
            // EntityNotFoundException with CUSTOM_ICON and the requested name.
            var filePath = await customIconsService.GetFilePathAsync(fileName);

            if (filePath == null)
            {
                throw new EntityNotFoundException("CUSTOM_ICON", new object[] { fileName });
            }

            // The extension is lower-cased, so ICON.PNG and icon.png both map to image/png. An
            // unlisted extension such as .ico, or a name with no extension, falls back to
            // application/octet-stream.
            var extension = Path.GetExtension(fileName).ToLowerInvariant();
            var mimeType = extension switch
            {
                ".png" => "image/png",
                ".jpg" or ".jpeg" => "image/jpeg",
                ".svg" => "image/svg+xml",
                ".webp" => "image/webp",
                ".bmp" => "image/bmp",
                ".gif" => "image/gif",
                _ => "application/octet-stream"
            };
            // SVG is a markup format that can hold script. This header forbids scripts and
            // embedded objects when an SVG response is opened directly, and other image types get
            // no extra header.
            if (extension == ".svg")
            {
                Response.Headers["Content-Security-Policy"] = "script-src 'none'; object-src 'none'";
            }
            // PhysicalFile streams straight from disk and requires an absolute path, so the
            // repository's path is passed as it was returned.
            return PhysicalFile(filePath, mimeType);
        }

        /// <summary>
        /// Uploads a new custom icon file.
        /// </summary>
        [HttpPost]
        [RequestSizeLimit(20 * 1024 * 1024)] // 20 MB
        [ProducesResponseType(typeof(BeasBusiness.Models.CustomIcon.CustomIconDto), 201)]
        [ProducesResponseType(400)]
        public async Task<ActionResult> Upload(IFormFile file)
        {
            // A missing form file or a zero-byte upload is rejected with ArgumentException before
            // the repository is called.
            if (file == null || file.Length == 0)
            {
                throw new ArgumentException("No file provided.");
            }

            // The stream stays open until the action ends, after UploadAsync has read it. The
            // client's file name is passed unchanged, so checking it against the upload rules is
            // left to the repository.
            using var stream = file.OpenReadStream();
            var result = await customIconsService.UploadAsync(file.FileName, stream);
            return new JsonResult(result, RenrizaJsonOptions.PascalCase) { StatusCode = StatusCodes.Status201Created };
        }

        /// <summary>
        /// Deletes a stored custom icon file.
        /// </summary>
        [HttpDelete("{**fileName}")]
        [RequirePermission("admin.configuration", AccessLevel.Update)]
        [ProducesResponseType(204)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        public async Task<ActionResult> Delete([FromRoute] string fileName)
        {
            // fileName arrives through the catch-all route and is passed to DeleteAsync as
            // received; the declared 400 and 404 outcomes can only come from that call.
            await customIconsService.DeleteAsync(fileName);
            return NoContent();
        }
    }
}
