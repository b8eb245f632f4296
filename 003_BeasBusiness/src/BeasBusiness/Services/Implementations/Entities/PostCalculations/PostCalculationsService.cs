using BeasBusiness.Mappings.Entities.PostCalculation;
using BeasBusiness.Models.PostCalculation;
using BeasBusiness.Data;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Others.PostCalculation.Engine;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using System.Data;
using System.Globalization;

namespace BeasBusiness.Services.Implementations.Entities.PostCalculations;

/// <summary>
/// Implementation of <see cref="IPostCalculationsRepository"/>
/// </summary>
public partial class PostCalculationsService : IPostCalculationsRepository
{
    public IQueryable<global::BeasBusiness.Models.PostCalculation.PostCalculationDto> Get() => beasContext.PostCalculations.AsNoTracking().Select(global::BeasBusiness.Mappings.Entities.PostCalculation.PostCalculationMapper.FromDbToDto);
    /// <summary>
    /// BEAS's context
    /// </summary>
    private readonly BeasDbContext beasContext;

    /// <summary>
    /// Builds an instance to access the post calculation data.
    /// Dependency injection takes care of the provided parameters.
    /// </summary>
    /// <param name="beasContext">BEAS's context</param>
    public PostCalculationsService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }

    /// <summary>
    /// Retrieve entry with matching key or null if not found.
    /// </summary>
    /// <param name="id">Header id</param>
    public Task<PostCalculationDto?> GetByKeyAsync(int id) => Get().FirstOrDefaultAsync(x => x.Id == id);

    /// <summary>
    /// Creates a new Post Calculation Header.
    /// </summary>
    /// <param name="dto">Header to create</param>
    /// <param name="currentUser">Current User</param>
    public async Task<PostCalculationDto> CreateAsync(PostCalculationDto dto, string currentUser)
    {
        var domain = dto.FromDtoToDomain();

        domain.Validate(await IsPriceListAsync(domain.Valuation));

        // Serializable isolation keeps the MAX+1 id read and the insert together, so two creates
        // cannot get the same id; providers that are not relational have no transaction.
        var transaction = beasContext.Database.IsRelational()
            ? await beasContext.Database.BeginTransactionAsync(IsolationLevel.Serializable)
            : null;
        try
        {
            // An empty table starts at id 1.
            var nextId = (await beasContext.PostCalculations.MaxAsync(x => (int?)x.Id) ?? 0) + 1;
            var now = DateTime.Now;

            var db = new PostCalculationDB
            {
                Id = nextId,
                CreatedTimestamp = now,
                CreatedUser = currentUser,
                ModifiedTimestamp = now,
                ModifiedUser = currentUser
            };

            domain.FromDomainToDb(db);

            beasContext.PostCalculations.Add(db);

            await beasContext.SaveChangesAsync();
            // If SaveChanges throws, disposing the transaction without a commit rolls the insert
            // back.
            if (transaction is not null)
                await transaction.CommitAsync();

            // Reads the header back through Get so the caller receives the same shape as
            // GetByKeyAsync.
            return Get().First(x => x.Id == nextId);
        }
        finally
        {
            if (transaction is not null) await transaction.DisposeAsync();
        }
    }

    /// <summary>
    /// Updates an existing Post Calculation Header.
    /// </summary>
    /// <param name="id">Header id</param>
    /// <param name="dto">New header</param>
    /// <param name="currentUser">Current User</param>
    public async Task<PostCalculationDto> UpdateAsync(int id, PostCalculationDto dto, string currentUser)
    {
        var domain = dto.FromDtoToDomain();

        domain.Validate(await IsPriceListAsync(domain.Valuation));

        // The update has no transaction of its own; a missing header fails before anything is
        // written.
        var db = await beasContext.PostCalculations.FirstOrDefaultAsync(x => x.Id == id);

        if (db == null)
        {
            throw new EntityNotFoundException("POST_CALCULATION", id);
        }

        domain.FromDomainToDb(db);
        db.ModifiedTimestamp = DateTime.Now;
        db.ModifiedUser = currentUser;

        await beasContext.SaveChangesAsync();

        return Get().First(x => x.Id == id);
    }

    /// <summary>
    /// Tests whether the supplied numeric valuation references an existing price list.
    /// </summary>
    private async Task<bool> IsPriceListAsync(string? valuation) =>
        int.TryParse(valuation?.Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out var listNumber)
        && await beasContext.PriceLists.AsNoTracking().AnyAsync(p => p.ListNum == listNumber);

    /// <summary>
    /// Deletes a Post Calculation Header.
    /// </summary>
    /// <param name="id">Header id</param>
    public async Task DeleteAsync(int id)
    {
        // The gate is held through the whole delete, scoped by tenant and header id, and is
        // released on dispose.
        using var _ = PostCalculationRunGate.EnterForDelete(beasContext.GetTenantKeyForModelCache(), id);
        var db = await beasContext.PostCalculations.FirstOrDefaultAsync(x => x.Id == id);

        if (db == null)
        {
            throw new EntityNotFoundException("POST_CALCULATION", id);
        }

        var relational = beasContext.Database.IsRelational();
        var transaction = relational ? await beasContext.Database.BeginTransactionAsync() : null;
        try
        {
            // Stored results are removed by raw writes, so this runs only on relational providers,
            // inside the same transaction as the runs and the header.
            if (relational)
                await new GalsalorWriter(beasContext).DeleteDefinitionResultsAsync(id, CancellationToken.None);
            // Runs are removed together with the header so none are left pointing at a deleted id.
            var runs = await beasContext.PostCalculationRuns.Where(x => x.CalcHeaderId == id).ToListAsync();
            beasContext.PostCalculationRuns.RemoveRange(runs);
            beasContext.PostCalculations.Remove(db);
            await beasContext.SaveChangesAsync();

            if (transaction is not null)
                await transaction.CommitAsync();
        }
        finally
        {
            if (transaction is not null)
                await transaction.DisposeAsync();
        }
    }
}
