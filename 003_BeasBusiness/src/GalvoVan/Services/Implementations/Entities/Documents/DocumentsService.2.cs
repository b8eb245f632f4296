using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.Document;
using BeasBusiness.Models.Document;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Documents;

/// <summary>
/// Entity service for the Document Maintenance master data
/// (<c>DOCUMENTEN</c>, keyed by <c>(TYPE, IDENTIFIER, NUMBER)</c>).
/// Mutations commit straight to BeasDbContext. Delete additionally
/// removes the owned upload file when the reference points at one.
/// </summary>
public class DocumentsService : IDocumentsRepository
{
    private readonly BeasDbContext beasContext;
    private readonly IDocumentsFileRepository documentFiles;

    public DocumentsService(BeasDbContext beasContext, IDocumentsFileRepository documentFiles)
    {
        this.beasContext = beasContext;
        this.documentFiles = documentFiles;
    }

    public async Task<List<DocumentDto>> GetByScopeAsync(string type, string identifier)
    {
        // Keys are trimmed before comparing because the stored columns are compared trimmed as
        // well.
        var scope = BuildScopeQuery(type.Trim(), identifier.Trim());
        var dbs = await scope.ToListAsync();

        var result = new List<DocumentDto>();
        // Rows are ordered in memory after loading; each DTO checks the disk in turn, one after
        // another.
        foreach (var db in dbs.OrderBy(r => r.Number))
            result.Add(await ToDtoAsync(db));
        return result;
    }

    public async Task<DocumentDto?> GetByKeyAsync(string type, string identifier, int number)
    {
        var db = await FindTrackedAsync(type, identifier, number);
        return db is null ? null : await ToDtoAsync(db);
    }

    public async Task<DocumentDto> CreateAsync(DocumentDto dto, string currentUser)
    {
        string type = dto.Type.Trim();
        string identifier = dto.Identifier.Trim();

        // The next number is the highest in the scope plus one, so gaps from deletions are not
        // reused: numbers 1, 2, 5 give 6. Two creates running at once can read the same maximum.
        var existing = await BuildScopeQuery(type, identifier).Select(d => d.Number).ToListAsync();
        int nextNumber = existing.Count > 0 ? existing.Max() + 1 : 1;

        var now = DateTime.Now;
        var db = new DocumentDB
        {
            Type = type,
            Identifier = identifier,
            Number = nextNumber,
            CreatedTimestamp = now,
            CreatedUser = currentUser,
            ModifiedTimestamp = now,
            ModifiedUser = currentUser
        };
        // ApplyFields runs after the key and audit fields are set; what it overwrites is decided
        // by the mapper.
        DocumentMapper.ApplyFields(dto, db);

        beasContext.Documents.Add(db);
        await beasContext.SaveChangesAsync();
        return await ToDtoAsync(db);
    }

    public async Task<DocumentDto> UpdateAsync(string type, string identifier, int number, DocumentDto dto, string currentUser)
    {
        var db = await FindTrackedAsync(type, identifier, number)
            ?? throw new KeyNotFoundException($"Document '{type}/{identifier}/{number}' not found.");

        DocumentMapper.ApplyFields(dto, db);
        db.ModifiedTimestamp = DateTime.Now;
        db.ModifiedUser = currentUser;

        await beasContext.SaveChangesAsync();
        return await ToDtoAsync(db);
    }

    public async Task DeleteAsync(string type, string identifier, int number)
    {
        // Lookup uses a tracked entity so Remove and SaveChanges act on the same instance.
        var db = await FindTrackedAsync(type, identifier, number)
            ?? throw new KeyNotFoundException($"Document '{type}/{identifier}/{number}' not found.");

        // Delete the owned upload file before the row; external links and
        // pasted resource keys are left alone.
        if (documentFiles.TryParseOwnedUrl(db.CrossReference, out var urlType, out var urlIdentifier, out var fileName))
            await documentFiles.DeleteAsync(urlType, urlIdentifier, fileName);

        beasContext.Documents.Remove(db);
        await beasContext.SaveChangesAsync();
    }

    /// <summary>Read-only query selecting a single scope's rows - TRIM on the
    /// key columns tolerates padded fixed-width char values
    /// (a trailing space must not split one scope into several).</summary>
    internal IQueryable<DocumentDB> BuildScopeQuery(string trimmedType, string trimmedIdentifier)
    {
        return beasContext.Documents.AsNoTracking()
            .Where(d => d.Type.Trim() == trimmedType && d.Identifier.Trim() == trimmedIdentifier);
    }

    private Task<DocumentDB?> FindTrackedAsync(string type, string identifier, int number)
    {
        string trimmedType = type.Trim();
        string trimmedIdentifier = identifier.Trim();
        // Tracked lookup trims both keys the same way as BuildScopeQuery, so keys stored with
        // padding still match.
        return beasContext.Documents.FirstOrDefaultAsync(d =>
            d.Type.Trim() == trimmedType &&
            d.Identifier.Trim() == trimmedIdentifier &&
            d.Number == number);
    }

    /// <summary>Maps a row to a DTO and resolves the derived flags: whether
    /// the reference points at an upload owned by this service, and whether
    /// that upload's file is still physically present.</summary>
    private async Task<DocumentDto> ToDtoAsync(DocumentDB db)
    {
        bool isUploadedFile = documentFiles.TryParseOwnedUrl(
            db.CrossReference, out var type, out var identifier, out var fileName);

        bool fileExists;
        if (isUploadedFile)
        {
            fileExists = await documentFiles.GetFilePathAsync(type, identifier, fileName) is not null;
        }
        else
        {
            // Non-owned references count as existing only when they are http or https links;
            // anything else is reported as not existing, and no network check is made.
            string value = (db.CrossReference ?? string.Empty).Trim();
            fileExists = value.StartsWith("http://", StringComparison.OrdinalIgnoreCase) ||
                         value.StartsWith("https://", StringComparison.OrdinalIgnoreCase);
        }

        return DocumentMapper.ToDto(db, isUploadedFile, fileExists);
    }
}
