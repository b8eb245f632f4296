using BeasBusiness.Data;
using BeasBusiness.Models.BeasSysSetup;
using BeasBusiness.Models.Item;
using BeasBusiness.Models.ResourceGroup;
using BeasBusiness.Models.WorkOrder;
using BeasBusiness.Models.WorkOrder.WorkOrderPlanning;
using BeasBusiness.Models.WorkOrder.WorkOrderPlanningLink;
using BeasBusiness.Services.Repositories.Entities;

using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

using System.Globalization;
using System.Linq.Expressions;

namespace BeasBusiness.Services.Implementations.Entities.WorkOrders
{
    public partial class WorkOrdersService : IWorkOrdersRepository
    {
        public async Task<WorkOrderTreeSearchResult> SearchTreeAsync(WorkOrderTreeSearchRequest request, CancellationToken ct = default)
        {
            IQueryable<WorkOrderDB> orders = BuildTreeSearchQuery(request);

            int totalCount = await orders.CountAsync(ct);

            // Count and page run as two queries on the same filter. Order is newest DocEntry
            // first; a negative Skip becomes 0 and Top is held to 1..500, so Top 0 still returns
            // one row.
            List<WorkOrderTreeRowDto> rows = await ProjectTreeRows(
                    orders
                        .OrderByDescending(w => w.DocEntry)
                        .Skip(Math.Max(request.Skip, 0))
                        .Take(Math.Clamp(request.Top, 1, 500)))
                .ToListAsync(ct);

            return new WorkOrderTreeSearchResult
            {
                TotalCount = totalCount,
                Rows = rows
            };
        }

        internal IQueryable<WorkOrderDB> BuildTreeSearchQuery(WorkOrderTreeSearchRequest request)
        {
            IQueryable<WorkOrderDB> orders = beasContext.WorkOrders.AsNoTracking();

            if (request.Closed == false)
            {
                // Open view keeps orders that are not closed and not hidden (a null Unvisible
                // counts as visible), plus any order with FlagError 1 whatever its closed or
                // hidden state. A null Closed filter applies no status filter.
                orders = orders.Where(w => (w.Closed == false && (w.Unvisible ?? 0) != 1) || w.FlagError == 1);
            }
            else if (request.Closed == true)
            {
                orders = orders.Where(w => w.Closed == true);
            }

            string? search = Normalize(request.SearchTerm);
            if (search != null)
            {
                // A numeric term also matches DocEntry exactly; a non-numeric term leaves
                // searchNumber null, so only the text columns can match.
                int? searchNumber = int.TryParse(search, out int parsedNumber)
                    ? parsedNumber
                    : null;

                // Separate locals let each Contains take its own query parameter.
                string salesOrderSearch = search;
                string itemSearch = search;
                string customerSearch = search;

                orders = orders.Where(w =>
                    w.DocEntry == searchNumber ||
                    (w.SalesOrder != null && w.SalesOrder.Contains(salesOrderSearch)) ||
                    (w.Item != null && w.Item.Contains(itemSearch)) ||
                    (w.CustomerName != null && w.CustomerName.Contains(customerSearch)));
            }

            List<int>? docEntries = request.DocEntries;
            // An empty DocEntries list means no restriction, not "match nothing".
            if (docEntries != null && docEntries.Count > 0)
            {
                orders = orders.Where(w => docEntries.Contains(w.DocEntry));
            }

            return orders;
        }

        internal IQueryable<WorkOrderTreeRowDto> ProjectTreeRows(IQueryable<WorkOrderDB> orders)
        {
            IQueryable<ItemDB> items = beasContext.Items.AsNoTracking();

            return orders.Select(w => new WorkOrderTreeRowDto
            {
                DocEntry = w.DocEntry,
                Closed = w.Closed,
                Locked = w.Locked,
                FlagError = w.FlagError == 1,
                ApsStatus = (w.ApsStatus ?? 0) != 0,
                PicturBitmap = w.PicturBitmap,
                SalesOrder = w.SalesOrder,
                OrderDate = w.OrderDate,
                Project = w.Project,
                CustomerId = w.CustomerId,
                CustomerName = w.CustomerName,
                Item = w.Item,
                ItemName = items.Where(i => i.ItemCode == w.Item).Select(i => i.ItemName).FirstOrDefault(),
                Type = w.Type,
                StartDate = w.StartDate,
                EndDate = w.EndDate,
                DeliveryDate = w.DeliveryDate
            });
        }

