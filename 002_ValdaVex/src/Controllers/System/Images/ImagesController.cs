/*
 * Serves and accepts picture files. GET checks the file's extension, rejects rooted paths, lets
 * the repository map the relative path to a full file path and then streams that file from disk.
 * POST hands an uploaded file to the repository and returns 409 on a name clash unless overwrite
 * is set.
 */
using System.Linq;
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Files;
using ValdaVex.Infrastructure.Localization;
using ValdaVex.Infrastructure.Serialization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.System.SapImages;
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
    /// Compared against the lowercased extension, so logo.PNG passes while logo.svg or a name with
    /// no extension is rejected.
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
        // A missing or empty path answers 404, not 400.
        if (string.IsNullOrEmpty(path))
            return NotFound();

        // The extension check runs before the rooted-path check, so C:\pics\a.png passes it and is
        // then refused with 400.
        var ext = Path.GetExtension(path).ToLowerInvariant();
        if (!AllowedExtensions.Contains(ext))
            throw new ArgumentException(localizer["SYSTEM.VALIDATION.INVALID_FILE_TYPE"].Value);

        // Block absolute paths before doing any filesystem work
        if (Path.IsPathRooted(path))
            return BadRequest();

        // A null from the repository, for example when no such file exists, yields 404. The
        // content type is chosen from the same extension.
        var fullPath = await sapImagesService.GetFilePathAsync(path);
        if (fullPath == null)
            return NotFound();

        return PhysicalFile(fullPath, FileDownloads.ContentType(ext));
    }

    /// <summary>
    /// Upload an image into the SAP PictureFolder. consumes a multipart form.
    /// </summary>
    [HttpPost]
    [RequirePermission("resources", AccessLevel.ReadWrite)]
    [RequestSizeLimit(10 * 1024 * 1024)] // mirrors the frontend 10 MB cap
    [ProducesResponseType(typeof(SapImageUploadResult), 201)]
    [ProducesResponseType(400)]
    [ProducesResponseType(409)]
    public async Task<ActionResult> Upload(
        IFormFile file,
        [FromQuery] bool overwrite = false)
    {
        // A missing or zero-length file returns a 400 with an error object and never reaches the
        // repository.
        if (file == null || file.Length == 0)
            return BadRequest(new { error = new { code = 400, message = "No file provided." } });

        // The stream stays open until UploadAsync completes and is disposed when the method
        // returns.
        using var stream = file.OpenReadStream();
        var result = await sapImagesService.UploadAsync(file.FileName, stream, overwrite);

        // The 409 message names result.FileName, as reported by the repository.
        if (result.Conflict)
            return Conflict(new { error = new { code = 409, message = $"A file named '{result.FileName}' already exists in the picture folder." } });

        // PascalCase so the SPA reads `SapPath` / `RelativePath` / `FileSize`
        // (TS `ImageUploadResult`) — matches IframePreflightController. The
        // default `new ObjectResult(...)` path serializes via AddOData's
        // camelCase resolver.
        return new JsonResult(result, RenrizaJsonOptions.PascalCase) { StatusCode = StatusCodes.Status201Created };
    }
}
