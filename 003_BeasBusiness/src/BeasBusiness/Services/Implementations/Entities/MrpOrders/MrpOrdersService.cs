/*
 * Builds a read-only query of MRP orders whose status is null or zero, each joined to its item by
 * item code to pick up the inventory unit of measure. The query is returned unexecuted, so callers
 * can compose filters or paging onto it before it reaches the database.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.MrpOrder;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.MrpOrders
{
    public class MrpOrdersService : IMrpOrdersRepository
    {
        private readonly BeasDbContext beasContext;

        public MrpOrdersService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }

        public IQueryable<MrpOrderDto> Get()
        {
            var mrpOrders = beasContext.MrpOrders
                .AsNoTracking()
                .Where(o => o.Status == null || o.Status == 0);

            // GroupJoin followed by SelectMany over DefaultIfEmpty forms a left outer join. Orders
            // with no matching item are kept with a null Uom, and an order appears once per
            // matching item.
            var orders = mrpOrders
                .GroupJoin(
                    beasContext.Items,
                    o => o.ItemCode,
                    oitm => oitm.ItemCode,
                    (o, itemJoin) => new
                    {
                        o,
                        itemJoin
                    });

            // Typ "B" maps to PURCHASE, and any other value, null included, maps to PRODUCTION.
            // Confirmed is true only for 1, and a null ItemCode becomes "".
            return orders
                .SelectMany(
                    itm => itm.itemJoin.DefaultIfEmpty(),
                    (orders, item) =>
                        new MrpOrderDto
                        {
                            Id = orders.o.Id,
                            ItemCode = orders.o.ItemCode ?? "",
                            OrderType = orders.o.Typ == "B" ? "PURCHASE" : "PRODUCTION",
                            Typ = orders.o.Typ,
                            Confirmed = orders.o.Confirmed == 1,
                            CardCode = orders.o.CardCode,
                            Quantity = orders.o.Quantity,
                            Price = orders.o.Price,
                            Currency = orders.o.Currency,
                            Uom = item != null ? item.InventoryUoMCode : null,
                            WhsCode = orders.o.WhsCode,
                            DeliveryDate = orders.o.DeliveryDate,
                            BaseDocNum = orders.o.BaseDocNum,
                            BaseLine = orders.o.BaseLine,
                            Info = orders.o.Info,
                            Project = orders.o.Project,
                            Version = orders.o.Version
                        }
                );
        }
    }
}
