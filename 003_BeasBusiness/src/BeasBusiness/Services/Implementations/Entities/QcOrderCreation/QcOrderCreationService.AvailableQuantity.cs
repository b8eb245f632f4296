/*
 * Computes how much of an item is available in one warehouse for a quality-control order, using
 * read-only queries. It first reads the item's serial and batch flags. Untracked items return the
 * warehouse on-hand stock. Tracked items resolve the given number to its system number, then read
 * that number's warehouse quantity. Serial handling wins when both flags are set.
 */
using BeasBusiness.Models.BatchNumber;
using BeasBusiness.Models.Item;
using BeasBusiness.Models.Item.ItemWarehouse;
using BeasBusiness.Models.QcOrder.QcOrderCreation;
using BeasBusiness.Models.SerialNumber;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.QcOrderCreation
{
    public partial class QcOrderCreationService : IQcOrderCreationRepository
    {
        public async Task<QcOrderAvailableQuantityDto> GetAvailableQuantityAsync(string itemCode, string whsCode, string? distNumber)
        {
            // Trimming means surrounding spaces never cause a miss, and a null number becomes
            // empty.
            var item = itemCode.Trim();
            var warehouse = whsCode.Trim();
            var number = (distNumber ?? "").Trim();

            var itemInfo = await beasContext.Items
                .AsNoTracking()
                .Where(i => i.ItemCode == item)
                .Select(i => new { Serial = i.ManageSerialNumbers == Managed, Batch = i.ManageBatchNumbers == Managed })
                .FirstOrDefaultAsync();

            // Only an unknown item is an error; a missing warehouse row or number just shapes the
            // returned quantity.
            if (itemInfo == null)
                throw new EntityNotFoundException("ITEM", item);

            if (!itemInfo.Serial && !itemInfo.Batch)
            {
                var stock = await beasContext.ItemWarehouses
                    .AsNoTracking()
                    .Where(w => w.ItemCode == item && w.WhsCode == warehouse)
                    .Select(w => w.OnHand)
                    .FirstOrDefaultAsync();

                // A missing warehouse row or a null OnHand both give 0.
                return new QcOrderAvailableQuantityDto { Quantity = stock ?? 0m };
            }

            // A tracked item can't be counted without a number, so a blank one gives 0.
            if (number == "")
                return new QcOrderAvailableQuantityDto { Quantity = 0m };

            // Uppercasing both sides makes the match case-insensitive: " ab12 " becomes "AB12" and
            // matches a stored "Ab12". Rows with a null number map to empty and never match, since
            // blanks returned above.
            var upperNumber = number.ToUpper();

            int? sysNumber;

            if (itemInfo.Serial)
            {
                sysNumber = await beasContext.SerialNumbers
                    .AsNoTracking()
                    .Where(s => s.ItemCode == item && (s.DistNumber ?? "").ToUpper() == upperNumber)
                    .Select(s => s.SysNumber)
                    .FirstOrDefaultAsync();
            }
            else
            {
                sysNumber = await beasContext.BatchNumbers
                    .AsNoTracking()
                    .Where(b => b.ItemCode == item && (b.DistNumber ?? "").ToUpper() == upperNumber)
                    .Select(b => b.SysNumber)
                    .FirstOrDefaultAsync();
            }

            // An unresolved number gives a null quantity, distinct from 0.
            if (sysNumber == null)
                return new QcOrderAvailableQuantityDto { Quantity = null };

            decimal? qty;

            if (itemInfo.Serial)
            {
                qty = await beasContext.SerialNumberWarehouses
                    .AsNoTracking()
                    .Where(q => q.ItemCode == item
                             && q.SysNumber == sysNumber
                             && q.WhsCode == warehouse)
                    .Select(q => q.Quantity)
                    .FirstOrDefaultAsync();
            }
            else
            {
                qty = await beasContext.BatchNumberWarehouses
                    .AsNoTracking()
                    .Where(q => q.ItemCode == item
                             && q.SysNumber == sysNumber
                             && q.WhsCode == warehouse)
                    .Select(q => q.Quantity)
                    .FirstOrDefaultAsync();
            }

            // A resolved number with no row in this warehouse counts as 0.
            return new QcOrderAvailableQuantityDto { Quantity = qty ?? 0m };
        }
    }
}
