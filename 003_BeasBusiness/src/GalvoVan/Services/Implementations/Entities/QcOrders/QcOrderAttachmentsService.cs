/*
 * Manages file attachments on QC orders. It stores uploaded files under a configured root, links
 * each file to a database row, edits a row's description and category, deletes rows with their
 * stored copies and resolves a row's file path for reading. Orders are matched on charge id,
 * document number and node id, and attachments add position id and line id. Create, update and
 * delete first check that the order is not closed. Creation writes the file before saving the row
 * and removes the file if the save fails, while deletion saves the row removal first and only then
 * deletes the copy.
 */
using System.ComponentModel.DataAnnotations;
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.QcOrder.QcOrderAttachment;
using BeasBusiness.Models.QcOrder;
using BeasBusiness.Models.QcOrder.QcOrderAttachment;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Others.Utils;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Services.Repositories.System;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.QcOrders;

public class QcOrderAttachmentsService : IQcOrderAttachmentsRepository
{
    /// <summary>
    /// Read-only lookup by the full five-part key, mapped inside the query through the mapper
    /// expression; returns null when no row matches.
    /// </summary>
    public Task<QcOrderAttachmentDto?> GetByKeyAsync(string? chargeId, int documentNumber, string nodeId, int positionId, int lineId) => beasContext.QcOrderAttachments.AsNoTracking().Where(x => x.ChargeId == chargeId && x.DocumentNumber == documentNumber && x.NodeId == nodeId && x.PositionId == positionId && x.LineId == lineId).Select(global::BeasBusiness.Mappings.Entities.QcOrder.QcOrderAttachment.QcOrderAttachmentMapper.FromDbToDto).FirstOrDefaultAsync();
    /// <summary>
    /// Stored in Typ for every row created from an upload.
    /// </summary>
    private const string TypeFile = "A";

    /// <summary>
    /// Marks a document the user added; only rows carrying this value pass EnsureDeletable.
    /// </summary>
    private const string UserDocumentYes = "Y";

    private readonly BeasDbContext beasContext;
    private readonly IFileStoreRootsRepository roots;

    public QcOrderAttachmentsService(BeasDbContext beasContext, IFileStoreRootsRepository roots)
    {
        this.beasContext = beasContext;
        this.roots = roots;
    }

    /// <summary>
    /// The order must exist and be open. The stream is copied from its current position to its end
    /// and is not disposed here, so the caller keeps ownership of it.
    /// </summary>
    public async Task<QcOrderAttachmentDto> CreateFromUploadAsync(string chargeId, int documentNumber, string nodeId,
        string description, string? category, string originalFileName, Stream content, string currentUser)
    {
        QcOrderDB? order = await beasContext.QcOrders
            .FirstOrDefaultAsync(x => x.ChargeId == chargeId && x.DocumentNumber == documentNumber && x.NodeId == nodeId);

        if (order == null)
        {
            throw new EntityNotFoundException("QC_ORDER", chargeId, documentNumber, nodeId);
        }

        EnsureOrderOpen(chargeId, order.ClosedFlag);

        string storageRoot = await ResolveStorageRootAsync();
        // Does nothing if the directory already exists.
        Directory.CreateDirectory(storageRoot);

        string baseName = FileNameSanitizer.BaseName(originalFileName);
        string extension = FileNameSanitizer.Extension(originalFileName);
        // Takes the first 8 of the 32 hex digits, so a sanitized base "report" with extension
        // ".pdf" becomes "report-1a2b3c4d.pdf", and an empty base gives "1a2b3c4d.pdf".
        string suffix = Guid.NewGuid().ToString("N")[..8];
        string fileName = string.IsNullOrEmpty(baseName) ? suffix + extension : baseName + "-" + suffix + extension;

        // The full path, not just the name, is what gets stored and length-checked.
        string fullPath = global::System.IO.Path.Combine(storageRoot, fileName);
        // FILENAME is VARCHAR(255); reject early rather than let the DBMS truncate silently.
        if (fullPath.Length > 255)
        {
            throw new ValidationException(
                $"The file name is too long to store ({fullPath.Length} characters; maximum 255). Rename the file and try again.");
        }

        // FileMode.Create overwrites an existing file; the random suffix makes a clash unlikely.
        // The using block closes the file before any database work starts.
        await using (FileStream target = new FileStream(fullPath, FileMode.Create, FileAccess.Write))
        {
            await content.CopyToAsync(target);
        }

        // Append after the existing lines and the current max SortId.
        IQueryable<AttachmentNumbers> numberQuery = beasContext.QcOrderAttachments
            .AsNoTracking()
            .Where(x => x.ChargeId == chargeId && x.DocumentNumber == documentNumber && x.NodeId == nodeId)
            .Select(x => new AttachmentNumbers(x.LineId, x.SortId));
        List<AttachmentNumbers> existingNumbers = await numberQuery.ToListAsync();
        int nextLineId = existingNumbers.Count == 0 ? 0 : existingNumbers.Max(n => n.LineId);
        int nextSortId = existingNumbers.Count == 0 ? 0 : existingNumbers.Max(n => n.SortId ?? 0);

        string lower = extension.ToLowerInvariant();
        // Lower-casing makes the match case-insensitive; the result only picks the icon bitmap.
        bool isImage = lower is ".png" or ".jpg" or ".jpeg" or ".gif" or ".bmp" or ".webp";
        DateTime now = DateTime.Now;

        // CopyFile = 1 marks the file as a copy made here, which DeleteAsync relies on before
        // removing it. PositionId is always 0 for uploads.
        QcOrderAttachmentDB dbEntity = new QcOrderAttachmentDB
        {
            ChargeId = chargeId,
            DocumentNumber = documentNumber,
            NodeId = nodeId,
            QcOrder = order,
            DocEntry = order.DocEntry,
            PositionId = 0,
            LineId = nextLineId + 1,
            SortId = nextSortId + 1,
            Category = category,
            Description = description,
            FileName = fullPath,
            Typ = TypeFile,
            CopyFile = 1,
            UserDocument = UserDocumentYes,
            BitmapName = isImage ? @"bmp\document-image.png" : @"bmp\document-text.png",
            CreatedTimestamp = now,
            CreatedUser = currentUser,
            ModifiedTimestamp = now,
            ModifiedUser = currentUser
        };

        // The file already exists on disk at this point.
        try
        {
            beasContext.QcOrderAttachments.Add(dbEntity);
            await beasContext.SaveChangesAsync();
        }
        catch
        {
            // The link row failed; do not leave the file orphaned.
            try { File.Delete(fullPath); } catch { /* best effort */ }
            // Rethrows the original save error after the cleanup attempt.
            throw;
        }

        // Maps the in-memory entity with the cached compiled form of the mapper expression, so the
        // result reflects the values just saved.
        return ExpressionCompileCache.CompileCached<Func<QcOrderAttachmentDB, QcOrderAttachmentDto>>(QcOrderAttachmentMapper.FromDbToDto).Invoke(dbEntity);
    }

