/*
 * Stores documents attached to a scope made of a type and an identifier, and numbers them per
 * scope as the highest existing number plus one. Type and identifier are trimmed on input and
 * compared against trimmed columns. Every returned DTO is built by ToDtoAsync. It asks the file
 * repository whether the cross reference is an owned upload URL and, if it is, whether the file is
 * present on disk. Otherwise it treats any http or https text as an existing external link.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.Document;
using BeasBusiness.Models.Document;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Documents;

/// <summary>
/// EF-Core backed document service. The anchor is the composite
/// <c>(TYPE, IDENTIFIER)</c>; the IDENTIFIER column is space-padded, so
/// predicates compare trimmed values.
/// </summary>
public class DocumentsService : IDocumentsRepository
{
    private readonly BeasDbContext beasContext;
    /// <summary>
    /// The file repository is used here only to classify cross references and to check that files
    /// exist. It is never used to write or delete files.
    /// </summary>
    private readonly IDocumentsFileRepository documentFiles;

    public DocumentsService(BeasDbContext beasContext, IDocumentsFileRepository documentFiles)
    {
        this.beasContext = beasContext;
        this.documentFiles = documentFiles;
    }

    public async Task<List<DocumentDto>> GetByScopeAsync(string type, string identifier)
    {
        var trimmedType = type.Trim();
        var trimmedIdentifier = identifier.Trim();

        // The scope is loaded untracked and sorted by Number in memory. Each row is converted one
        // after another, because conversion may await a disk check. An empty scope yields an empty
        // list.
        List<DocumentDB> dbs = await BuildScopeQuery(trimmedType, trimmedIdentifier).ToListAsync();
        var result = new List<DocumentDto>();
        foreach (DocumentDB db in dbs.OrderBy(r => r.Number))
        {
            result.Add(await this.ToDtoAsync(db));
        }

        return result;
    }

    public async Task<DocumentDto?> GetByKeyAsync(string type, string identifier, int number)
    {
        // Reuses the tracked lookup, so the row stays attached to the context after the read.
        DocumentDB? db = await FindTrackedAsync(type, identifier, number);
        return db is null ? null : await this.ToDtoAsync(db);
    }

    public async Task<DocumentDto> CreateAsync(DocumentDto dto, string currentUser)
    {
        string type = dto.Type.Trim();
        var identifier = dto.Identifier.Trim();

        // Numbers are read for the scope only. For example, existing numbers 1, 2 and 5 give 6,
        // and an empty scope gives 1. Numbers freed by a deletion below the maximum are not
        // reused.
        List<int> existingNumbers = await BuildScopeQuery(type, identifier)
            .Select(d => d.Number)
            .ToListAsync();
        var nextNumber = existingNumbers.Count > 0 ? existingNumbers.Max() + 1 : 1;

        DateTime now = DateTime.Now;
        var db = new DocumentDB
        {
            Type = type,
            Identifier = identifier,
            Number = nextNumber,
            CreatedTimestamp = now,
            CreatedUser = currentUser,
            ModifiedTimestamp = now,
            ModifiedUser = currentUser,
        };
        // Key and audit fields are set in the initializer above. ApplyFields then copies the
        // remaining DTO fields onto the new row.
        DocumentMapper.ApplyFields(dto, db);

        this.beasContext.Documents.Add(db);
        await this.beasContext.SaveChangesAsync();

        // The returned DTO includes the upload and existence flags computed after the save.
        return await this.ToDtoAsync(db);
    }

    public async Task<DocumentDto> UpdateAsync(string type, string identifier, int number, DocumentDto dto, string currentUser)
    {
        DocumentDB? db = await this.FindTrackedAsync(type, identifier, number);
        if (db is null)
        {
            // The exception reports the arguments as passed, before trimming.
            throw new EntityNotFoundException("DOCUMENT", type, identifier, number);
        }

        DocumentMapper.ApplyFields(dto, db);
        // Only the modified audit pair changes here. The created fields and the composite key are
        // left as stored.
        db.ModifiedTimestamp = DateTime.Now;
        db.ModifiedUser = currentUser;
        await this.beasContext.SaveChangesAsync();

        return await this.ToDtoAsync(db);
    }

    public async Task DeleteAsync(string type, string identifier, int number)
    {
        DocumentDB? db = await this.FindTrackedAsync(type, identifier, number);
        if (db is null)
        {
            throw new EntityNotFoundException("DOCUMENT", type, identifier, number);
        }

        this.beasContext.Documents.Remove(db);
        await this.beasContext.SaveChangesAsync();
    }

    /// <summary>
    /// Composite-anchor query comparing the trimmed type and identifier
    /// (the columns carry trailing padding).
    /// </summary>
    internal IQueryable<DocumentDB> BuildScopeQuery(string trimmedType, string trimmedIdentifier)
        => this.beasContext.Documents.AsNoTracking()
            .Where(d => d.Type.Trim() == trimmedType && d.Identifier.Trim() == trimmedIdentifier);

    /// <summary>
    /// Tracked on purpose, so UpdateAsync can change the row and DeleteAsync can remove it. Type
    /// and identifier are trimmed on both sides, while the number must match exactly.
    /// </summary>
    private Task<DocumentDB?> FindTrackedAsync(string type, string identifier, int number)
    {
        var trimmedType = type.Trim();
        var trimmedIdentifier = identifier.Trim();
        return this.beasContext.Documents
            .FirstOrDefaultAsync(d => d.Type.Trim() == trimmedType && d.Identifier.Trim() == trimmedIdentifier && d.Number == number);
    }

    private async Task<DocumentDto> ToDtoAsync(DocumentDB db)
    {
        // An owned upload is one whose CROSS_REFERENCE is recognised by the file
        // service; any other http(s) URL is an external link.
        bool isUpload = this.documentFiles.TryParseOwnedUrl(db.CrossReference, out var ownType, out var ownIdentifier, out var ownFile);
        bool fileExists = false;
        if (isUpload)
        {
            fileExists = await this.documentFiles.GetFilePathAsync(ownType, ownIdentifier, ownFile) is not null;
        }
        else
        {
            var cross = (db.CrossReference ?? string.Empty).Trim();
            fileExists = cross.StartsWith("http://", StringComparison.OrdinalIgnoreCase) ||
                         cross.StartsWith("https://", StringComparison.OrdinalIgnoreCase);
        }

        return DocumentMapper.ToDto(db, isUpload, fileExists);
    }
}
