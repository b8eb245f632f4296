/*
 * Loads one journal by DocEntry without tracking, maps it to JournalDto and then parses its raw
 * Protokoll text into ProtokollLineDto entries; it returns null when no row matches.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.Journal;
using BeasBusiness.Models.Journal;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Journals;

public class JournalsService : IJournalsRepository
{
    private readonly BeasDbContext beasContext;

    public JournalsService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }

    public async Task<JournalDto?> GetByKeyAsync(int docEntry)
    {
        var dbEntity = await beasContext.BeasJournals.AsNoTracking()
            .FirstOrDefaultAsync(j => j.DocEntry == docEntry);

        if (dbEntity == null)
            return null;

        var dto = JournalMapper.FromDbToDto.Compile()(dbEntity);
        dto.ProtokollLines = ParseProtokoll(dbEntity.Protokoll);
        return dto;
    }

    /// <summary>
    /// Splits the text on newline characters, then splits each line on tabs: the first column is
    /// the integer level, the second the type, and the rest are the fields, all trimmed except the
    /// level. Lines without a tab, or with a non-numeric level, are skipped silently. Example:
    /// "2&lt;tab&gt;ERR&lt;tab&gt; Bad qty &lt;CR&gt;" gives Level 2, Type "ERR" and Fields ["Bad
    /// qty"], because Trim removes the carriage return left by Windows line endings.
    /// </summary>
    private static List<ProtokollLineDto> ParseProtokoll(string? protokoll)
    {
        if (string.IsNullOrWhiteSpace(protokoll))
            return new List<ProtokollLineDto>();

        var lines = new List<ProtokollLineDto>();
        var rawLines = protokoll.Split('\n', StringSplitOptions.RemoveEmptyEntries);

        foreach (var raw in rawLines)
        {
            var parts = raw.Split('\t');
            if (parts.Length < 2)
                continue;

            if (!int.TryParse(parts[0], out var level))
                continue;

            var type = parts[1].Trim();
            var fields = parts.Length > 2
                ? parts[2..].Select(f => f.Trim()).ToArray()
                : Array.Empty<string>();

            lines.Add(new ProtokollLineDto
            {
                Level = level,
                Type = type,
                Fields = fields
            });
        }

        return lines;
    }
}