    /// <summary>
    /// The not-found check runs before the closed check, so a missing attachment reports not-found
    /// even on a closed order. Only description, category and the modified fields change.
    /// </summary>
    public async Task<QcOrderAttachmentDto> UpdateAsync(string chargeId, int documentNumber, string nodeId,
        int positionId, int lineId, string description, string? category, string currentUser)
    {
        QcOrderAttachmentDB dbEntity = await FindOrThrowAsync(chargeId, documentNumber, nodeId, positionId, lineId);
        await EnsureOrderOpenAsync(chargeId, documentNumber, nodeId);

        dbEntity.Description = description;
        dbEntity.Category = category;
        dbEntity.ModifiedTimestamp = DateTime.Now;
        dbEntity.ModifiedUser = currentUser;

        await beasContext.SaveChangesAsync();

        return ExpressionCompileCache.CompileCached<Func<QcOrderAttachmentDB, QcOrderAttachmentDto>>(QcOrderAttachmentMapper.FromDbToDto).Invoke(dbEntity);
    }

    /// <summary>
    /// Checks run in this order: the row exists, the order is open, the row is the user's own. If
    /// the save fails, the file is untouched.
    /// </summary>
    public async Task DeleteAsync(string chargeId, int documentNumber, string nodeId, int positionId, int lineId)
    {
        QcOrderAttachmentDB dbEntity = await FindOrThrowAsync(chargeId, documentNumber, nodeId, positionId, lineId);
        await EnsureOrderOpenAsync(chargeId, documentNumber, nodeId);
        EnsureDeletable(dbEntity);

        // Only remove the stored copy when Beas made it (CopyFile = 1); the path of an embedded file/image is the
        // user's own document and must not be deleted.
        string? copiedFilePath = dbEntity.CopyFile == 1 ? dbEntity.FileName : null;

        beasContext.QcOrderAttachments.Remove(dbEntity);
        await beasContext.SaveChangesAsync();

        await DeleteStoredCopyAsync(copiedFilePath);
    }

