/*
 * Builds data for work order positions: a prefilled draft for a new position on an existing work
 * order, a position's journal rows with their account details, and a check on whether a BOM is an
 * assembly. The draft copies delivery date and project from the work order header. Account names
 * are looked up in one batch query per call, not per row.
 */
using BeasBusiness.Mappings.Entities.WorkOrder.WorkOrderPosition;
using BeasBusiness.Models.WorkOrder;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace BeasBusiness.Services.Implementations.Entities.WorkOrders
{
    public partial class WorkOrderPositionsService : IWorkOrderPositionsRepository
    {
        public async Task<WorkOrderPositionDto> GetSeedForNewAsync(int docEntry, CancellationToken ct = default)
        {
            // The header is read without tracking, and a missing work order stops the draft with
            // an exception before any line number is taken.
            WorkOrderDB header = await beasContext.WorkOrders.AsNoTracking().FirstOrDefaultAsync(x => x.DocEntry == docEntry, ct)
                ?? throw new KeyNotFoundException($"WorkOrder with DocEntry '{docEntry}' not found.");

            // One captured value keeps all four start and end dates on the same day, even if the
            // call runs past midnight.
            DateTime today = DateTime.Today;
            // The barcode below depends on this number, so both must come from the same value.
            int lineNumber = await NextLineNumberAsync(docEntry, ct);

            // Approved is true only when the trimmed setting equals "1"; a null or any other value
            // gives false.
            return new WorkOrderPositionDto
            {
                DocEntry = docEntry,
                LineNumber = lineNumber,
                Barcode = WorkOrderPositionBarcode.Generate(docEntry, lineNumber),

                StartStructureDate = today,
                StartDatePlanned = today,
                StartDate = today,
                EndDate = today,
                DeliveryDate = header.DeliveryDate,
                Project = header.Project,
                Closed = false,
                Approved = (await ReadCompanySetupAsync("woconfirmed", ct))?.Trim() == "1",

                AllowChanges = true,
                CapacityPlanning = true,
                MaterialPlanning = true,
                StartBooking = true,
                StartTimeRequest = true
            };
        }

        /// <summary>
        /// Returns one DTO per journal row, keeping duplicates.
        /// </summary>
        public async Task<List<WorkOrderPositionJournalDto>> GetJournalAsync(
            int docEntry, int lineNumber)
        {
            var raw = await beasContext.WorkOrderPositionJournals
                .AsNoTracking()
                .Where(j => j.DocEntry == docEntry && j.LineNumber == lineNumber)
                .Select(j => new { j.Account, j.Wip, j.Amount })
                .ToListAsync();

            List<string> codes = raw
                .Where(r => r.Account != null)
                .Select(r => r.Account!)
                .Distinct()
                .ToList();

            // With no account codes the GL query is skipped and an empty map is used.
            Dictionary<string, (string? AcctName, string? FormatCode)> accounts =
                codes.Count == 0 ? new Dictionary<string, (string?, string?)>()
                : await beasContext.GlAccounts.AsNoTracking()
                    .Where(a => a.AcctCode != null && codes.Contains(a.AcctCode))
                    .ToDictionaryAsync(a => a.AcctCode!,
                                       a => (a.AcctName, a.FormatCode));

            // Rows with no account, or with a code not found in GL accounts, get null for both
            // name and code.
            return raw.Select(r => new WorkOrderPositionJournalDto
            {
                Account = r.Account,
                AccountName = r.Account != null && accounts.TryGetValue(r.Account, out var m) ? m.AcctName : null,
                AccountCode = r.Account != null && accounts.TryGetValue(r.Account, out var m2) ? m2.FormatCode : null,
                Wip = r.Wip,
                Amount = r.Amount
            }).ToList();
        }

        /// <summary>
        /// True when the BOM has at least one active line whose material itself has BOM lines
        /// (an intermediate), which separates an assembly BOM from a plain BOM.
        /// </summary>
        private async Task<bool> BomIsAssemblyAsync(string? bomCode, CancellationToken ct)
        {
            if (string.IsNullOrWhiteSpace(bomCode)) return false;
            // A material counts as an intermediate if it has any BOM line at all, active or not.
            return await beasContext.ItemMaterials.AsNoTracking()
                .Where(line => line.ItemCode == bomCode && line.IsActiveRaw == "J")
                .AnyAsync(line => beasContext.ItemMaterials.Any(child => child.ItemCode == line.MaterialCode), ct);
        }
    }
}
