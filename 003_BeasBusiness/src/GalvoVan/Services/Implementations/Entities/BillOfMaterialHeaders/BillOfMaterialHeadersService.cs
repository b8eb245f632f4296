/*
 * Reads and writes bill-of-material headers through the injected BeasDbContext. Get and
 * GetAccessGroups return untracked queries that callers can compose further, and GetByKeyAsync
 * loads one header by ItemCode. CreateAsync and UpdateAsync follow the same order: a key check,
 * then HeaderRules flag, validity and reference checks, then field copy, release and block stamps
 * and a save, and finally the saved row mapped back to a DTO. DeleteAsync refuses while any
 * ItemVersion still points at the header through StlItemCode; otherwise it removes the header
 * together with its ItemMaterial rows.
 */
using System.Linq.Expressions;
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.BillOfMaterialHeader;
using BeasBusiness.Models.AccessGroup;
using BeasBusiness.Models.BillOfMaterialHeader;
using BeasBusiness.Models.Item.ItemMaterial;
using BeasBusiness.Models.Item.ItemVersion;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Others.MasterDataHeaders;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.BillOfMaterialHeaders;

/// <summary>
/// Concrete BillOfMaterialHeaders repository. No BO screen exists for a
/// BillOfMaterialHeaders, so the header's own CRUD slots — create, update, delete and
/// key lookup — are provided here. The greenfield rules are enforced at API
/// boundaries: deletion is refused while the header is still referenced by a
/// calculation (<c>ItemVersion.StlItemCode</c>), and the header components (ItemMaterial
/// lines) are removed together with it.
/// </summary>
public class BillOfMaterialHeadersService : IBillOfMaterialHeadersRepository
{
    /// <summary>
    /// Untracked projection through the mapper expression, so EF Core translates the mapping into
    /// SQL and callers can still add filters, ordering or paging before the query runs.
    /// </summary>
    public IQueryable<global::BeasBusiness.Models.BillOfMaterialHeader.BillOfMaterialHeaderDto> Get() => beasContext.BillOfMaterialHeaders.AsNoTracking().Select(global::BeasBusiness.Mappings.Entities.BillOfMaterialHeader.BillOfMaterialHeaderMapper.FromDbToDto);
    /// <summary>
    /// Context injected through the constructor and used by every method; this class never disposes
    /// it.
    /// </summary>
    private readonly BeasDbContext beasContext;

