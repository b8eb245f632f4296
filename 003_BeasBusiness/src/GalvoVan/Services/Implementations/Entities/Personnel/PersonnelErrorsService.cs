using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.BeasProtokoll;
using BeasBusiness.Models.BeasProtokoll;
using BeasBusiness.Models.Personnel;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Personnel;

/// <summary>
/// Reads the change log entries of a personnel record and marks its open entries as checked.
/// </summary>
public class PersonnelErrorsService : IPersonnelErrorsRepository
{
    /// <summary>Base document type of personnel log entries.</summary>
    private const string PersonnelDocType = "pers";

    /// <summary>Max log rows read.</summary>
    private const int MaxEntries = 200;

    /// <summary>Max length of the INFO_FROM user name.</summary>
    private const int InfoFromLength = 20;

    private readonly BeasDbContext beasContext;

    public PersonnelErrorsService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }

    /// <inheritdoc />
    public async Task<List<BeasProtokollDto>> GetByPersonAsync(string persId, CancellationToken cancellationToken = default)
    {
        var trimmed = persId.Trim();
        // Newest entries first, capped at MaxEntries; older entries are not returned.
        return await beasContext.BeasProtokolls
            .AsNoTracking()
            .Where(LoggedFor(trimmed))
            .OrderByDescending(entry => entry.Nr)
            .Take(MaxEntries)
            .Select(BeasProtokollMapper.FromDbToDto)
            .ToListAsync(cancellationToken);
    }

    /// <inheritdoc />
    public async Task<int> CheckAsync(string persId, string currentUser, CancellationToken cancellationToken = default)
    {
        var trimmed = persId.Trim();
        // The person is tracked because its error flag is written in the same save as the log
        // entries.
        var person = await beasContext.Personnel
            .FirstOrDefaultAsync(p => p.PersId.Trim() == trimmed, cancellationToken)
            ?? throw new EntityNotFoundException("PERSONNEL", trimmed);

        var openEntries = await beasContext.BeasProtokolls
            .Where(LoggedFor(trimmed))
            .Where(entry => entry.Checked == null || entry.Checked != 1)
            .ToListAsync(cancellationToken);

        var now = DateTime.Now;
        // Truncates to the column width, e.g. a 25-character user name keeps its first 20
        // characters.
        var info = currentUser.Length > InfoFromLength ? currentUser[..InfoFromLength] : currentUser;
        foreach (var entry in openEntries)
        {
            entry.Checked = 1;
            entry.InfoFrom = info;
            entry.InfoDate = now;
        }

        // The flag is cleared even when no entries were open, so a call with zero open entries
        // still resets it and returns 0.
        person.FlagError = 0;

        await beasContext.SaveChangesAsync(cancellationToken);
        return openEntries.Count;
    }

    /// <summary>
    /// Personnel change log rows of one record: document type 'pers', base info = person id, not deleted.
    /// </summary>
    internal static global::System.Linq.Expressions.Expression<Func<BeasProtokollDB, bool>> LoggedFor(string persId)
    {
        // Base type and info are trimmed, so padded stored values still match; deleted rows
        // (non-null, non-zero) are excluded.
        return entry => entry.BaseDocType != null && entry.BaseDocType.Trim() == PersonnelDocType
            && entry.BaseInfo != null && entry.BaseInfo.Trim() == persId
            && (entry.Deleted == null || entry.Deleted == 0);
    }
}
