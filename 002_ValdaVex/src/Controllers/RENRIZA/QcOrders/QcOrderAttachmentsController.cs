using System.IO;
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Serialization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.QcOrder.QcOrderAttachment;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.QcOrders;

/// <summary>
/// Attachments of QC orders are addressed by a composite key (charge id, document number, node id,
/// position id, line id) passed as query parameters. Every action needs at least View on
/// "qc-orders", and changes need Add.
/// </summary>
[Route("api/renriza/QcOrderAttachments")]
[Tags("QC Order Attachments")]
[RequirePermission("qc-orders", AccessLevel.View)]
public class QcOrderAttachmentsController : BaseODataController
{
    private readonly IQcOrderAttachmentsRepository attachments;

    public QcOrderAttachmentsController(IQcOrderAttachmentsRepository attachments)
        => this.attachments = attachments;

    /// <summary>
    /// File types that a QC attachment is allowed to carry. Kept as a
    /// short, explicit allow-list — an upload is a stored artifact and a
    /// later download serves it back, so a content type the client
    /// chooses is never trusted.
    /// </summary>
    private static readonly HashSet<string> AllowedExtensions = new(StringComparer.OrdinalIgnoreCase)
    {
        ".pdf", ".png", ".jpg", ".jpeg", ".svg", ".webp", ".gif", ".bmp",
        ".txt", ".csv", ".json", ".xml",
        ".doc", ".docx", ".xls", ".xlsx", ".ppt", ".pptx",
    };

    /// <summary>
    /// Types served inline (an image / embedded PDF preview);
    /// everything else is offered as a file download.
    /// </summary>
    private static readonly HashSet<string> InlineExtensions = new(StringComparer.OrdinalIgnoreCase)
    {
        ".pdf", ".png", ".jpg", ".jpeg", ".webp", ".gif", ".bmp",
    };

