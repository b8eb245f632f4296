/*
 * Handles files attached to QC orders: uploading with an extension allow-list and a 10 MB request
 * cap, editing metadata, deleting, and streaming the stored file back. An attachment is addressed
 * by charge, document number and node, plus a position and a line id. Every action maps a null
 * node to the empty string before calling the attachments repository. Write actions add a Write
 * requirement on qc-orders next to the class-level Read one. GetFile first confirms the row
 * exists, then asks the repository for a reachable path, and chooses the content type and
 * inline-or-download from that path's extension.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using ValdaVex.Others.Authorization;
using ValdaVex.Others.Shared;
using BeasBusiness.Models.QcOrder.QcOrderAttachment;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.QcOrders;

[Route("api/renriza/QcOrderAttachments")]
[Tags("QC Order Attachments")]
[RequirePermission("qc-orders", BeasBusiness.Models.Permission.AccessLevel.Read)]
public class QcOrderAttachmentsController : BaseODataController
{
    private readonly IQcOrderAttachmentsRepository attachments;

    /// <summary>Inline preview — image and PDF formats.</summary>
    private static readonly HashSet<string> InlineExtensions = new(StringComparer.OrdinalIgnoreCase)
    {
        ".pdf", ".png", ".jpg", ".jpeg", ".webp", ".gif", ".bmp",
    };

    /// <summary>
    /// Upload allow-list, checked case-insensitively against the client file name's extension, so
    /// 'REPORT.PDF' passes. The .svg, text and Office formats are accepted here but are not in the
    /// inline preview set.
    /// </summary>
    private static readonly HashSet<string> AllowedExtensions = new(StringComparer.OrdinalIgnoreCase)
    {
        ".pdf", ".png", ".jpg", ".jpeg", ".svg", ".webp", ".gif", ".bmp",
        ".txt", ".csv", ".json", ".xml",
        ".doc", ".docx", ".xls", ".xlsx", ".ppt", ".pptx",
    };

    public QcOrderAttachmentsController(IQcOrderAttachmentsRepository attachments)
    {
        this.attachments = attachments;
    }

    /// <summary>
    /// Uploads a file and creates the attachment row. Key fields are sent in the multipart form.
    /// </summary>
    [HttpPost("upload")]
    [RequirePermission("qc-orders", BeasBusiness.Models.Permission.AccessLevel.Write)]
    [RequestSizeLimit(10 * 1024 * 1024)]
    [ProducesResponseType(typeof(QcOrderAttachmentDto), StatusCodes.Status201Created)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    public async Task<ActionResult> Upload(
        [FromForm] string chargeId,
        [FromForm] int documentNumber,
        [FromForm] string nodeId,
        [FromForm] string? description,
        [FromForm] string? category,
        IFormFile file)
    {
        // A missing form file and a zero-byte file both get the same 400, before any extension
        // check.
        if (file == null || file.Length == 0)
        {
            return BadRequest(new { statusCode = 400, message = "No file provided." });
        }

        // Path.GetExtension keeps the leading dot, matching the set entries. A name like 'notes'
        // yields an empty string and is rejected just below.
        var ext = Path.GetExtension(file.FileName);
        if (string.IsNullOrEmpty(ext) || !AllowedExtensions.Contains(ext))
        {
            return BadRequest(new { statusCode = 400, message = $"File type '{ext}' is not allowed." });
        }

        var user = GetCurrentUser();

        // The stream is disposed when Upload returns, so CreateFromUploadAsync must finish reading
        // it before its task completes.
        using var stream = file.OpenReadStream();
        // The client's file name is passed along as given; description and category may be null.
        var created = await attachments.CreateFromUploadAsync(
            chargeId, documentNumber, nodeId ?? string.Empty,
            description, category, file.FileName, stream, user);

        // Responds with 201 and the created row in the body, serialized in PascalCase.
        return new JsonResult(created, RenrizaJsonOptions.PascalCase) { StatusCode = StatusCodes.Status201Created };
    }

    [HttpPut("by-key")]
    [RequirePermission("qc-orders", BeasBusiness.Models.Permission.AccessLevel.Write)]
    [ProducesResponseType(typeof(QcOrderAttachmentDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult> Put(
        [FromQuery] string chargeId,
        [FromQuery] int documentNumber,
        [FromQuery] string nodeId,
        [FromQuery] int positionId,
        [FromQuery] int lineId,
        [FromBody] QcOrderAttachmentDto dto)
    {
        var user = GetCurrentUser();
        // Only Description and Category are taken from the body. The key that identifies the
        // attachment comes entirely from the query string, and any other DTO fields are ignored.
        var updated = await attachments.UpdateAsync(
            chargeId, documentNumber, nodeId ?? string.Empty,
            positionId, lineId, dto.Description, dto.Category, user);

        return new JsonResult(updated, RenrizaJsonOptions.PascalCase);
    }

    [HttpDelete("by-key")]
    [RequirePermission("qc-orders", BeasBusiness.Models.Permission.AccessLevel.Write)]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult> Delete(
        [FromQuery] string chargeId,
        [FromQuery] int documentNumber,
        [FromQuery] string nodeId,
        [FromQuery] int positionId,
        [FromQuery] int lineId)
    {
        // Unlike GetFile, no row lookup happens here first; 204 is returned once DeleteAsync
        // completes without throwing.
        await attachments.DeleteAsync(chargeId, documentNumber, nodeId ?? string.Empty, positionId, lineId);
        return NoContent();
    }

    /// <summary>
    /// Streams the stored file back — the preview endpoint.
    /// Images / PDF render inline; everything else downloads with the stored file name.
    /// </summary>
    [HttpGet("by-key/file")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult> GetFile(
        [FromQuery] string chargeId,
        [FromQuery] int documentNumber,
        [FromQuery] string nodeId,
        [FromQuery] int positionId,
        [FromQuery] int lineId)
    {
        // Separates an unknown key, which gets a named 404 via RENRIZANotFound, from a known row
        // whose file cannot be reached, which gets a plain 404 below.
        var row = await attachments.GetByKeyAsync(chargeId, documentNumber, nodeId ?? string.Empty, positionId, lineId);
        if (row == null)
        {
            return RENRIZANotFound("QC Order Attachment", ("ChargeId", chargeId), ("LineId", lineId));
        }

        var path = await attachments.GetFilePathAsync(
            chargeId, documentNumber, nodeId ?? string.Empty, positionId, lineId);
        // A null path means the row exists but its file is not reachable. Only the file-name part
        // of the stored name is put into the message.
        if (path == null)
        {
            return NotFound(new { statusCode = 404, message = $"The file '{Path.GetFileName(row.FileName)}' is not reachable from the server." });
        }

        // The type comes from the resolved path's extension, not from the stored FileName. It is
        // lowercased so the switch and the SVG check see 'IMG.PNG' as '.png'.
        var ext = Path.GetExtension(path).ToLowerInvariant();
        // Maps every allow-listed extension; anything else falls back to application/octet-stream.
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
            _ => "application/octet-stream",
        };

        // An .svg can carry inline script — never let a served one execute in this origin.
        if (ext == ".svg")
        {
            // The header is set on the response before PhysicalFile runs, so it goes out with the
            // file body.
            Response.Headers["Content-Security-Policy"] = "script-src 'none'; object-src 'none'";
        }

        // Inline types are sent without a download name, so a browser can display them, and range
        // processing is turned off for them. All other types, .svg included, get the path's file
        // name and are therefore sent as an attachment download.
        return InlineExtensions.Contains(ext)
            ? PhysicalFile(path, contentType, enableRangeProcessing: false)
            : PhysicalFile(path, contentType, Path.GetFileName(path));
    }
}