    /// <summary>
    /// Returns null when the row is missing, its FILENAME is blank or not absolute, or the file no
    /// longer exists.
    /// </summary>
    public async Task<string?> GetFilePathAsync(string chargeId, int documentNumber, string nodeId, int positionId,
        int lineId)
    {
        QcOrderAttachmentDB? dbEntity = await beasContext.QcOrderAttachments
            .AsNoTracking()
            .FirstOrDefaultAsync(x => x.ChargeId == chargeId && x.DocumentNumber == documentNumber && x.NodeId == nodeId && x.PositionId == positionId && x.LineId == lineId);

        if (dbEntity == null || string.IsNullOrWhiteSpace(dbEntity.FileName))
        {
            return null;
        }

        // FILENAME is an absolute path for a stored copy; ignore anything that is not absolute rather than
        // resolving it against the worker's working directory.
        if (!global::System.IO.Path.IsPathFullyQualified(dbEntity.FileName))
        {
            return null;
        }

        // Normalizes segments such as ".." before the existence check.
        string fullPath = global::System.IO.Path.GetFullPath(dbEntity.FileName);
        return File.Exists(fullPath) ? fullPath : null;
    }

    /// <summary>
    /// Shared by upload, so files are written under the root, and by deletion, so only files under
    /// that root are removed.
    /// </summary>
    public Task<string> ResolveStorageRootAsync()
    {
        return roots.GetQcCopiesRootAsync();
    }

    /// <summary>Best-effort removal of a file Beas stored for this attachment. Never deletes a path outside the configured root.</summary>
    private async Task DeleteStoredCopyAsync(string? copiedFilePath)
    {
        if (string.IsNullOrWhiteSpace(copiedFilePath))
        {
            return;
        }

        try
        {
            string root = global::System.IO.Path.GetFullPath(await ResolveStorageRootAsync());
            string stored = global::System.IO.Path.GetFullPath(copiedFilePath);

            // Appending exactly one separator stops prefix matches on sibling folders. With root
            // "/data/qc", "/data/qc/a.pdf" passes but "/data/qcx/a.pdf" does not. The comparison
            // ignores case.
            if (stored.StartsWith(root.TrimEnd(global::System.IO.Path.DirectorySeparatorChar) + global::System.IO.Path.DirectorySeparatorChar,
                    StringComparison.OrdinalIgnoreCase)
                && File.Exists(stored))
            {
                File.Delete(stored);
            }
        }
        catch (Exception)
        {
            // Best effort — the row is already gone; an orphaned file is harmless.
        }
    }

    /// <summary>
    /// Tracked query, so later edits or a Remove on the returned entity are saved by
    /// SaveChangesAsync. The exception names only the charge id and line id.
    /// </summary>
    private async Task<QcOrderAttachmentDB> FindOrThrowAsync(string chargeId, int documentNumber, string nodeId, int positionId, int lineId)
    {
        QcOrderAttachmentDB? dbEntity = await beasContext.QcOrderAttachments
            .FirstOrDefaultAsync(x => x.ChargeId == chargeId && x.DocumentNumber == documentNumber && x.NodeId == nodeId && x.PositionId == positionId && x.LineId == lineId);

        if (dbEntity == null)
        {
            throw new EntityNotFoundException("QC_ORDER_ATTACHMENT", chargeId, lineId);
        }

        return dbEntity;
    }

    private async Task EnsureOrderOpenAsync(string chargeId, int documentNumber, string nodeId)
    {
        // A missing order yields null, which goes through the same IsClosed check.
        string? closedFlag = await beasContext.QcOrders
            .AsNoTracking()
            .Where(x => x.ChargeId == chargeId && x.DocumentNumber == documentNumber && x.NodeId == nodeId)
            .Select(x => x.ClosedFlag)
            .FirstOrDefaultAsync();

        EnsureOrderOpen(chargeId, closedFlag);
    }

    /// <summary>
    /// Used directly by creation with the flag of the already loaded order, and by update and
    /// delete through EnsureOrderOpenAsync.
    /// </summary>
    private static void EnsureOrderOpen(string chargeId, string? closedFlag)
    {
        if (QcOrderFlags.IsClosed(closedFlag))
        {
            throw new InvalidOperationException($"QC Order '{chargeId}' is closed and its documents cannot be changed.");
        }
    }

    /// <summary>
    /// A document that is not the user's own (UserDocument other than "Y") was inherited from the inspection plan
    /// and cannot be deleted from the order.
    /// </summary>
    private static void EnsureDeletable(QcOrderAttachmentDB dbEntity)
    {
        // Any value other than "Y", null included, blocks deletion.
        if (dbEntity.UserDocument != UserDocumentYes)
        {
            throw new ValidationException("This document was inherited from the inspection plan and cannot be deleted from the order.");
        }
    }

    /// <summary>
    /// Projection that fetches only the two numbers needed to compute the next line and sort ids.
    /// </summary>
    private sealed record AttachmentNumbers(int LineId, int? SortId);
}
