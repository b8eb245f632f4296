/*
 * Stores and serves saved grid view presets per table, scoped by the caller's user code: a caller
 * sees their own views plus any marked Shared, and only the owner may update or delete one. Every
 * public method trims its incoming codes before querying, and every result passes through ToDto,
 * which runs a mapper compiled once and sets CanEdit from ownership. Writes normalize the name
 * (trimmed, required, cut to 100 characters) and the visibility (anything but Shared becomes
 * Personal). Asking for Shared without the canShare flag throws a 403 RenrizaOperationException.
 */
using System.ComponentModel.DataAnnotations;
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.GridView;
using BeasBusiness.Models.GridView;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.GridViews;

/// <summary>
/// Repository implementation for the per-user saved grid view presets.
/// </summary>
public class GridViewsService : IGridViewsRepository
{
    private const string VisibilityShared = "Shared";
    private const string VisibilityPersonal = "Personal";

    /// <summary>
    /// Compiled once per type, so each DTO conversion reuses the same delegate instead of compiling
    /// the mapper expression on every call.
    /// </summary>
    private static readonly Func<GridViewDB, GridViewDto> ToDtoFunc = GridViewMapper.FromDbToDto.Compile();
    private readonly BeasDbContext beasContext;

    public GridViewsService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }

    /// <summary>
    /// The filter on table, owner and visibility runs in the database without tracking; the mapping
    /// and ordering run in memory afterwards.
    /// </summary>
    public async Task<IReadOnlyList<GridViewDto>> ListForTableAsync(string tableId, string userCode)
    {
        tableId = tableId.Trim();
        userCode = userCode.Trim();

        List<GridViewDB> entities = await beasContext.GridViews
            .AsNoTracking()
            .Where(x => x.TableId == tableId && (x.OwnerCode == userCode || x.Visibility == VisibilityShared))
            .ToListAsync();

        // Sorting comes after ToDto, so each item already carries CanEdit; names "b" and "A" come
        // back as "A", "b" because case is ignored.
        return entities
            .Select(db => ToDto(db, userCode))
            .OrderBy(v => v.Name, StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    /// <summary>
    /// Returns null both when the id does not exist and when the view belongs to someone else and
    /// is not shared, so a caller cannot tell the two cases apart.
    /// </summary>
    public async Task<GridViewDto?> GetByIdAsync(string id, string userCode)
    {
        id = id.Trim();
        userCode = userCode.Trim();

        GridViewDB? entity = await beasContext.GridViews
            .AsNoTracking()
            .FirstOrDefaultAsync(x => x.Id == id);

        if (entity == null)
        {
            return null;
        }

        // Both stored values are trimmed before comparing, so a padded column value such as
        // "Shared  " still counts as shared.
        if (entity.OwnerCode.Trim() != userCode && entity.Visibility.Trim() != VisibilityShared)
        {
            return null;
        }

        return ToDto(entity, userCode);
    }

    /// <summary>
    /// A blank or null TableId throws ValidationException before the permission check runs; a blank
    /// name throws from NormalizeName.
    /// </summary>
    public async Task<GridViewDto> CreateAsync(GridViewWriteDto body, string userCode, bool canShare)
    {
        userCode = userCode.Trim();

        string tableId = (body.TableId ?? "").Trim();
        if (tableId.Length == 0)
        {
            throw new ValidationException("A table id is required to create a view.");
        }

        // Visibility is normalized first, so "shared" or " SHARED " counts as a sharing request
        // that needs canShare, while null or any other text becomes Personal.
        string visibility = NormalizeVisibility(body.Visibility);
        if (visibility == VisibilityShared && !canShare)
        {
            throw new RenrizaOperationException("You don't have permission to create shared views.", 403);
        }

        // The id is a new Guid string, and both timestamps are read from UTC now.
        GridViewDB entity = new()
        {
            Id = Guid.NewGuid().ToString(),
            TableId = tableId,
            Name = NormalizeName(body.Name),
            OwnerCode = userCode,
            Visibility = visibility,
            StateJson = body.StateJson,
            CreatedTimestamp = DateTime.UtcNow,
            ModifiedTimestamp = DateTime.UtcNow,
        };

        // Once the row is saved, the in-memory entity is mapped directly without being read back.
        _ = beasContext.GridViews.Add(entity);
        _ = await beasContext.SaveChangesAsync();

        return ToDto(entity, userCode);
    }

    /// <summary>
    /// Applies a partial update: a null Name, Visibility or StateJson leaves that field as it is,
    /// and a non-null value is normalized and applied. The entity is loaded with tracking, so
    /// SaveChangesAsync writes the assigned properties back.
    /// </summary>
    public async Task<GridViewDto> UpdateAsync(string id, GridViewWriteDto body, string userCode, bool canShare)
    {
        id = id.Trim();
        userCode = userCode.Trim();

        GridViewDB? entity = await beasContext.GridViews.FirstOrDefaultAsync(x => x.Id == id)
            ?? throw new KeyNotFoundException($"Grid view '{id}' was not found.");

        // Only the owner may change a view, even a shared one; any other caller gets a 403.
        if (entity.OwnerCode.Trim() != userCode)
        {
            throw new RenrizaOperationException("You can only modify your own views.", 403);
        }

        // An empty string is not null, so it reaches NormalizeName and throws ValidationException
        // instead of being ignored.
        if (body.Name != null)
        {
            string name = NormalizeName(body.Name);
            // Comparing against the trimmed stored name skips the assignment when only padding
            // differs.
            if (name != entity.Name.Trim())
            {
                entity.Name = name;
            }
        }

        if (body.Visibility != null)
        {
            string visibility = NormalizeVisibility(body.Visibility);
            // Switching to Personal needs no permission, but Shared always needs canShare, even
            // when the view is already shared.
            if (visibility == VisibilityShared)
            {
                if (!canShare)
                {
                    throw new RenrizaOperationException("You don't have permission to share views.", 403);
                }

                entity.Visibility = VisibilityShared;
            }
            else
            {
                entity.Visibility = VisibilityPersonal;
            }
        }

        if (body.StateJson != null)
        {
            entity.StateJson = body.StateJson;
        }

        // The timestamp is refreshed on every update that passes the checks, even when no field
        // changed.
        entity.ModifiedTimestamp = DateTime.UtcNow;

        _ = await beasContext.SaveChangesAsync();

        return ToDto(entity, userCode);
    }

    /// <summary>
    /// A missing id throws KeyNotFoundException, and a view owned by someone else gets a 403 rather
    /// than being removed.
    /// </summary>
    public async Task DeleteAsync(string id, string userCode)
    {
        id = id.Trim();
        userCode = userCode.Trim();

        GridViewDB entity = await beasContext.GridViews.FirstOrDefaultAsync(x => x.Id == id)
            ?? throw new KeyNotFoundException($"Grid view '{id}' was not found.");

        if (entity.OwnerCode.Trim() != userCode)
        {
            throw new RenrizaOperationException("You can only delete your own views.", 403);
        }

        _ = beasContext.GridViews.Remove(entity);
        _ = await beasContext.SaveChangesAsync();
    }

    /// <summary>
    ///     Maps an entity into its DTO and flags whether the caller owns it.
    /// </summary>
    private static GridViewDto ToDto(GridViewDB db, string userCode)
    {
        GridViewDto dto = ToDtoFunc(db);
        // Only the stored OwnerCode is trimmed here; each caller passes an already trimmed
        // userCode.
        dto.CanEdit = db.OwnerCode.Trim() == userCode;
        return dto;
    }

    private static string NormalizeName(string name)
    {
        string trimmed = (name ?? "").Trim();
        if (trimmed.Length == 0)
        {
            throw new ValidationException("A view name is required.");
        }

        // A name longer than 100 characters is cut; a 130-character name keeps only its first 100.
        return trimmed.Length <= 100 ? trimmed : trimmed[..100];
    }

    private static string NormalizeVisibility(string visibility)
    {
        // A case-insensitive match on the trimmed input returns the canonical "Shared", and null
        // or any other text gives "Personal", so the stored value is one of the two constants.
        return string.Equals(visibility?.Trim(), VisibilityShared, StringComparison.OrdinalIgnoreCase)
            ? VisibilityShared
            : VisibilityPersonal;
    }
}
