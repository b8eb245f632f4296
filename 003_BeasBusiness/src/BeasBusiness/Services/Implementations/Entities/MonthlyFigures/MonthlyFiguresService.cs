using BeasBusiness.Data;
using Microsoft.EntityFrameworkCore;
using BeasBusiness.Mappings.Entities.MonthlyFigures;
using BeasBusiness.Models.MonthlyFigures;
using BeasBusiness.Models.Personnel;
using BeasBusiness.Services.Repositories.Entities;

namespace BeasBusiness.Services.Implementations.Entities.MonthlyFigures;

/// <summary>
/// Read-only view of monthly figures; each row is enriched with current PERSONNEL names and groups,
/// not the values stored alongside the figures.
/// </summary>
public class MonthlyFiguresService : IMonthlyFiguresRepository
{
    private readonly BeasDbContext beasContext;

    public MonthlyFiguresService(BeasDbContext beasContext) => this.beasContext = beasContext;

    public IQueryable<MonthlyFiguresDto> Get()
    {   
        // Rebuild monthly outlines using the person's name
        // and client org from PERSONNEL. Materialised as a dictionary
        // keyed by the trimmed PERS_ID so each MonthlyFigures row is O(1)
        var persByKey = PersonInfoByKey();

        // The whole table is loaded into memory before mapping; AsQueryable afterwards wraps the
        // in-memory sequence, so later filters run on the app side.
        return beasContext.MonthlyFigures
            .AsNoTracking()
            .AsEnumerable()
            .Select(db =>
            {
                // The key is trimmed to match the trimmed dictionary keys; with no personnel
                // match, person stays null and all five fields map as null.
                persByKey.TryGetValue(db.PersId.Trim(), out var person);
                return MonthlyFiguresMapper.ToDto(
                    db,
                    person?.Name1,
                    person?.Name2,
                    person?.Name3,
                    person?.PersgrpId,
                    person?.KststId);
            })
            .AsQueryable();
    }

    /// <summary>
    /// Materialises a {PERS_ID → (name1, name2, name3, PersgrpId, KststId)}
    /// dictionary off the PERSONNEL table. Pulled to the app layer so the
    /// per-row lookup inside the Select doesn't have to translate a
    /// HANA-native projection.
    /// </summary>
    private Dictionary<string, PersonRef> PersonInfoByKey()
    {
        var rows = beasContext.Personnel
            .AsNoTracking()
            .Select(p => new
            {
                PersId = p.PersId!,
                p.Name1,
                p.Name2,
                p.Name3,
                p.PersgrpId,
                p.KststId,
            })
            .AsEnumerable();

        // Grouping on the trimmed id merges ids that differ only by padding; the first row of each
        // group wins, so duplicates never make ToDictionary throw.
        return rows
            .GroupBy(p => p.PersId.Trim())
            .ToDictionary(
                g => g.Key,
                g =>
                {
                    var p = g.First();
                    return new PersonRef(p.Name1, p.Name2, p.Name3, p.PersgrpId, p.KststId);
                });
    }

    /// <summary>
    /// Internal shape holding the <c>PERSONNEL</c> fields the monthly-
    /// outline endpoint surfaces — full name triple plus the two org
    /// identifiers (<c>PersgrpId</c>, <c>KststId</c>). All five are
    /// re-emitted from the latest <c>PERSONNEL</c> row rather than the
    /// values stored inside <c>MONTHLY_FIGURES</c> — keeps the outline
    /// in sync with current master data.
    /// </summary>
    private sealed record PersonRef(string? Name1, string? Name2, string? Name3, string? PersgrpId, string? KststId);
}
