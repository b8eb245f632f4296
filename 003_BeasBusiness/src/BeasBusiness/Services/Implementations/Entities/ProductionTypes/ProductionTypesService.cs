/*
 * Reads, creates, updates and deletes production types, returning DTOs built from one shared
 * mapping expression. Create and update both pass incoming data through ValidatedDomainAsync,
 * which combines the company posting setup with a price-list lookup before the domain values are
 * applied to the row. Delete refuses while any work order still references the type.
 */
using System.Globalization;
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.ProductionType;
using BeasBusiness.Models.Item.PriceList;
using BeasBusiness.Models.ProductionType;
using BeasBusiness.Models.WorkOrder;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.ProductionTypes;

public class ProductionTypesService(BeasDbContext beasContext) : IProductionTypesRepository
{
    /// <summary>
    /// This is an untracked query projected in the database with the mapper expression, so callers
    /// can add filters and paging before any rows are loaded.
    /// </summary>
    public IQueryable<global::BeasBusiness.Models.ProductionType.ProductionTypeDto> Get() => beasContext.ProductionTypes.AsNoTracking().Select(global::BeasBusiness.Mappings.Entities.ProductionType.ProductionTypeMapper.FromDbToDto);
    private readonly BeasDbContext beasContext = beasContext;

    /// <summary>
    /// Returns null for an unknown code, whereas update and delete throw EntityNotFoundException.
    /// </summary>
    public async Task<ProductionTypeDto?> GetByKeyAsync(string code)
    {
        ProductionTypeDB? dbEntity = await beasContext.ProductionTypes.AsNoTracking()
            .FirstOrDefaultAsync(x => x.Code == code);
        if (dbEntity == null)
        {
            return null;
        }

        // Compiles the same expression that Get runs in SQL into a delegate, so a single loaded
        // row maps exactly like the queryable results.
        Func<ProductionTypeDB, ProductionTypeDto> mapper = ProductionTypeMapper.FromDbToDto.CompileCached();
        return mapper(dbEntity);
    }

    public async Task<ProductionTypeDto> CreateAsync(ProductionTypeDto dto, string currentUser)
    {
        // The trimmed code is both the duplicate-check key and the stored key, so " A1 " collides
        // with an existing "A1".
        string code = dto.Code.Trim();
        if (await beasContext.ProductionTypes.AnyAsync(x => x.Code == code))
        {
            throw new AlreadyExistsException("PRODUCTION_TYPE", code);
        }

        // The stored row is left null because there is no existing row to validate against.
        ProductionTypeDomain domain = await ValidatedDomainAsync(dto);
        DateTime now = DateTime.Now;
        ProductionTypeDB dbEntity = new()
        {
            Code = code,
            Description = domain.Description,
            CreatedTimestamp = now,
            CreatedUser = currentUser,
            ModifiedTimestamp = now,
            ModifiedUser = currentUser,
        };
        ProductionTypeMapper.ApplyDomainToDb(domain, dbEntity);

        beasContext.ProductionTypes.Add(dbEntity);
        await beasContext.SaveChangesAsync();

        Func<ProductionTypeDB, ProductionTypeDto> mapper = ProductionTypeMapper.FromDbToDto.CompileCached();
        return mapper(dbEntity);
    }

    public async Task<ProductionTypeDto> UpdateAsync(string code, ProductionTypeDto dto, string currentUser)
    {
        // The row is loaded with tracking so SaveChangesAsync detects and writes the changes
        // below. The code is matched as given, without the trim that create applies.
        ProductionTypeDB? dbEntity = await beasContext.ProductionTypes.FirstOrDefaultAsync(x => x.Code == code);
        if (dbEntity == null)
        {
            throw new EntityNotFoundException("PRODUCTION_TYPE", code);
        }

        ProductionTypeDomain domain = await ValidatedDomainAsync(dto, dbEntity);
        ProductionTypeMapper.ApplyDomainToDb(domain, dbEntity);
        dbEntity.ModifiedTimestamp = DateTime.Now;
        dbEntity.ModifiedUser = currentUser;
        await beasContext.SaveChangesAsync();

        Func<ProductionTypeDB, ProductionTypeDto> mapper = ProductionTypeMapper.FromDbToDto.CompileCached();
        return mapper(dbEntity);
    }

    // CLEAR HIDDEN FIELDS with company setup, THEN full-row validation (stored + incoming)
    private async Task<ProductionTypeDomain> ValidatedDomainAsync(
        ProductionTypeDto dto, ProductionTypeDB? stored = null)
    {
        ProductionTypeDomain domain = ProductionTypeMapper.FromDtoToDomain(dto);
        domain.ClearHiddenFields(await CompanyPostsByBackflushAsync());
        // IsOfferedPriceListAsync reads PostingPriceMethod after ClearHiddenFields, so it checks
        // the possibly cleared value rather than the raw DTO value.
        domain.Validate(await IsOfferedPriceListAsync(domain.PostingPriceMethod), stored);
        return domain;
    }

    // RETURN true IF company setup posts by backflush (report "R"); false otherwise OR if
    // fert_buchung_typ is missing
    private async Task<bool> CompanyPostsByBackflushAsync()
    {
        // Only setup rows whose user column is blank after trimming count, and the first match's
        // value is used. The comparison below trims and ignores case, so "r " also matches.
        string? type = await beasContext.BeasSysSetup.AsNoTracking()
            .Where(s => s.User.Trim() == "" && s.VariableId.Trim() == "fert_buchung_typ")
            .Select(s => s.Value)
            .FirstOrDefaultAsync();
        return string.Equals(type?.Trim(), "R", StringComparison.OrdinalIgnoreCase);
    }

    // RETURN true IF the Posting Price Method is a plain number below 100 that matches an existing price list
    private async Task<bool> IsOfferedPriceListAsync(string postingPriceMethod)
    {
        // NumberStyles.None rejects signs and spaces, and the round-trip check rejects padded
        // forms. For example, "7" parses, is under 100 and prints back as "7", so it reaches the
        // query. "07" prints back as "7" and returns false, as do "100" and "-1".
        if (!short.TryParse(postingPriceMethod, NumberStyles.None, CultureInfo.InvariantCulture, out short listNumber)
            || listNumber >= 100
            || listNumber.ToString(CultureInfo.InvariantCulture) != postingPriceMethod)
        {
            return false;
        }

        return await beasContext.PriceLists.AsNoTracking().AnyAsync(p => p.ListNum == listNumber);
    }

    public async Task DeleteAsync(string code)
    {
        // Tracking is needed here because Remove then deletes this loaded instance.
        ProductionTypeDB? dbEntity = await beasContext.ProductionTypes.FirstOrDefaultAsync(x => x.Code == code);
        if (dbEntity == null)
        {
            throw new EntityNotFoundException("PRODUCTION_TYPE", code);
        }

        // Work orders use the production type key as their TYPE
        if (await beasContext.WorkOrders.AnyAsync(w => w.Type == dbEntity.Code))
        {
            throw new EntityInUseException("PRODUCTION_TYPE", [dbEntity.Code.Trim()], ["WORK_ORDER"]);
        }

        beasContext.ProductionTypes.Remove(dbEntity);
        await beasContext.SaveChangesAsync();
    }
}
