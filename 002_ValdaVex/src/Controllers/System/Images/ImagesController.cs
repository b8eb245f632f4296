using System.Linq;
using ValdaVex.Infrastructure.Files;
using ValdaVex.Infrastructure.Localization;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.System;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Localization;

namespace ValdaVex.Controllers.System.Images;

[ApiController]
[Route("api/system/images")]
[Tags("Images")]
public class ImagesController : ControllerBase
{
    /// <summary>
    /// The extension is compared in lowercase, so ".PNG" is accepted as ".png".
    /// </summary>
    private static readonly string[] AllowedExtensions = { ".jpg", ".jpeg", ".png", ".gif", ".bmp", ".webp" };
    private readonly ISapImagesRepository sapImagesService;
    private readonly IStringLocalizer<SharedMessages> localizer;

    public ImagesController(ISapImagesRepository sapImagesService, IStringLocalizer<SharedMessages> localizer)
    {
        this.sapImagesService = sapImagesService;
        this.localizer = localizer;
    }

    [HttpGet]
    [ProducesResponseType(typeof(FileStreamResult), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<IActionResult> GetImage([FromQuery] string path)
    {
        // An empty path answers 404 rather than 400, the same as a file the repository cannot
        // resolve.
        if (string.IsNullOrEmpty(path))
            return NotFound();

        // The extension check runs before the rooted-path check, so an absolute path with a bad
        // extension gets the localized type error instead of a 400.
        var ext = Path.GetExtension(path).ToLowerInvariant();
        if (!AllowedExtensions.Contains(ext))
            throw new ArgumentException(localizer["SYSTEM.VALIDATION.INVALID_FILE_TYPE"].Value);

        // Block absolute paths before doing any filesystem work
        if (Path.IsPathRooted(path))
            return BadRequest();

        var fullPath = await sapImagesService.GetFilePathAsync(path);
        if (fullPath == null)
            return NotFound();

        // The content type comes from the already validated extension, not from the file's
        // contents.
        return PhysicalFile(fullPath, FileDownloads.ContentType(ext));
    }
}
