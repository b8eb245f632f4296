/*
 * Lists, serves, uploads and deletes custom icon files through the icons repository, which
 * resolves file names to disk paths. The controller picks the response MIME type and headers
 * itself. No class-level permission is applied, and only Delete carries a RequirePermission
 * attribute.
 */
using ValdaVex.Others.Authorization;
using ValdaVex.Others.Shared;
using BeasBusiness.Models.CustomIcon;
using BeasBusiness.Services.Repositories.System;
using Microsoft.AspNetCore.Mvc;


namespace ValdaVex.Controllers.System.CustomIcons;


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

    // ── List all custom icon files ──────────────────────
    [HttpGet]
    [ProducesResponseType(typeof(CustomIconDto[]), StatusCodes.Status200OK)]
    public async Task<ActionResult> GetAll()
    {
        var icons = await customIconsService.GetAllAsync();
        return new JsonResult(icons, RenrizaJsonOptions.PascalCase);
    }

    // ── Serve raw icon file ──────────────────────
    [HttpGet("{**fileName}")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult> GetFile([FromRoute] string fileName)
    {
        // The catch-all route lets fileName contain slashes; a null path from the repository
        // becomes a 404 with a JSON message.
        var path = await customIconsService.GetFilePathAsync(fileName);
        if (path == null)
            return NotFound(new { statusCode = StatusCodes.Status404NotFound, message = $"Custom icon '{fileName}' not found." });

        // The MIME type comes from the requested name's extension, lowercased, not from the
        // resolved path: "logos/A.JPEG" gives ".jpeg" and then image/jpeg, and an unknown
        // extension falls back to application/octet-stream.
        var ext = Path.GetExtension(fileName).ToLowerInvariant();
        var mimeType = ext switch
        {
            ".png" => "image/png",
            ".jpg" or ".jpeg" => "image/jpeg",
            ".svg" => "image/svg+xml",
            ".webp" => "image/webp",
            ".bmp" => "image/bmp",
            ".gif" => "image/gif",
            _ => "application/octet-stream"
        };

        // SVG can embed script, so SVG responses get a policy header that disables scripts and
        // plugin objects.
        if (ext == ".svg")
            Response.Headers["Content-Security-Policy"] = "script-src 'none'; object-src 'none'";

        return PhysicalFile(path, mimeType);
    }

    /// <summary>
    /// 1 MiB is 1,048,576 bytes; it is declared const so the RequestSizeLimit attribute can use it.
    /// </summary>
    private const long UploadCustomIconLimit = 1 * 1024 * 1024; 

    // ── Upload a new custom icon file ───────────────────────────
    [HttpPost]
    [RequestSizeLimit(UploadCustomIconLimit)] 
    [ProducesResponseType(typeof(CustomIconDto), StatusCodes.Status201Created)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    public async Task<ActionResult> Upload(IFormFile file)
    {
        // A missing or zero-length upload is rejected before any stream is opened.
        if (file == null || file.Length == 0)
            return BadRequest(new { statusCode = StatusCodes.Status400BadRequest, message = "No file provided." });

        using var stream = file.OpenReadStream();
        // The client-supplied file name goes to the repository unchanged, and the using
        // declaration disposes the stream only after UploadAsync completes.
        var icon = await customIconsService.UploadAsync(file.FileName, stream);
        return new JsonResult(icon, RenrizaJsonOptions.PascalCase) { StatusCode = StatusCodes.Status201Created };
    }

    // ── Delete a custom icon file ─────────────────────────
    [HttpDelete("{**fileName}")]
    [RequirePermission("admin.configuration", BeasBusiness.Models.Permission.AccessLevel.Update)]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult> Delete([FromRoute] string fileName)
    {
        await customIconsService.DeleteAsync(fileName);
        return NoContent();
    }
}
