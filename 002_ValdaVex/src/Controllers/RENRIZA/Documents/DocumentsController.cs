/*
 * Manages document records keyed by type, identifier and number, plus their attached files, at
 * api/renriza/Documents. Record actions go through IDocumentsRepository and file actions through
 * IDocumentsFileRepository, so a record and an uploaded file are handled by separate calls. Each
 * response with a body is written as a JsonResult with RenrizaJsonOptions.PascalCase rather than
 * through Ok. Upload checks that a file is present and has an allowed extension before streaming
 * it to storage, and GetFile resolves a stored path and hands it to FileDownloads.Serve.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Filters;
using ValdaVex.Infrastructure.Serialization;
using ValdaVex.Infrastructure.Files;
using BeasBusiness.Models.Document;
using BeasBusiness.Models.Permission;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.Documents;

/// <summary>
/// Documents — identified by Type + Identifier + Number.
/// </summary>
[Route("api/renriza/Documents")]
[Tags("Documents")]
[RequirePermission("documents", AccessLevel.Read)]
public class DocumentsController : BaseODataController
{
    /// <summary>
    /// Case-insensitive list consulted only by Upload, so ".PDF" passes like ".pdf"; downloads are
    /// not checked against it.
    /// </summary>
    private static readonly HashSet<string> AllowedExtensions = new(StringComparer.OrdinalIgnoreCase)
    {
        ".pdf", ".png", ".jpg", ".jpeg", ".svg", ".webp", ".gif", ".bmp",
        ".txt", ".csv", ".json", ".xml",
        ".doc", ".docx", ".xls", ".xlsx", ".ppt", ".pptx"
    };

    private readonly IDocumentsRepository _documents;
    /// <summary>
    /// Stores and locates files by type and identifier only, without the document number used by
    /// the record repository.
    /// </summary>
    private readonly IDocumentsFileRepository _documentFiles;

    public DocumentsController(IDocumentsRepository documents, IDocumentsFileRepository documentFiles)
    {
        _documents = documents;
        _documentFiles = documentFiles;
    }

    /// <summary>
    /// Lists documents of a scope given by Type and Identifier.
    /// </summary>
    [HttpGet]
    [ProducesResponseType(typeof(List<DocumentDto>), 200)]
    public async Task<ActionResult> Get([FromQuery] string type, [FromQuery] string identifier)
    {
        // Both query values are required (non-nullable), so an absent one answers 400 before the repository.
        var list = await _documents.GetByScopeAsync(type, identifier);
        return new JsonResult(list, RenrizaJsonOptions.PascalCase);
    }

    /// <summary>
    /// The :int constraint means a non-numeric number segment does not match this route at all.
    /// </summary>
    [HttpGet("{type}/{identifier}/{number:int}")]
    [ProducesResponseType(typeof(DocumentDto), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult> Get([FromRoute] string type, [FromRoute] string identifier, [FromRoute] int number)
    {
        var result = await _documents.GetByKeyAsync(type, identifier, number);
        // All three key parts go into the not-found response in route order.
        if (result == null) return RENRIZANotFound("DOCUMENT", type, identifier, number);
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    [HttpPost]
    [RequirePermission("documents", AccessLevel.Write)]
    [ProducesResponseType(typeof(DocumentDto), 201)]
    [ProducesResponseType(400)]
    public async Task<ActionResult> Post([FromBody] DocumentDto dto)
    {
        var user = GetCurrentUser();
        var result = await _documents.CreateAsync(dto, user);
        // The 201 is set by hand, so unlike CreatedAtAction no Location header is added.
        return new JsonResult(result, RenrizaJsonOptions.PascalCase) { StatusCode = StatusCodes.Status201Created };
    }

    [HttpPut("{type}/{identifier}/{number:int}")]
    [RequirePermission("documents", AccessLevel.Write)]
    [ProducesResponseType(typeof(DocumentDto), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult> Put([FromRoute] string type, [FromRoute] string identifier, [FromRoute] int number, [FromBody] DocumentDto dto)
    {
        var user = GetCurrentUser();
        var result = await _documents.UpdateAsync(type, identifier, number, dto, user);
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    [HttpDelete("{type}/{identifier}/{number:int}")]
    [RequirePermission("documents", AccessLevel.Write)]
    [ProducesResponseType(204)]
    [ProducesResponseType(404)]
    public async Task<ActionResult> Delete([FromRoute] string type, [FromRoute] string identifier, [FromRoute] int number)
    {
        await _documents.DeleteAsync(type, identifier, number);
        return NoContent();
    }

    // --- File upload/download ---

    public class UploadResult
    {
        /// <summary>
        /// Set from the stored name returned by UploadAsync, not from the client's file.FileName.
        /// </summary>
        public required string FileName { get; set; }
        public required string Url { get; set; }
    }

    [HttpPost("upload")]
    [RequirePermission("documents", AccessLevel.Write)]
    [RequestSizeLimit(10 * 1024 * 1024)] // 10 MB
    [ProducesResponseType(typeof(UploadResult), 201)]
    [ProducesResponseType(400)]
    public async Task<ActionResult> Upload(
        [FromForm] string type,
        [FromForm] string identifier,
        IFormFile file)
    {
        // A missing or zero-length file is rejected before any extension check or storage call.
        if (file == null || file.Length == 0)
            return BadRequest(new { Error = new { Code = 400, Message = "No file provided." } });

        // The extension comes from the client-supplied name: "report.PDF" gives ".PDF" and passes,
        // "README" gives an empty string and is rejected, and "data.tar.gz" gives ".gz" and is
        // rejected.
        var ext = Path.GetExtension(file.FileName);
        if (string.IsNullOrEmpty(ext) || !AllowedExtensions.Contains(ext))
            return BadRequest(new { Error = new { Code = 400, Message = $"File type '{ext}' is not allowed." } });

        // The using declaration keeps the stream open until the awaited upload completes and
        // disposes it when the method returns.
        using var stream = file.OpenReadStream();
        var (storedName, url) = await _documentFiles.UploadAsync(type, identifier, file.FileName, stream);

        var result = new UploadResult { FileName = storedName, Url = url };
        return new JsonResult(result, RenrizaJsonOptions.PascalCase) { StatusCode = 201 };
    }

    /// <summary>
    /// Downloads an attached document file. Requires read access on "documents".
    /// </summary>
    [HttpGet("{type}/{identifier}/file/{**fileName}")]
    [ProducesResponseType(200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult> GetFile([FromRoute] string type, [FromRoute] string identifier, [FromRoute] string fileName)
    {
        var path = await _documentFiles.GetFilePathAsync(type, identifier, fileName);
        // Throwing here rather than returning RENRIZANotFound still gives a 404 only if the exception
        // is mapped to one elsewhere; the list and read actions return their result directly.
        if (path == null) throw new EntityNotFoundException("DOCUMENT", type, identifier, fileName);
        // Path.GetFileName keeps only the last segment as the download name, so "sub/a.pdf" is
        // offered as "a.pdf" while the full value was used for the lookup.
        return FileDownloads.Serve(this, path, Path.GetFileName(fileName));
    }
}
