/*
 * Manages documents addressed by a type, an identifier and a number, and serves their attached
 * files. Metadata actions call the documents repository and serialize through JsonResult with
 * RenrizaJsonOptions.PascalCase, while GetFile asks the file repository for a physical path and
 * streams that file from disk. Writes need Write access on "documents" and pass the current user
 * along. Each file gets a content type from its extension and is either shown inline or sent as a
 * named download.
 */
using ValdaVex.Others.Authorization;
using ValdaVex.Others.Shared;
using BeasBusiness.Models.Document;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.Documents;

[Route("api/renriza/Documents")]
[Tags("Documents")]
[RequirePermission("documents")]
public class DocumentsController : BaseODataController
{
    /// <summary>
    /// These extensions are served without a download name, so browsers may display them in place.
    /// The set ignores case, though GetFile lowercases the extension before checking. SVG is
    /// absent, so it is always sent as an attachment.
    /// </summary>
    private static readonly HashSet<string> InlineExtensions = new(StringComparer.OrdinalIgnoreCase)
    {
        ".pdf", ".png", ".jpg", ".jpeg", ".webp", ".gif", ".bmp"
    };

    private readonly IDocumentsRepository documents;
    private readonly IDocumentsFileRepository documentFiles;

    public DocumentsController(IDocumentsRepository documents, IDocumentsFileRepository documentFiles)
    {
        this.documents = documents;
        this.documentFiles = documentFiles;
    }

    [HttpGet]
    [ProducesResponseType(typeof(List<DocumentDto>), 200)]
    public async Task<ActionResult> Get(
        [FromQuery] string type,
        [FromQuery] string identifier)
    {
        var result = await this.documents.GetByScopeAsync(type, identifier);
        // JsonResult serializes with these options instead of the app's default JSON settings,
        // keeping property names in PascalCase.
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    /// <summary>
    /// The int constraint means a non-numeric number segment does not match this route at all.
    /// </summary>
    [HttpGet("{type}/{identifier}/{number:int}")]
    [ProducesResponseType(typeof(DocumentDto), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult> Get(
        [FromRoute] string type,
        [FromRoute] string identifier,
        [FromRoute] int number)
    {
        var document = await this.documents.GetByKeyAsync(type, identifier, number);
        // The not-found reply lists all three key parts.
        if (document == null)
            return RENRIZANotFound("Document", ("Type", type), ("Identifier", identifier), ("Number", number));

        return new JsonResult(document, RenrizaJsonOptions.PascalCase);
    }

    [HttpPost]
    [RequirePermission("documents", AccessLevel.Write)]
    [ProducesResponseType(typeof(DocumentDto), 201)]
    [ProducesResponseType(400)]
    public async Task<ActionResult> Post([FromBody] DocumentDto dto)
    {
        var user = this.GetCurrentUser();
        var created = await this.documents.CreateAsync(dto, user);
        // Status 201 is set directly on the JsonResult, so unlike a CreatedAtAction reply no
        // Location header is added.
        return new JsonResult(created, RenrizaJsonOptions.PascalCase) { StatusCode = 201 };
    }

    [HttpPut("{type}/{identifier}/{number:int}")]
    [RequirePermission("documents", AccessLevel.Write)]
    [ProducesResponseType(typeof(DocumentDto), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult> Put(
        [FromRoute] string type,
        [FromRoute] string identifier,
        [FromRoute] int number,
        [FromBody] DocumentDto dto)
    {
        var user = this.GetCurrentUser();
        var updated = await this.documents.UpdateAsync(type, identifier, number, dto, user);
        return new JsonResult(updated, RenrizaJsonOptions.PascalCase);
    }

    [HttpDelete("{type}/{identifier}/{number:int}")]
    [RequirePermission("documents", AccessLevel.Write)]
    [ProducesResponseType(204)]
    [ProducesResponseType(404)]
    public async Task<ActionResult> Delete(
        [FromRoute] string type,
        [FromRoute] string identifier,
        [FromRoute] int number)
    {
        // 204 is returned once DeleteAsync finishes; no existence check is made here.
        await this.documents.DeleteAsync(type, identifier, number);
        return NoContent();
    }

    /// <summary>
    /// The catch-all {**fileName} lets the name contain slashes, e.g. "scans/a.PDF".
    /// </summary>
    [HttpGet("{type}/{identifier}/file/{**fileName}")]
    [ProducesResponseType(200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult> GetFile(
        [FromRoute] string type,
        [FromRoute] string identifier,
        [FromRoute] string fileName)
    {
        var path = await this.documentFiles.GetFilePathAsync(type, identifier, fileName);
        // A null path gives a 404 with an inline Error object holding Code and Message, not the
        // RENRIZANotFound shape used by the other actions.
        if (path == null)
            return NotFound(new { Error = new { Code = 404, Message = $"Document file '{fileName}' not found for '{type}/{identifier}'." } });

        // The extension comes from the last path segment and is lowercased, so "scans/a.PDF" gives
        // ".pdf". A name with no extension gives an empty string and falls through to
        // application/octet-stream.
        var ext = Path.GetExtension(fileName).ToLowerInvariant();
        var contentType = ext switch
        {
            ".pdf" => "application/pdf",
            ".png" => "image/png",
            ".jpg" or ".jpeg" => "image/jpeg",
            ".svg" => "image/svg+xml",
            ".webp" => "image/webp",
            ".gif" => "image/gif",
            ".bmp" => "image/bmp",
            ".txt" => "text/plain",
            ".csv" => "text/csv",
            ".json" => "application/json",
            ".xml" => "application/xml",
            ".doc" => "application/msword",
            ".docx" => "application/vnd.openxmlformats-officedocument.wordprocessingml.document",
            ".xls" => "application/vnd.ms-excel",
            ".xlsx" => "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
            ".ppt" => "application/vnd.ms-powerpoint",
            ".pptx" => "application/vnd.openxmlformats-officedocument.presentationml.presentation",
            _ => "application/octet-stream"
        };

        // SVG can contain script — block execution when rendered in a browser
        if (ext == ".svg")
            Response.Headers["Content-Security-Policy"] = "script-src 'none'; object-src 'none'";

        // Example: ".pdf" matches, so the file is returned with no download name and with range
        // processing off.
        if (InlineExtensions.Contains(ext))
            return PhysicalFile(path, contentType, enableRangeProcessing: false);

        // Passing a download name makes the response an attachment; Path.GetFileName strips
        // folders, so "scans/report.docx" downloads as "report.docx".
        return PhysicalFile(path, contentType, Path.GetFileName(fileName));
    }
}