    public BillOfMaterialHeadersService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }

    /// <summary>
    /// Access-group catalog for the header editor's dropdown (un-ODataized — bare
    /// <c>Code</c>/<c>Description</c> is the whole list payload).
    /// </summary>
    public IQueryable<AccessGroupDto> GetAccessGroups()
    {
        // Projects only Code and Description, so no other access-group column is read.
        return beasContext.AccessGroups.AsNoTracking().Select(group =>
            new AccessGroupDto
            {
                Code = group.Code,
                Description = group.Description,
            });
    }

    /// <summary>Single header by its calculation key (un-ODataized).</summary>
    public async Task<BillOfMaterialHeaderDto?> GetByKeyAsync(string itemCode)
    {
        // The key must match ItemCode exactly, and AsNoTracking keeps the returned row out of the
        // change tracker.
        BillOfMaterialHeaderDB? dbEntity = await beasContext.BillOfMaterialHeaders.AsNoTracking()
            .FirstOrDefaultAsync(x => x.ItemCode == itemCode);

        // The mapper expression is compiled to a delegate and applied in memory, which gives the
        // same DTO shape as Get. A missing key yields null rather than an exception.
        return dbEntity == null
            ? null
            : ExpressionCompileCache.CompileCached(BillOfMaterialHeaderMapper.FromDbToDto)
                .Invoke(dbEntity);
    }

    public async Task<BillOfMaterialHeaderDto> CreateAsync(BillOfMaterialHeaderDto dto, string currentUser)
    {
        // The key is trimmed before the duplicate check and the insert, so " A1 " and "A1" count
        // as the same header.
        string itemCode = dto.ItemCode.Trim();

        if (await beasContext.BillOfMaterialHeaders.AnyAsync(x => x.ItemCode == itemCode))
        {
            // A duplicate key stops creation before any flag, validity or reference check runs.
            throw new AlreadyExistsException("BILL_OF_MATERIALS", itemCode);
        }

        // Cast-level guards (see BillOfMaterialHeaderDto) plus the shared references and
        // validity window — references only when supplied: the kind of reference and the
        // calculation of reference are optional.
        HeaderRules.CheckFlags(
            ("Release", dto.Release, null),
            ("Block", dto.Block, null),
            ("CanModify", dto.CanModify, null));
        // CreateAsync and UpdateAsync run the same date-window check on the incoming DateFrom and
        // DateTo.
        HeaderRules.CheckValidity(dto.DateFrom, dto.DateTo);
        // Each reference is paired with null as its current value, because a new header has
        // nothing stored to compare against.
        await HeaderRules.CheckReferencesAsync(beasContext,
            (dto.ForItemCode, null),
            (dto.RoutingId, null),
            (dto.AccessGroup, null));

        // One timestamp is shared by the created, modified, release and block fields, so all of
        // them record the same instant.
        DateTime now = DateTime.Now;
        var dbEntity = new BillOfMaterialHeaderDB
        {
            ItemCode = itemCode,
            Typ = dto.Typ,
            Description = dto.Description,

            ForItemCode = HeaderRules.Code(dto.ForItemCode),
            MatchCode = dto.MatchCode,
            Remarks = dto.Remarks,
            ColorId = dto.ColorId,
            BitmapName = dto.BitmapName,
            Znr = dto.Znr,

            RoutingId = HeaderRules.Code(dto.RoutingId),
            Version = dto.Version,
            RevisionLevel = dto.RevisionLevel,
            Status = dto.Status,

            Release = dto.Release,
            CanModify = dto.CanModify,
            DateFrom = dto.DateFrom,
            DateTo = dto.DateTo,
            Block = dto.Block,
            BlockReason = dto.BlockReason,
            AccessGroup = HeaderRules.Code(dto.AccessGroup),

            UDF1 = dto.UDF1,
            UDF2 = dto.UDF2,
            UDF3 = dto.UDF3,
            UDF4 = dto.UDF4,
            UDF5 = dto.UDF5,
            UDF6 = dto.UDF6,
            UDF7 = dto.UDF7,
            UDF8 = dto.UDF8,
            UDF9 = dto.UDF9,
            UDF10 = dto.UDF10,
            UDF11 = dto.UDF11,
            UDF12 = dto.UDF12,
            UDF13 = dto.UDF13,
            UDF14 = dto.UDF14,
            UDF15 = dto.UDF15,

            CreatedTimestamp = now,
            CreatedUser = currentUser,
            ModifiedTimestamp = now,
            ModifiedUser = currentUser,
        };

        (dbEntity.ReleasePersName, dbEntity.ReleaseStationId, dbEntity.ReleaseDate) =
            HeaderRules.ReleaseStamp(null, dbEntity.Release, (null, null, null), currentUser, now);
        (dbEntity.BlockName, dbEntity.BlockDate) =
            HeaderRules.BlockStamp(null, dbEntity.Block, (null, null), currentUser, now);

        // Nothing reaches the database until SaveChangesAsync, and the DTO is built only after the
        // insert succeeds.
        beasContext.BillOfMaterialHeaders.Add(dbEntity);
        await beasContext.SaveChangesAsync();

        return ExpressionCompileCache.CompileCached(BillOfMaterialHeaderMapper.FromDbToDto)
            .Invoke(dbEntity);
    }

    /// <summary>
    /// The route key alone selects the row; any ItemCode inside the DTO is not used.
    /// </summary>
    public async Task<BillOfMaterialHeaderDto> UpdateAsync(string itemCode, BillOfMaterialHeaderDto dto,
        string currentUser)
    {
        // Loaded with tracking, so the property assignments below become an UPDATE when
        // SaveChangesAsync runs.
        BillOfMaterialHeaderDB? dbEntity = await beasContext.BillOfMaterialHeaders
            .FirstOrDefaultAsync(x => x.ItemCode == itemCode);

        if (dbEntity == null)
        {
            // An unknown key throws before any validation, so nothing is changed.
            throw new EntityNotFoundException("BILL_OF_MATERIALS", itemCode);
        }

        // Cast-level guards against the current release/block/configurable state, then
        // validity window and references.
        HeaderRules.CheckFlags(
            ("Release", dto.Release, dbEntity.Release),
            ("Block", dto.Block, dbEntity.Block),
            ("CanModify", dto.CanModify, dbEntity.CanModify));
        // Flags are checked before this point against the stored values, while dbEntity still
        // holds them.
        HeaderRules.CheckValidity(dto.DateFrom, dto.DateTo);
        // References are passed as new/current pairs, so HeaderRules can compare the incoming
        // codes with the stored ones.
        await HeaderRules.CheckReferencesAsync(beasContext,
            (dto.ForItemCode, dbEntity.ForItemCode),
            (dto.RoutingId, dbEntity.RoutingId),
            (dto.AccessGroup, dbEntity.AccessGroup));

        // The stamps are computed while dbEntity.Release and dbEntity.Block still hold the stored
        // flags. Moving them after the assignments below would give ReleaseStamp and BlockStamp
        // identical old and new values.
        DateTime now = DateTime.Now;
        (dbEntity.ReleasePersName, dbEntity.ReleaseStationId, dbEntity.ReleaseDate) =
            HeaderRules.ReleaseStamp(dbEntity.Release, dto.Release,
                (dbEntity.ReleasePersName, dbEntity.ReleaseStationId, dbEntity.ReleaseDate),
                currentUser, now);
        (dbEntity.BlockName, dbEntity.BlockDate) =
            HeaderRules.BlockStamp(dbEntity.Block, dto.Block,
                (dbEntity.BlockName, dbEntity.BlockDate), currentUser, now);

        // ItemCode, CreatedTimestamp and CreatedUser keep their stored values; only the fields
        // below are overwritten from the DTO.
        dbEntity.Typ = dto.Typ;
        dbEntity.Description = dto.Description;

        // Reference codes pass through HeaderRules.Code, as in CreateAsync, rather than being
        // copied unchanged.
        dbEntity.ForItemCode = HeaderRules.Code(dto.ForItemCode);
        dbEntity.MatchCode = dto.MatchCode;
        dbEntity.Remarks = dto.Remarks;
        dbEntity.ColorId = dto.ColorId;
        dbEntity.BitmapName = dto.BitmapName;
        dbEntity.Znr = dto.Znr;

        dbEntity.RoutingId = HeaderRules.Code(dto.RoutingId);
        dbEntity.Version = dto.Version;
        dbEntity.RevisionLevel = dto.RevisionLevel;
        dbEntity.Status = dto.Status;

        dbEntity.Release = dto.Release;
        dbEntity.CanModify = dto.CanModify;
        dbEntity.DateFrom = dto.DateFrom;
        dbEntity.DateTo = dto.DateTo;
        dbEntity.Block = dto.Block;
        dbEntity.BlockReason = dto.BlockReason;
        dbEntity.AccessGroup = HeaderRules.Code(dto.AccessGroup);

        dbEntity.UDF1 = dto.UDF1;
        dbEntity.UDF2 = dto.UDF2;
        dbEntity.UDF3 = dto.UDF3;
        dbEntity.UDF4 = dto.UDF4;
        dbEntity.UDF5 = dto.UDF5;
        dbEntity.UDF6 = dto.UDF6;
        dbEntity.UDF7 = dto.UDF7;
        dbEntity.UDF8 = dto.UDF8;
        dbEntity.UDF9 = dto.UDF9;
        dbEntity.UDF10 = dto.UDF10;
        dbEntity.UDF11 = dto.UDF11;
        dbEntity.UDF12 = dto.UDF12;
        dbEntity.UDF13 = dto.UDF13;
        dbEntity.UDF14 = dto.UDF14;
        dbEntity.UDF15 = dto.UDF15;

        // Only the modified pair is refreshed here; the release and block stamps were already set
        // above.
        dbEntity.ModifiedTimestamp = now;
        dbEntity.ModifiedUser = currentUser;

        await beasContext.SaveChangesAsync();

        // Maps the tracked entity after the save, so the DTO reflects the values that were
        // written.
        return ExpressionCompileCache.CompileCached(BillOfMaterialHeaderMapper.FromDbToDto)
            .Invoke(dbEntity);
    }

    public async Task DeleteAsync(string itemCode)
    {
        BillOfMaterialHeaderDB? dbEntity = await beasContext.BillOfMaterialHeaders
            .FirstOrDefaultAsync(x => x.ItemCode == itemCode);

        if (dbEntity == null)
        {
            // An unknown key throws EntityNotFoundException, the same way UpdateAsync does.
            throw new EntityNotFoundException("BILL_OF_MATERIALS", itemCode);
        }

        // Still referenced by a calculation (Gestück or Arbeitsstück) — the header is
        // part of the technical foundation.
        if (await beasContext.ItemVersions.AnyAsync(x => x.StlItemCode == itemCode))
        {
            // Nothing has been removed at this point; the exception names ITEM_VERSION as the
            // referencing table.
            throw new EntityInUseException("BILL_OF_MATERIALS", new object[] { itemCode }, new[] { "ITEM_VERSION" });
        }

        // Every component line with the same ItemCode is loaded so it can be deleted with the
        // header. If there are none, RemoveRange does nothing.
        List<ItemMaterialDB> components = await beasContext.ItemMaterials
            .Where(x => x.ItemCode == itemCode).ToListAsync();

        beasContext.ItemMaterials.RemoveRange(components);
        beasContext.BillOfMaterialHeaders.Remove(dbEntity);
        // Components and header are deleted in a single SaveChangesAsync call.
        await beasContext.SaveChangesAsync();
    }
}
