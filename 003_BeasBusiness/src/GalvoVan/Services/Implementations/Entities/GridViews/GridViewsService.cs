/*
 * Stores saved grid views per table and enforces who may see, edit, share or delete them. Reads
 * run without tracking and return the caller's own views plus every shared one. Create, update and
 * delete load or add a tracked entity, check permissions, then save. ToDto maps each entity and
 * sets two per-caller flags: CanManage for the owner only, and CanEdit for the owner or a caller
 * with share rights on a shared view. Incoming ids and user codes are trimmed first, and stored
 * owner and visibility values are trimmed when compared in memory.
 */
using System.ComponentModel.DataAnnotations;
using BeasBusiness.Data;
using BeasBusiness.Models.GridView;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Mappings.Entities.GridView;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.GridViews;

public class GridViewsService(BeasDbContext beasContext) : IGridViewsRepository
{
    private const string VisibilityShared = "Shared";
    private const string VisibilityPersonal = "Personal";

    /// <summary>
    /// Compiled once so the mapper expression can run on entities already in memory, which lets
    /// ToDto set the per-caller flags on each result.
    /// </summary>
    private static readonly Func<GridViewDB, GridViewDto> ToDtoFunc = GridViewMapper.FromDbToDto.Compile();

    /// <summary>
    /// Returns the views relevant to a table: the caller's own plus everything shared.
    /// </summary>
    public async Task<IReadOnlyList<GridViewDto>> ListForTableAsync(string tableId, string userCode, bool canShare)
    {
        tableId = tableId.Trim();
        userCode = userCode.Trim();
        var models = await beasContext.GridViews.AsNoTracking()
            .Where(x => x.TableId == tableId && (x.OwnerCode == userCode || x.Visibility == GridViewsService.VisibilityShared))
            .ToListAsync();
        // Sorting runs after the rows are materialised and ignores case, so "beta" falls between
        // "Alpha" and "Gamma".
        return models.Select(db => GridViewsService.ToDto(db, userCode, canShare)).OrderBy(v => v.Name, StringComparer.OrdinalIgnoreCase).ToList();
    }

    public async Task<GridViewDto?> GetByIdAsync(string id, string userCode, bool canShare)
    {
        id = id.Trim();
        userCode = userCode.Trim();
        var db = await beasContext.GridViews.AsNoTracking().FirstOrDefaultAsync(x => x.Id == id);
        if (db is null)
        {
            return null;
        }
        // A view that exists but is neither owned nor shared also returns null, so callers get the
        // same answer as for a missing id.
        if (db.OwnerCode.Trim() != userCode && db.Visibility.Trim() != GridViewsService.VisibilityShared)
        {
            return null;
        }
        return GridViewsService.ToDto(db, userCode, canShare);
    }

    public async Task<GridViewDto> CreateAsync(GridViewWriteDto body, string userCode, bool canShare)
    {
        userCode = userCode.Trim();
        var tableId = (body.TableId ?? "").Trim();
        if (tableId.Length == 0)
        {
            throw new ValidationException("A table id is required to create a view.");
        }
        // Only "shared" in any casing and with any surrounding spaces counts as shared; null or
        // any other text becomes Personal, so only a share request needs the permission check.
        var visibility = GridViewsService.NormalizeVisibility(body.Visibility);
        if (visibility == GridViewsService.VisibilityShared && !canShare)
        {
            throw new RenrizaOperationException("You don't have permission to create shared views.", 403);
        }
        var db = new GridViewDB
        {
            Id = Guid.NewGuid().ToString(),
            TableId = tableId,
            Name = GridViewsService.NormalizeName(body.Name),
            OwnerCode = userCode,
            Visibility = visibility,
            StateJson = body.StateJson,
            CreatedTimestamp = DateTime.UtcNow,
            ModifiedTimestamp = DateTime.UtcNow
        };
        beasContext.GridViews.Add(db);
        await beasContext.SaveChangesAsync();
        return GridViewsService.ToDto(db, userCode, canShare);
    }

