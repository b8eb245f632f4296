/*
 * Builds a work order position's recalculation journal and the default values for a new position.
 * The journal method reads stored journal rows for one calculation run. If no run id is given, or
 * no rows match, it computes live lines through the post-calculation engine instead. Either way it
 * then loads ledger accounts by lowercased code to produce each line's description. The defaults
 * method loads the parent work order, takes the next line number and fills in dates, barcode and
 * flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BeasBusiness.Mappings.Entities.WorkOrder.WorkOrderPosition;
using BeasBusiness.Models.Account;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Others.PostCalculation.Engine;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.WorkOrders
{
    public partial class WorkOrderPositionsService : IWorkOrderPositionsRepository
    {
        public async Task<List<BeasBusiness.Models.WorkOrder.WorkOrderPosition.WorkOrderPositionJournalDto>> GetRecalculationJournalAsync(
            int docEntry,
            int lineNumber,
            int? calcNrId,
            int? calcHeaderId,
            CancellationToken ct = default)
        {
            List<(string Account, bool Wip, decimal? Amount)> lines = [];

            // Null, zero or negative run ids fail this pattern, so stored rows are skipped and the
            // live path below is used.
            if (calcNrId is > 0)
            {
                // A missing header id becomes 0, so stored rows are then matched against header 0.
                var header = calcHeaderId.GetValueOrDefault();
                var rows = await beasContext.WorkOrderPositionJournals
                    .AsNoTracking()
                    .Where(j => j.DocEntry == docEntry && j.LineNumber == lineNumber
                                && j.CalcHeaderId == header && j.CalcNrId == calcNrId)
                    .OrderByDescending(j => j.Wip)
                    .ThenBy(j => j.Account)
                    .Select(j => new { j.Account, j.Wip, j.Amount })
                    .ToListAsync(ct);
                // Null accounts become empty strings and are trimmed, so later lowercasing and
                // lookups never see null. A line counts as WIP only when the stored value is
                // exactly 1.
                lines = rows.Select(r => ((r.Account ?? "").Trim(), r.Wip == 1, (decimal?)r.Amount)).ToList();
            }

            // This also runs when a positive run id was given but matched no stored rows.
            if (lines.Count == 0)
            {
                var live = await GalsalorLookups.JournalLinesAsync(beasContext, docEntry, lineNumber, ct);
                var liveJournal = GalsalorEngine.Journal(live, null);
                lines = [.. liveJournal.Accounts.Select(a => (a.Account, a.Wip, (decimal?)a.Amount))];
            }

            decimal? amountOf(string account, bool wip)
            {
                var hit = lines.FirstOrDefault(l => l.Account == account && l.Wip == wip);
                return hit.Account is not null ? hit.Amount : null;
            }

            // Blank codes are dropped, and lowercasing before Distinct means "A1" and "a1" are
            // queried once.
            var codes = lines.Select(r => r.Account.ToLowerInvariant()).Where(c => c != "").Distinct().ToList();
            Dictionary<string, GlAccountDto> accounts;
            if (codes.Count == 0)
            {
                accounts = new Dictionary<string, GlAccountDto>();
            }
            else
            {
                var glRows = await this.BuildJournalAccountsQuery(codes).ToListAsync(ct);
                // Ledger rows whose codes differ only by case are grouped, and the first one is
                // kept, so ToDictionary cannot hit a duplicate key.
                accounts = glRows.GroupBy(a => a.AcctCode.ToLowerInvariant()).ToDictionary(g => g.Key, g => g.First());
            }

            // Lines whose code has no ledger match, including blank ones, pass null to
            // JournalAccountDisplay. Output keeps the order of lines.
            return lines.Select(r => new WorkOrderPositionJournalDto
            {
                Account = r.Account,
                Description = JournalAccountDisplay(r.Account, accounts.GetValueOrDefault(r.Account.ToLowerInvariant())),
                Wip = r.Wip,
                Amount = r.Amount
            }).ToList();
        }

        public async Task<WorkOrderPositionDto> GetCreateDefaultsAsync(int docEntry, CancellationToken ct = default)
        {
            // A missing work order raises EntityNotFoundException carrying the docEntry.
            var wo = await beasContext.WorkOrders
                .AsNoTracking()
                .FirstOrDefaultAsync(x => x.DocEntry == docEntry, ct)
                ?? throw new EntityNotFoundException("WORK_ORDER", new object[] { docEntry });

            var nextLine = await NextLineNumberAsync(docEntry, ct);
            // All four start and end dates share this local midnight value.
            var today = global::System.DateTime.Today;

            var dto = new WorkOrderPositionDto
            {
                DocEntry = docEntry,
                LineNumber = nextLine,
                Barcode = WorkOrderPositionBarcode.Generate(docEntry, nextLine),
                StartStructureDate = today,
                StartDatePlanned = today,
                StartDate = today,
                EndDate = today,
                DeliveryDate = wo.DeliveryDate,
                Project = wo.Project,
                Closed = false,
                Approved = (await ReadCompanySetupAsync("woconfirmed", ct))?.Trim() == "1"
            };

            dto.AllowChanges = true;
            dto.CapacityPlanning = true;
            dto.MaterialPlanning = true;
            dto.StartBooking = true;
            dto.StartTimeRequest = true;

            return dto;
        }
    }
}
