/*
 * Stores uploaded files as attachments of QC orders: each upload is written under a storage folder
 * and recorded as a position-0 attachment row, and updates and deletes are allowed only on rows
 * created as user documents. The storage folder comes from configuration or, failing that, from
 * the AttachPath column of OADP, read with a raw query quoted for the tenant's database provider.
 * A file is written before its row is saved and removed again if the save fails. On delete, the
 * row goes first and the file is then removed only when it lies inside the storage folder.
 */
using System.ComponentModel.DataAnnotations;
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.QcOrder.QcOrderAttachment;
using BeasBusiness.Models.LegacyApi;
using BeasBusiness.Models.QcOrder;
using BeasBusiness.Models.QcOrder.QcOrderAttachment;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using BeasBusiness.Others.Utils;
using BeasBusiness.Others.Tenant;

namespace BeasBusiness.Services.Implementations.Entities.QcOrders;

/// <summary>
/// Service implementation for managing QC order attachments.
/// </summary>
public class QcOrderAttachmentsService : IQcOrderAttachmentsRepository
{
    /// <summary>
    /// Written to Typ on every row this service creates.
    /// </summary>
    private const string TypeFile = "A";
    /// <summary>
    /// Marks rows created here; EnsureUserDocument rejects any row without this value.
    /// </summary>
    private const string UserDocumentYes = "Y";
    private readonly BeasDbContext beasContext;
    private readonly IOptions<QcAttachmentsOptions> options;
    private readonly TenantProvider tenantProvider;

    public QcOrderAttachmentsService(BeasDbContext beasContext, IOptions<QcAttachmentsOptions> options,
        TenantProvider tenantProvider)
    {
        this.beasContext = beasContext;
        this.options = options;
        this.tenantProvider = tenantProvider;
    }

    /// <summary>
    /// Looks up the owning order first, so nothing is written to disk for an unknown order.
    /// </summary>
    public async Task<QcOrderAttachmentDto> CreateFromUploadAsync(string chargeId, int documentNumber, string nodeId,
        string? description, string? category, string originalFileName, Stream content, string currentUser)
    {
        var order = await beasContext.QcOrders.FirstOrDefaultAsync(x =>
            x.ChargeId == chargeId && x.DocumentNumber == documentNumber && x.NodeId == nodeId);
        if (order == null)
            throw new KeyNotFoundException(
                $"QC Order with ChargeId '{chargeId}', DocumentNumber '{documentNumber}' and NodeId '{nodeId}' not found.");

        var root = await ResolveStorageRootAsync();
        Directory.CreateDirectory(root);

        var sourceBaseName = FileNameSanitizer.BaseName(originalFileName);
        var extension = FileNameSanitizer.Extension(originalFileName);
        // The first 8 of the 32 hex digits of a new GUID keep repeated uploads of one name apart;
        // if the sanitizer yields "report" and ".pdf", the stored name is "report-" plus 8 hex
        // digits plus ".pdf".
        var suffix = Guid.NewGuid().ToString("N")[..8];
        var fileName = string.IsNullOrEmpty(sourceBaseName)
            ? suffix + extension
            : $"{sourceBaseName}-{suffix}{extension}";
        var filePath = Path.Combine(root, fileName);

        // The limit applies to the whole combined path, not just the file name, and is checked
        // before anything is written.
        if (filePath.Length > 255)
            throw new ValidationException(
                $"The file name is too long to store ({filePath.Length} characters; maximum 255). " +
                "Rename the file and try again.");

        await using (var fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write))
            await content.CopyToAsync(fileStream);

        // LineId continues from the highest position-0 line of this order; with no rows the max is
        // null, so the first attachment gets LineId 1.
        var maxLineId = await beasContext.QcOrderAttachments
            .Where(x => x.ChargeId == chargeId && x.DocumentNumber == documentNumber &&
                        x.NodeId == nodeId && x.PositionId == 0)
            .MaxAsync(x => (int?)x.LineId) ?? 0;

        // The extension is only used to choose between the image and text bitmap names.
        var extLower = extension.ToLowerInvariant();
        var isImage = extLower is ".png" or ".jpg" or ".jpeg" or ".gif" or ".bmp" or ".webp";
        var timestamp = DateTime.Now;

        // FileName holds the full stored path, not the original name, which DeleteAsync and
        // GetFilePathAsync read back.
        var dbEntity = new QcOrderAttachmentDB
        {
            ChargeId = chargeId,
            DocumentNumber = documentNumber,
            NodeId = nodeId,
            QcOrder = order,
            PositionId = 0,
            LineId = maxLineId + 1,
            SortId = 0,
            Category = category,
            Description = description,
            FileName = filePath,
            Typ = TypeFile,
            CopyFile = 1,
            UserDocument = UserDocumentYes,
            BitmapName = isImage ? @"bmp\document-image.png" : @"bmp\document-text.png",
            CreatedTimestamp = timestamp,
            CreatedUser = currentUser,
            ModifiedTimestamp = timestamp,
            ModifiedUser = currentUser
        };

        // If the insert fails, the file just written is deleted, any error from that deletion is
        // ignored, and the original exception is rethrown.
        try
        {
            beasContext.QcOrderAttachments.Add(dbEntity);
            await beasContext.SaveChangesAsync();
        }
        catch
        {
            try { File.Delete(filePath); } catch { }
            throw;
        }

