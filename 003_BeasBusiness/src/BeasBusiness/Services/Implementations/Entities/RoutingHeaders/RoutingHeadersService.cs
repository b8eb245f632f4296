/*
 * Keeps routing headers keyed by item code: reads project stored rows into DTOs, and writes check
 * the DTO, copy its fields onto a database entity and save through the shared context. Create and
 * update run the same shared rule checks on flags, validity span and referenced codes, and derive
 * release and block stamps from how the flags change. Delete refuses while bills of materials or
 * item versions still point at the routing; otherwise it removes the header together with its
 * routing lines and tools.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.RoutingHeader;
using BeasBusiness.Models.RoutingHeader;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Others.MasterDataHeaders;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.RoutingHeaders;

public class RoutingHeadersService : IRoutingHeadersRepository
{
    /// <summary>
    /// No-tracking projection through the mapper expression, so callers can add filters and paging
    /// that still run in the database.
    /// </summary>
    public IQueryable<global::BeasBusiness.Models.RoutingHeader.RoutingHeaderDto> Get() => beasContext.RoutingHeaders.AsNoTracking().Select(global::BeasBusiness.Mappings.Entities.RoutingHeader.RoutingHeaderMapper.FromDbToDto);
    private readonly BeasDbContext beasContext;

    public RoutingHeadersService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }

    /// <summary>
    /// Lookup is by exact ItemCode with no trimming; it returns null when no row matches, otherwise
    /// the entity mapped with the same expression Get uses, turned into a delegate by
    /// CompileCached.
    /// </summary>
    public async Task<RoutingHeaderDto?> GetByKeyAsync(string itemCode)
    {
        var entity = await beasContext.RoutingHeaders
            .AsNoTracking()
            .FirstOrDefaultAsync(x => x.ItemCode == itemCode);

        return entity is not null ? ExpressionCompileCache.CompileCached(RoutingHeaderMapper.FromDbToDto)(entity) : null;
    }

    /// <summary>
    /// The key is trimmed before both the duplicate check and storing, so " A1 " is checked and
    /// saved as "A1".
    /// </summary>
    public async Task<RoutingHeaderDto> CreateAsync(RoutingHeaderDto dto, string currentUser)
    {
        var itemCode = dto.ItemCode.Trim();

        if (await beasContext.RoutingHeaders.AnyAsync(x => x.ItemCode == itemCode))
            throw new AlreadyExistsException("ITEM_ROUTING", itemCode);

        // Every check runs before any entity is built or added, so a failed check leaves the
        // context untouched; create passes null as each flag's stored value because nothing is
        // stored yet.
        HeaderRules.CheckFlags(("Release", dto.Release, null), ("Block", dto.Block, null), ("CanModify", dto.CanModify, null));

        HeaderRules.CheckValidity(dto.DateFrom, dto.DateTo);

        // Only the item and access-group references are passed; the middle slot is null here and
        // in update.
        await HeaderRules.CheckReferencesAsync(beasContext, (dto.ForItemCode, null), null, (dto.AccessGroup, null));

        // One timestamp feeds the created and modified fields and both stamps, so a new row shows
        // identical times in all of them.
        var now = DateTime.Now;

        var dbEntity = new RoutingHeaderDB
        {
            ItemCode = itemCode,
            ForItemCode = HeaderRules.Code(dto.ForItemCode),
            MatchCode = dto.MatchCode,
            Type = dto.Type,
            Description = dto.Description,
            Remarks = dto.Remarks,
            ColorId = dto.ColorId,
            BitmapName = dto.BitmapName,
            RevisionLevel = dto.RevisionLevel,
            Version = dto.Version,
            Status = dto.Status,
            CanModify = dto.CanModify,
            Release = dto.Release,
            DateFrom = dto.DateFrom,
            DateTo = dto.DateTo,
            Block = dto.Block,
            BlockReason = dto.BlockReason,
            AccessGroup = HeaderRules.Code(dto.AccessGroup),
            UDF1 = dto.UDF1, UDF2 = dto.UDF2, UDF3 = dto.UDF3, UDF4 = dto.UDF4, UDF5 = dto.UDF5,
            UDF6 = dto.UDF6, UDF7 = dto.UDF7, UDF8 = dto.UDF8, UDF9 = dto.UDF9, UDF10 = dto.UDF10,
            UDF11 = dto.UDF11, UDF12 = dto.UDF12, UDF13 = dto.UDF13, UDF14 = dto.UDF14, UDF15 = dto.UDF15,
            CreatedTimestamp = now,
            CreatedUser = currentUser,
            ModifiedTimestamp = now,
            ModifiedUser = currentUser
        };

        (dbEntity.ReleasePersName, dbEntity.ReleaseStationId, dbEntity.ReleaseDate) =
            HeaderRules.ReleaseStamp(null, dbEntity.Release, (null, null, null), currentUser, now);

        (dbEntity.BlockName, dbEntity.BlockDate) =
            HeaderRules.BlockStamp(null, dbEntity.Block, (null, null), currentUser, now);

        beasContext.RoutingHeaders.Add(dbEntity);
        await beasContext.SaveChangesAsync();

        // The result is mapped from the same entity object that was added and saved.
        return ExpressionCompileCache.CompileCached(RoutingHeaderMapper.FromDbToDto)(dbEntity);
    }

    public async Task<RoutingHeaderDto> UpdateAsync(string itemCode, RoutingHeaderDto dto, string currentUser)
    {
        // Loaded with tracking, unlike the reads, so the assignments below are detected and
        // written by SaveChangesAsync; a missing key throws before any check runs.
        var dbEntity = await beasContext.RoutingHeaders.FirstOrDefaultAsync(x => x.ItemCode == itemCode)
            ?? throw new EntityNotFoundException("ITEM_ROUTING", itemCode);

        // Each flag goes in with its stored value so the rules can compare old and new before
        // anything is overwritten.
        HeaderRules.CheckFlags(("Release", dto.Release, dbEntity.Release), ("Block", dto.Block, dbEntity.Block), ("CanModify", dto.CanModify, dbEntity.CanModify));

        HeaderRules.CheckValidity(dto.DateFrom, dto.DateTo);

        await HeaderRules.CheckReferencesAsync(
            beasContext,
            (dto.ForItemCode, dbEntity.ForItemCode),
            null,
            (dto.AccessGroup, dbEntity.AccessGroup));

        var now = DateTime.Now;

        (dbEntity.ReleasePersName, dbEntity.ReleaseStationId, dbEntity.ReleaseDate) =
            HeaderRules.ReleaseStamp(dbEntity.Release, dto.Release,
                (dbEntity.ReleasePersName, dbEntity.ReleaseStationId, dbEntity.ReleaseDate), currentUser, now);

        (dbEntity.BlockName, dbEntity.BlockDate) =
            HeaderRules.BlockStamp(dbEntity.Block, dto.Block,
                (dbEntity.BlockName, dbEntity.BlockDate), currentUser, now);

        // Flags are overwritten only from here on, after the stamp calls above have read the
        // stored Release and Block; assigning them first would hand the stamps the new value as
        // the old one.
        dbEntity.ForItemCode = HeaderRules.Code(dto.ForItemCode);
        dbEntity.MatchCode = dto.MatchCode;
        dbEntity.Type = dto.Type;
        dbEntity.Description = dto.Description;
        dbEntity.Remarks = dto.Remarks;
        dbEntity.ColorId = dto.ColorId;
        dbEntity.BitmapName = dto.BitmapName;
        dbEntity.RevisionLevel = dto.RevisionLevel;
        dbEntity.Version = dto.Version;
        dbEntity.Status = dto.Status;
        dbEntity.CanModify = dto.CanModify;
        dbEntity.Release = dto.Release;
        dbEntity.DateFrom = dto.DateFrom;
        dbEntity.DateTo = dto.DateTo;
        dbEntity.Block = dto.Block;
        dbEntity.BlockReason = dto.BlockReason;
        dbEntity.AccessGroup = HeaderRules.Code(dto.AccessGroup);
        dbEntity.UDF1 = dto.UDF1; dbEntity.UDF2 = dto.UDF2; dbEntity.UDF3 = dto.UDF3;
        dbEntity.UDF4 = dto.UDF4; dbEntity.UDF5 = dto.UDF5; dbEntity.UDF6 = dto.UDF6;
        dbEntity.UDF7 = dto.UDF7; dbEntity.UDF8 = dto.UDF8; dbEntity.UDF9 = dto.UDF9;
        dbEntity.UDF10 = dto.UDF10; dbEntity.UDF11 = dto.UDF11; dbEntity.UDF12 = dto.UDF12;
        dbEntity.UDF13 = dto.UDF13; dbEntity.UDF14 = dto.UDF14; dbEntity.UDF15 = dto.UDF15;
        // The created fields and the ItemCode key stay as stored; only the modified pair moves.
        dbEntity.ModifiedTimestamp = now;
        dbEntity.ModifiedUser = currentUser;

        await beasContext.SaveChangesAsync();

        return ExpressionCompileCache.CompileCached(RoutingHeaderMapper.FromDbToDto)(dbEntity);
    }

    public async Task DeleteAsync(string itemCode)
    {
        var dbEntity = await beasContext.RoutingHeaders.FirstOrDefaultAsync(x => x.ItemCode == itemCode)
            ?? throw new EntityNotFoundException("ITEM_ROUTING", itemCode);

        // Only bills of materials of another item that use this routing block deletion: deleting
        // routing A is refused when BOM B has RoutingId A, but not for BOM A with RoutingId A.
        if (await beasContext.BillOfMaterialHeaders.AnyAsync(x => x.RoutingId == itemCode && x.ItemCode != x.RoutingId))
            throw new EntityInUseException("ITEM_ROUTING", new object[] { itemCode }, new[] { "BILL_OF_MATERIALS" });

        if (await beasContext.ItemVersions.AnyAsync(x => x.RoutingId == itemCode))
            throw new EntityInUseException("ITEM_ROUTING", new object[] { itemCode }, new[] { "ITEM_VERSION" });

        // Child rows are loaded so they can be removed explicitly along with the header.
        var tools = await beasContext.ItemRoutingTools.Where(x => x.ItemCode == itemCode).ToListAsync();
        var routings = await beasContext.ItemRoutings.Where(x => x.ItemCode == itemCode).ToListAsync();

        beasContext.ItemRoutingTools.RemoveRange(tools);
        beasContext.ItemRoutings.RemoveRange(routings);
        beasContext.RoutingHeaders.Remove(dbEntity);
        // A single SaveChangesAsync commits tools, routing lines and header together, and the
        // in-use checks above throw before anything is marked for removal.
        await beasContext.SaveChangesAsync();
    }
}
