using BeasBusiness.Models.Permission;
using BeasBusiness.Models.System.SapImages;
using BeasBusiness.Services.Repositories.System;
using ValdaVex.Others.Authorization;
using ValdaVex.Others.Integration.CrossDb;
using ValdaVex.Others.Shared;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.System.Images;


/// <summary>
/// The GET has no permission attribute, while Upload requires resources read-write access.
/// </summary>
[ApiController]
[Route("api/system/images")]
[Tags("Images")] // Scalar sidebar grouping
public class ImagesController : ControllerBase
{
    private readonly ISapImagesRepository sapImagesService;
    private readonly Microsoft.Extensions.Localization.IStringLocalizer<SharedMessages> localizer;

    // Only whitelisted image extensions can be served — no arbitrary file/HTML/JS.
    private static readonly string[] AllowedExtensions = { ".jpg", ".jpeg", ".png", ".gif", ".bmp", ".webp" };

    public ImagesController(ISapImagesRepository sapImagesService,
        Microsoft.Extensions.Localization.IStringLocalizer<SharedMessages> localizer)
    {
        this.sapImagesService = sapImagesService;
        this.localizer = localizer;
    }

    [HttpGet]
    [ProducesResponseType(typeof(FileStreamResult), 200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    public async Task<IActionResult> GetImage(
        [FromQuery] string path)
    {
        // An empty or missing path answers 404 rather than 400.
        if (string.IsNullOrEmpty(path))
            return NotFound();

        // Extension checks are case-insensitive, so "photo.JPG" passes as ".jpg" and gets
        // image/jpeg.
        var extension = Path.GetExtension(path).ToLowerInvariant();
        if (!AllowedExtensions.Contains(extension))
            return BadRequest(localizer["InvalidFileType"].Value);

        // Reject absolute paths up front — the service combines basePath+path,
        // and an absolute second operand would make Path.Combine ignore the base
        // entirely (an unauthenticated arbitrary-file-read via e.g. path=/etc/passwd).
        if (Path.IsPathRooted(path))
            return BadRequest();

        // A null result from the repository means no file to serve and becomes 404.
        string? imagePath = await sapImagesService.GetFilePathAsync(path);
        if (imagePath == null)
            return NotFound();

        // The fallback is unreachable while the mapping covers every entry in AllowedExtensions;
        // keep both lists in step.
        var mimeType = extension switch
        {
            ".jpg" or ".jpeg" => "image/jpeg",
            ".png" => "image/png",
            ".gif" => "image/gif",
            ".bmp" => "image/bmp",
            ".webp" => "image/webp",
            _ => "application/octet-stream"
        };

        // PhysicalFile serves the file stream directly.
        return PhysicalFile(imagePath, mimeType, enableRangeProcessing: false);
    }
}