        // The mapping expression is compiled on each call and applied to the saved entity.
        return QcOrderAttachmentMapper.FromDbToDto.Compile()(dbEntity);
    }

    public async Task<QcOrderAttachmentDto> UpdateAsync(string chargeId, int documentNumber, string nodeId,
        int positionId, int lineId, string? description, string? category, string currentUser)
    {
        // The entity is tracked, so the field changes below are written by SaveChangesAsync.
        var dbEntity = await FindOrThrowAsync(chargeId, documentNumber, nodeId, positionId, lineId);
        EnsureUserDocument(dbEntity);

        dbEntity.Description = description;
        dbEntity.Category = category;
        dbEntity.ModifiedTimestamp = DateTime.Now;
        dbEntity.ModifiedUser = currentUser;

        await beasContext.SaveChangesAsync();
        return QcOrderAttachmentMapper.FromDbToDto.Compile()(dbEntity);
    }

    public async Task DeleteAsync(string chargeId, int documentNumber, string nodeId, int positionId, int lineId)
    {
        var dbEntity = await FindOrThrowAsync(chargeId, documentNumber, nodeId, positionId, lineId);
        EnsureUserDocument(dbEntity);

        // The path is read before the row is removed; file cleanup happens only after the delete
        // is saved.
        var filePath = dbEntity.FileName;
        beasContext.QcOrderAttachments.Remove(dbEntity);
        await beasContext.SaveChangesAsync();

        if (string.IsNullOrWhiteSpace(filePath))
            return;

        // Errors while removing the file are ignored, so a row delete that was saved is not
        // reported as failed.
        try
        {
            var root = Path.GetFullPath(await ResolveStorageRootAsync());
            var fullPath = Path.GetFullPath(filePath);
            // Appending the separator stops a root such as "D:\att" from matching a file under
            // "D:\att2"; the comparison ignores case.
            var rootWithSep = root.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            if (fullPath.StartsWith(rootWithSep, StringComparison.OrdinalIgnoreCase) && File.Exists(fullPath))
                File.Delete(fullPath);
        }
        catch (Exception)
        {
        }
    }

    public async Task<string?> GetFilePathAsync(string chargeId, int documentNumber, string nodeId, int positionId,
        int lineId)
    {
        // This read is not tracked and does not check UserDocument, so every attachment row,
        // inherited ones included, can be served.
        var row = await beasContext.QcOrderAttachments.AsNoTracking().FirstOrDefaultAsync(x =>
            x.ChargeId == chargeId && x.DocumentNumber == documentNumber &&
            x.NodeId == nodeId && x.PositionId == positionId && x.LineId == lineId);

        if (row == null || string.IsNullOrWhiteSpace(row.FileName))
            return null;

        // Returns null when the row, its path or the file on disk is missing, so callers see one
        // not-found case.
        var full = Path.GetFullPath(row.FileName);
        return File.Exists(full) ? full : null;
    }

    /// <summary>
    /// Resolves the folder attachments are stored in: <see cref="QcAttachmentsOptions.RootPath"/> when configured,
    /// otherwise OADP.AttachPath. Throws when neither is available so uploads fail loudly instead of silently losing files.
    /// </summary>
    public async Task<string> ResolveStorageRootAsync()
    {
        if (!string.IsNullOrWhiteSpace(options.Value.RootPath))
            return options.Value.RootPath!;

        // The command uses the context's own connection, opened by hand and closed in finally even
        // when the query throws.
        using var command = beasContext.Database.GetDbConnection().CreateCommand();
        await beasContext.Database.OpenConnectionAsync();
        try
        {
            var provider = tenantProvider.GetProvider();
            command.CommandText = provider == "MSSQL" ? @"SELECT [AttachPath] FROM [OADP]" : @"SELECT ""AttachPath"" FROM ""OADP""";
            var raw = await command.ExecuteScalarAsync();
            // No row, DBNull or a blank value all end as an empty string and cause the exception
            // below.
            var value = raw?.ToString()?.Trim();
            if (string.IsNullOrWhiteSpace(value))
                throw new ValidationException("No attachments folder is configured (OADP.AttachPath is empty and QcAttachments:RootPath is not set).");
            return value;
        }
        finally
        {
            await beasContext.Database.CloseConnectionAsync();
        }
    }

    /// <summary>
    /// Matches on all five key parts and returns a tracked entity for the caller to change or
    /// remove.
    /// </summary>
    private async Task<QcOrderAttachmentDB> FindOrThrowAsync(string chargeId, int documentNumber, string nodeId,
        int positionId, int lineId)
    {
        var dbEntity = await beasContext.QcOrderAttachments.FirstOrDefaultAsync(x =>
            x.ChargeId == chargeId && x.DocumentNumber == documentNumber &&
            x.NodeId == nodeId && x.PositionId == positionId && x.LineId == lineId);
        if (dbEntity == null)
            throw new KeyNotFoundException($"QC Order Attachment '{lineId}' for ChargeId '{chargeId}' not found.");
        return dbEntity;
    }

    private static void EnsureUserDocument(QcOrderAttachmentDB dbEntity)
    {
        if (dbEntity.UserDocument != UserDocumentYes)
            throw new ValidationException("This document was inherited from the inspection plan and cannot be changed on the order.");
    }
}