        private static string? Normalize(string? value)
        {
            return string.IsNullOrWhiteSpace(value) ? null : value.Trim();
        }

        public async Task<WorkOrderNextNumberDto> GetNextDocumentNumberAsync(CancellationToken ct = default)
        {
            // The nullable cast makes Max return null on an empty table instead of throwing, so
            // highestInUse is 0 there.
            int highestInUse = await beasContext.WorkOrders
                .AsNoTracking()
                .Select(w => (int?)w.DocEntry)
                .MaxAsync(ct) ?? 0;

            int setupValue = await ReadNumberSetupAsync(ct);

            return new WorkOrderNextNumberDto
            {
                HighestInUse = highestInUse,
                Current = setupValue,
                Suggested = Math.Max(highestInUse + 1, setupValue)
            };
        }

        public async Task<WorkOrderNextNumberDto> SetNextDocumentNumberAsync(int number, CancellationToken ct = default)
        {
            if (number <= 0)
                throw new ArgumentException("The next document number must be greater than zero.", nameof(number));

            // Matches the key after trim and lower-casing and only the row with a blank user, so a
            // stored key with other casing or padding is updated rather than duplicated.
            BeasSysSetupDB? setup = await beasContext.BeasSysSetup
                .FirstOrDefaultAsync(x => x.VariableId.Trim().ToLower() == WorkOrderNumberSetupKey && x.User.Trim() == "", ct);

            if (setup == null)
            {
                beasContext.BeasSysSetup.Add(new BeasSysSetupDB
                {
                    User = "",
                    VariableId = WorkOrderNumberSetupKey,
                    Value = number.ToString(CultureInfo.InvariantCulture)
                });
            }
            else
            {
                setup.Value = number.ToString(CultureInfo.InvariantCulture);
            }

            await beasContext.SaveChangesAsync(ct);
            logger.LogInformation("Next work order document number set to {Number}.", number);

            // Reads back through the same path as Get, so the result reflects the stored setup and
            // any higher number in use.
            return await GetNextDocumentNumberAsync(ct);
        }

        public async Task RemovePlanForBlockedOrderAsync(int docEntry, CancellationToken ct = default)
        {
            // Each delete runs straight against the database and skips the change tracker and
            // SaveChanges; the three are separate statements, so a failure partway leaves earlier
            // deletes in place. No order row is changed.
            await beasContext.ResourceAllocations
                .Where(r => r.DocEntry == docEntry)
                .ExecuteDeleteAsync(ct);

            await beasContext.WorkOrderPlannings
                .Where(p => p.DocEntry == docEntry)
                .ExecuteDeleteAsync(ct);

            await beasContext.WorkOrderPlanningLinks
                .Where(l => l.DocEntry == docEntry)
                .ExecuteDeleteAsync(ct);

            logger.LogInformation(
                "Work order {DocEntry} blocked: time reservations and planning rows deleted, schedule left as is.",
                docEntry);
        }

        private async Task<int> ReadNumberSetupAsync(CancellationToken ct)
        {
            string? raw = await beasContext.BeasSysSetup
                .AsNoTracking()
                .Where(x => x.VariableId.Trim().ToLower() == WorkOrderNumberSetupKey && x.User.Trim() == "")
                .Select(x => x.Value)
                .FirstOrDefaultAsync(ct);

            // A missing, blank or non-integer setup value reads as 0, which lets the highest
            // number in use decide the suggestion.
            return int.TryParse(raw?.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int value)
                ? value
                : 0;
        }
    }
}
