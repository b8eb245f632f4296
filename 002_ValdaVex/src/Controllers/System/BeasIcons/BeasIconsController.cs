/*
 * Lists custom icons and serves icon image files. The list comes from the repository as one array.
 * A file request resolves a catch-all name to a physical path and picks the response content type
 * from the requested name's extension.
 */
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Serialization;
using BeasBusiness.Models.CustomIcon;
using BeasBusiness.Services.Repositories.System;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.System.BeasIcons
{
    [ApiController]
    [Route("api/system/beas-icons")]
    [Tags("Beas Icons")]
    public class BeasIconsController : ControllerBase
    {
        private readonly IBeasIconsRepository beasIconsService;

        public BeasIconsController(IBeasIconsRepository beasIconsService)
        {
            this.beasIconsService = beasIconsService;
        }

        [HttpGet]
        [ProducesResponseType(typeof(CustomIconDto[]), 200)]
        public async Task<ActionResult> GetAll()
        {
            var icons = await beasIconsService.GetAllAsync();
            return new JsonResult(icons, RenrizaJsonOptions.PascalCase);
        }

        [HttpGet("{**fileName}")]
        [ProducesResponseType(200)]
        [ProducesResponseType(404)]
        public async Task<ActionResult> GetFile([FromRoute] string fileName)
        {
            var filePath = await beasIconsService.GetFilePathAsync(fileName);

            if (filePath == null)
            {
                throw new BeasBusiness.Others.Exceptions.EntityNotFoundException("BEAS_ICON", new object[] { fileName });
            }

            // The type is taken from the requested fileName, not the resolved path, and is
            // lowercased, so Logo.PNG maps to image/png.
            var ext = Path.GetExtension(fileName).ToLowerInvariant();
            // Unlisted extensions fall back to application/octet-stream, and so does a name with
            // no extension.
            var contentType = ext switch
            {
                ".png" => "image/png",
                ".jpg" or ".jpeg" => "image/jpeg",
                ".svg" => "image/svg+xml",
                ".webp" => "image/webp",
                ".bmp" => "image/bmp",
                ".gif" => "image/gif",
                _ => "application/octet-stream"
            };

            // PhysicalFile is used here instead of FileDownloads.Serve, so the content type chosen
            // above is applied to the response.
            return PhysicalFile(filePath, contentType);
        }
    }
}
