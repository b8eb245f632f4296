/*
 * Lists the icon files the repository knows about and streams one icon from disk by name. GetFile
 * asks the repository to turn the requested name into a physical path. It answers 404 with a JSON
 * body when that path is null, and otherwise serves the file with a content type taken from the
 * name's extension.
 */
using System.IO;
using ValdaVex.Others.Shared;
using BeasBusiness.Models.CustomIcon;
using BeasBusiness.Services.Repositories.System;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.System.BeasIcons;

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

    // ── List all BEAS Icon files ──────────────────────
    [HttpGet]
    [ProducesResponseType(typeof(CustomIconDto[]), StatusCodes.Status200OK)]
    public async Task<ActionResult> GetAll()
    {
        CustomIconDto[] icons = await beasIconsService.GetAllAsync();
        return new JsonResult(icons, RenrizaJsonOptions.PascalCase);
    }

    // ── Serve raw icon file ──────────────────────
    [HttpGet("{**fileName}")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult> GetFile([FromRoute] string fileName)
    {
        // The catch-all route parameter lets the name contain slashes, so a nested name such as
        // "sub/a.png" reaches the repository whole.
        var path = await beasIconsService.GetFilePathAsync(fileName);
        if (path == null)
            return NotFound(new { statusCode = StatusCodes.Status404NotFound, message = $"Beas icon '{fileName}' not found." });

        // The content type comes from the requested name, not the resolved path, and case is
        // ignored: "Logo.PNG" gives ".png" and so image/png, while ".tiff" or a name without an
        // extension falls to application/octet-stream.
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

        return PhysicalFile(path, mimeType);
    }
}
