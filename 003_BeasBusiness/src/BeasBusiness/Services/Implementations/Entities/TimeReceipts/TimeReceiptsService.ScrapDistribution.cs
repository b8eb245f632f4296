/*
 * Turns a time receipt's scrap distribution into scrap rows for the given system number, checking
 * it against the scrap reason master data. Reason codes are trimmed and checked for duplicates,
 * then all matching reasons are loaded in one no-tracking query. Each line is mapped, given its
 * trimmed code and a description, and its quantity is summed if its reason is quantity-checked.
 * The sum must match the receipt's scrap total before the rows are returned.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Linq.Expressions;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using BeasBusiness.Mappings.Entities.TimeReceipt;
using BeasBusiness.Models.TimeReceipt;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using Sap.Data.Hana;

namespace BeasBusiness.Services.Implementations.Entities.TimeReceipts;

public partial class TimeReceiptsService : ITimeReceiptsRepository
{
    internal async Task<List<TimeReceiptScrapDB>> BuildScrapLinesFromDistributionAsync(int systemNumber,
        TimeReceiptDto dto,
        CancellationToken ct = default)
    {
        // A null distribution counts as empty and returns no rows without querying the database.
        IReadOnlyList<TimeReceiptScrapDto> rows = dto.TimeReceiptScrap ?? new List<TimeReceiptScrapDto>();
        if (rows.Count == 0)
            return new List<TimeReceiptScrapDB>();

        List<string> scrapIds = rows.Select(r => r.ScrapId.Trim()).ToList();
        // Codes are compared after trimming and ignoring case, so "A1" and "a1 " count as the same
        // reason.
        if (scrapIds.Distinct(StringComparer.OrdinalIgnoreCase).Count() != scrapIds.Count)
            throw new RenrizaOperationException("The scrap distribution lists the same scrap reason more than once.", 400);

        var reasons = await beasContext.ReasonForScraps
            .AsNoTracking()
            .Where(r => scrapIds.Contains(r.ScrapId))
            .Select(r => new
            {
                r.ScrapId,
                r.Description,
                r.LockDescription,
                r.CheckQuantity
            })
            .ToListAsync(ct);

        List<TimeReceiptScrapDB> scrapLines = new List<TimeReceiptScrapDB>();
        decimal byLines = 0;
        foreach (TimeReceiptScrapDto line in rows)
        {
            string code = line.ScrapId.Trim();
            // Stored reason codes are trimmed before the ordinal comparison, and a code with no
            // reason fails the whole distribution with a 400.
            var reason = reasons.FirstOrDefault(r => r.ScrapId.Trim() == code)
                         ?? throw new RenrizaOperationException($"Scrap Id [{code}] not existing.", 400);

            TimeReceiptScrapDB db = TimeReceiptMapper.FromScrapDtoToDb(systemNumber, line);
            db.ScrapId = code;
            // A locked reason (LockDescription 1) always takes the master data description; an
            // unlocked one keeps the line's own text unless it is blank.
            if (reason.LockDescription == 1 || string.IsNullOrWhiteSpace(db.ScrapReason))
                db.ScrapReason = reason.Description;
            // Only reasons flagged CheckQuantity 1 add to the line sum.
            if (reason.CheckQuantity == 1)
                byLines += line.Quantity;

            scrapLines.Add(db);
        }
        decimal total = dto.QuantityScrapRUoM.GetValueOrDefault();
        if (byLines == 0)
            byLines = total;
        // A missing or zero total skips the comparison.
        if (total > 0 && byLines != total)
            throw new RenrizaOperationException($"Scrap total quantity and scrap quantity by line are not the same. Total = {total}, by line = {byLines}.", 400);
        return scrapLines;
    }
}