    public async Task<GridViewDto> UpdateAsync(string id, GridViewWriteDto body, string userCode, bool canShare)
    {
        id = id.Trim();
        userCode = userCode.Trim();
        // Loaded with tracking so the property changes below are written by SaveChangesAsync.
        var db = await beasContext.GridViews.FirstOrDefaultAsync(x => x.Id == id)
            ?? throw new EntityNotFoundException("GRID_VIEW", new object[] { id });
        var isOwner = db.OwnerCode.Trim() == userCode;
        if (!isOwner)
        {
            if (!GridViewsService.CanEditContent(db, userCode, canShare))
            {
                throw new RenrizaOperationException("You can only modify your own views.", 403);
            }
            // a shared-view editor can change the state (save a tweak), but not
            // rename the view or change who it is shared with.
            if (body.Name is not null || body.Visibility is not null)
            {
                throw new RenrizaOperationException("Only the owner can rename a view or change who it is shared with.", 403);
            }
        }
        if (body.Name is not null)
        {
            var name = GridViewsService.NormalizeName(body.Name);
            // The name is only reassigned when the trimmed value differs, so a stored "Q1 " with
            // an incoming "Q1" is left as stored.
            if (name != db.Name.Trim())
            {
                db.Name = name;
            }
        }
        if (body.Visibility is not null)
        {
            // Making a view shared needs canShare even for the owner, while switching it back to
            // personal needs no extra permission.
            if (GridViewsService.NormalizeVisibility(body.Visibility) == GridViewsService.VisibilityShared)
            {
                if (!canShare)
                {
                    throw new RenrizaOperationException("You don't have permission to share views.", 403);
                }
                db.Visibility = GridViewsService.VisibilityShared;
            }
            else
            {
                db.Visibility = GridViewsService.VisibilityPersonal;
            }
        }
        // Null leaves the saved state as it is, and any non-null value, even an empty string,
        // replaces it.
        if (body.StateJson is not null)
        {
            db.StateJson = body.StateJson;
        }
        // The modified time is set on every successful update, even when no field changed.
        db.ModifiedTimestamp = DateTime.UtcNow;
        await beasContext.SaveChangesAsync();
        return GridViewsService.ToDto(db, userCode, canShare);
    }

    public async Task DeleteAsync(string id, string userCode)
    {
        id = id.Trim();
        userCode = userCode.Trim();
        var db = await beasContext.GridViews.FirstOrDefaultAsync(x => x.Id == id)
            ?? throw new EntityNotFoundException("GRID_VIEW", new object[] { id });
        // Only the owner may delete a view, and share rights grant no delete access to shared
        // views.
        if (db.OwnerCode.Trim() != userCode)
        {
            throw new RenrizaOperationException("You can only delete your own views.", 403);
        }
        beasContext.GridViews.Remove(db);
        await beasContext.SaveChangesAsync();
    }

    private static GridViewDto ToDto(GridViewDB db, string userCode, bool canShare)
    {
        var dto = GridViewsService.ToDtoFunc(db);
        // Rename, reshare and delete need ownership, while CanEdit also covers shared views when
        // the caller has share rights, matching the checks in UpdateAsync.
        dto.CanManage = db.OwnerCode.Trim() == userCode;
        dto.CanEdit = GridViewsService.CanEditContent(db, userCode, canShare);
        return dto;
    }

    private static bool CanEditContent(GridViewDB db, string userCode, bool canShare)
    {
        return db.OwnerCode.Trim() == userCode || (canShare && db.Visibility.Trim() == GridViewsService.VisibilityShared);
    }

    private static string NormalizeName(string name)
    {
        var value = (name ?? "").Trim();
        if (value.Length == 0)
        {
            throw new ValidationException("A view name is required.");
        }
        // Names over 100 characters are cut to their first 100 characters, so a 130-character name
        // keeps 100 and loses the last 30.
        return value.Length <= 100 ? value : value.Substring(0, 100);
    }

    private static string NormalizeVisibility(string visibility)
    {
        return string.Equals(visibility?.Trim(), GridViewsService.VisibilityShared, StringComparison.OrdinalIgnoreCase)
            ? GridViewsService.VisibilityShared
            : GridViewsService.VisibilityPersonal;
    }
}