    // ─── UPLOAD (POST /upload) ───
    [HttpPost("upload")]
    [RequirePermission("qc-orders", AccessLevel.Add)]
    [RequestSizeLimit(10L * 1024 * 1024)] // 10 MB ceiling per upload
    [ProducesResponseType(typeof(QcOrderAttachmentDto), StatusCodes.Status201Created)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    public async Task<ActionResult> Upload(
        [FromForm] string chargeId,
        [FromForm] int documentNumber,
        [FromForm] string? nodeId,
        [FromForm] string? description,
        [FromForm] string? category,
        IFormFile file)
    {
        // An empty upload is refused before the extension check, so a zero-byte file never reaches
        // the repository.
        if (file is null || file.Length == 0)
            throw new ArgumentException("No file provided.");

        // The type is decided only from the file name's extension. A name without one yields an
        // empty string and is refused along with anything outside the allow-list.
        var extension = Path.GetExtension(file.FileName);
        if (string.IsNullOrEmpty(extension) || !AllowedExtensions.Contains(extension))
            throw new ArgumentException($"File type '{extension}' is not allowed.");

        // The uploader's identity comes from the base controller and is handed to the repository
        // to record with the row.
        var currentUser = GetCurrentUser();
        // The request stream is disposed once the repository call returns, so the repository has
        // to finish reading it inside that call.
        using var stream = file.OpenReadStream();
        // A missing node id is normalised to an empty string. The update, delete and file actions
        // do the same, so all of them address the same key.
        var result = await attachments.CreateFromUploadAsync(
            chargeId, documentNumber, nodeId ?? string.Empty, description, category,
            file.FileName, stream, currentUser);

        // A new attachment answers with 201 and the created row, serialised in PascalCase like the
        // other RENRIZA endpoints.
        return new JsonResult(result, RenrizaJsonOptions.PascalCase) { StatusCode = StatusCodes.Status201Created };
    }

    // ─── UPDATE (PUT /by-key) ───
    [HttpPut("by-key")]
    [RequirePermission("qc-orders", AccessLevel.Add)]
    [ProducesResponseType(typeof(QcOrderAttachmentDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult> Put(
        [FromQuery] string  chargeId,
        [FromQuery] int     documentNumber,
        [FromQuery] string? nodeId,
        [FromQuery] int     positionId,
        [FromQuery] int     lineId,
        [FromBody]  QcOrderAttachmentDto dto)
    {
        var currentUser = GetCurrentUser();
        // Only the description and category are taken from the body. The key comes from the query,
        // so the body cannot move a row to another order.
        var result = await attachments.UpdateAsync(chargeId, documentNumber, nodeId ?? string.Empty, positionId, lineId,
            dto.Description, dto.Category, currentUser);
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    // ─── DELETE (DELETE /by-key) ───
    [HttpDelete("by-key")]
    [RequirePermission("qc-orders", AccessLevel.Add)]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult> Delete(
        [FromQuery] string  chargeId,
        [FromQuery] int     documentNumber,
        [FromQuery] string? nodeId,
        [FromQuery] int     positionId,
        [FromQuery] int     lineId)
    {
        // The action always answers 204 once the repository call returns.
        await attachments.DeleteAsync(chargeId, documentNumber, nodeId ?? string.Empty, positionId, lineId);
        return NoContent();
    }

    // ─── FILE  (GET /by-key/file) — serves the stored artifact ───
    [HttpGet("by-key/file")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult> GetFile(
        [FromQuery] string  chargeId,
        [FromQuery] int     documentNumber,
        [FromQuery] string? nodeId,
        [FromQuery] int     positionId,
        [FromQuery] int     lineId)
    {
        // The row is looked up first so that an unknown key gives the RENRIZA not-found response
        // rather than an error about the stored file.
        var row = await attachments.GetByKeyAsync(chargeId, documentNumber, nodeId ?? string.Empty, positionId, lineId);
        if (row == null)
            return RENRIZANotFound("QC_ORDER_ATTACHMENT", chargeId, lineId);

        // The path served comes from the repository, never from the request. The content type and
        // download name below are derived from this stored path, not from the uploaded name.
        var storedPath = await attachments.GetFilePathAsync(
            chargeId, documentNumber, nodeId ?? string.Empty, positionId, lineId);
        // A row whose file cannot be resolved is reported through KeyNotFoundException, and only
        // the bare file name is put in the message.
        if (storedPath is null)
            // The row is there but its stored file could not be resolved.
            throw new KeyNotFoundException(
                $"The file '{Path.GetFileName(row.FileName)}' is not reachable from the server.");

        // The extension is lower-cased so the case-sensitive switch below matches; anything
        // unlisted is served as application/octet-stream.
        var extension = Path.GetExtension(storedPath).ToLowerInvariant();
        var contentType = extension switch
        {
            ".pdf"  => "application/pdf",
            ".png"  => "image/png",
            ".jpg" or ".jpeg" => "image/jpeg",
            ".svg"  => "image/svg+xml",
            ".webp" => "image/webp",
            ".gif"  => "image/gif",
            ".bmp"  => "image/bmp",
            ".txt"  => "text/plain",
            ".csv"  => "text/csv",
            ".json" => "application/json",
            ".xml"  => "application/xml",
            ".doc"  => "application/msword",
            ".docx" => "application/vnd.openxmlformats-officedocument.wordprocessingml.document",
            ".xls"  => "application/vnd.ms-excel",
            ".xlsx" => "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
            ".ppt"  => "application/vnd.ms-powerpoint",
            ".pptx" => "application/vnd.openxmlformats-officedocument.presentationml.presentation",
            _       => "application/octet-stream",
        };

        // SVG can carry script, so forbid script execution on the response
        // rather than trusting the uploader.
        if (extension == ".svg")
            Response.Headers["Content-Security-Policy"] = "script-src 'none'; object-src 'none'";

        // Images and PDF preview inline; anything else downloads under its
        // stored file name.
        return InlineExtensions.Contains(extension)
            ? PhysicalFile(storedPath, contentType)
            : PhysicalFile(storedPath, contentType, Path.GetFileName(storedPath));
    }
}
