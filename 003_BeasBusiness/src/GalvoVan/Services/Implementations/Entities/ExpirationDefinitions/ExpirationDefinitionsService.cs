/*
 * Manages expiration definitions keyed by Code. Input passes from DTO to domain object, is
 * validated there, and ApplyDomain copies description, days, months, years and the end-of-month
 * flag onto the row. Reads use the Get projection. Create and update return the saved entity
 * mapped through the same projection expression, applied in memory. Code lookups compare the
 * stored column as is, without trimming it.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.ExpirationDefinition;
using BeasBusiness.Models.ExpirationDefinition;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Entities;
using LinqKit;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.ExpirationDefinitions;

/// <summary>
/// EF-Core backed expiration definition service. Writes the full master row.
/// </summary>
public partial class ExpirationDefinitionsService : IExpirationDefinitionsRepository
{
    /// <summary>
    /// An untracked, composable query projected through the mapper expression. GetByKeyAsync builds
    /// on it.
    /// </summary>
    public IQueryable<global::BeasBusiness.Models.ExpirationDefinition.ExpirationDefinitionDto> Get() => beasContext.ExpirationDefinitions.AsNoTracking().Select(global::BeasBusiness.Mappings.Entities.ExpirationDefinition.ExpirationDefinitionMapper.FromDbToDto);
    private readonly BeasDbContext beasContext;

    public ExpirationDefinitionsService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }

    /// <summary>
    /// The filter is applied to the projected DTO query, and the code is used exactly as given,
    /// untrimmed.
    /// </summary>
    public Task<ExpirationDefinitionDto?> GetByKeyAsync(string code)
        => Get().FirstOrDefaultAsync(x => x.Code == code);

    public async Task<ExpirationDefinitionDto> CreateAsync(ExpirationDefinitionDto dto)
    {
        ExpirationDefinitionDomain domain = ExpirationDefinitionMapper.FromDtoToDomain(dto);
        // Validation runs before the duplicate check, so invalid input fails without querying the
        // database.
        domain.Validate();

        string trimmedCode = domain.Code.Trim();
        // Only the incoming code is trimmed here. The stored Code column is compared as is.
        if (await beasContext.ExpirationDefinitions.AnyAsync(x => x.Code == trimmedCode))
        {
            throw new AlreadyExistsException("EXPIRATION_DEFINITION", trimmedCode);
        }

        // Code is set here because ApplyDomain never writes it. The "N" is overwritten at once by
        // ApplyDomain.
        ExpirationDefinitionDB dbEntity = new ExpirationDefinitionDB { Code = trimmedCode, EndOfTheMonth = "N" };
        ApplyDomain(dbEntity, domain);
        beasContext.ExpirationDefinitions.Add(dbEntity);
        await beasContext.SaveChangesAsync();
        // Applies the same projection that Get uses to the saved entity, so the result matches
        // what a later read returns.
        return ExpressionCompileCache.CompileCached(ExpirationDefinitionMapper.FromDbToDto).Invoke(dbEntity);
    }

    public async Task<ExpirationDefinitionDto> UpdateAsync(string code, ExpirationDefinitionDto dto)
    {
        // The route code must equal the body code after trimming the body code, using a
        // case-sensitive comparison. For example, "M1" with "M1 " passes, while "M1" with "m1"
        // throws. The route code itself is not trimmed.
        if (!string.Equals(code, dto.Code?.Trim(), StringComparison.Ordinal))
        {
            throw new ArgumentException("Expiration definition code cannot be changed.");
        }

        ExpirationDefinitionDomain domain = ExpirationDefinitionMapper.FromDtoToDomain(dto);
        domain.Validate();

        // Tracked lookup, so the changes made by ApplyDomain are saved. Validation has already
        // passed, so an invalid body is rejected before the not-found check.
        ExpirationDefinitionDB? dbEntity = await beasContext.ExpirationDefinitions.FirstOrDefaultAsync(x => x.Code == code);
        if (dbEntity is null)
        {
            throw new EntityNotFoundException("EXPIRATION_DEFINITION", code);
        }

        ApplyDomain(dbEntity, domain);
        await beasContext.SaveChangesAsync();
        return ExpressionCompileCache.CompileCached(ExpirationDefinitionMapper.FromDbToDto).Invoke(dbEntity);
    }

    public async Task DeleteAsync(string code)
    {
        // Deletion performs no reference checks in this method. It only requires the row to exist.
        ExpirationDefinitionDB? dbEntity = await beasContext.ExpirationDefinitions.FirstOrDefaultAsync(x => x.Code == code);
        if (dbEntity is null)
        {
            throw new EntityNotFoundException("EXPIRATION_DEFINITION", code);
        }

        beasContext.ExpirationDefinitions.Remove(dbEntity);
        await beasContext.SaveChangesAsync();
    }

    /// <summary>
    /// Copies every field except Code, so updates can never change the key. The boolean is stored
    /// as text: true becomes "J" and false becomes "N".
    /// </summary>
    private static void ApplyDomain(ExpirationDefinitionDB dbEntity, ExpirationDefinitionDomain domain)
    {
        dbEntity.Description = domain.Description;
        dbEntity.Days = domain.Days;
        dbEntity.Months = domain.Months;
        dbEntity.Years = domain.Years;
        dbEntity.EndOfTheMonth = domain.EndOfTheMonth ? "J" : "N";
    }
}
