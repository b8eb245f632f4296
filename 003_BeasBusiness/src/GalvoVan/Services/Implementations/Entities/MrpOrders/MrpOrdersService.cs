/*
 * Builds a read-only query of MRP orders whose Status is null or zero, each paired with its
 * matching item row if one exists, and shaped into MrpOrderDto. Get only composes the query. It
 * runs against the database when the caller enumerates it, so the injected context must still be
 * alive at that point.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.Item;
using BeasBusiness.Models.MrpOrder;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.MrpOrders
{
    public class MrpOrdersService : IMrpOrdersRepository
    {
        /// <summary>
        /// The context comes from the constructor and this class never disposes it, so its lifetime
        /// belongs to whoever supplies it.
        /// </summary>
        private readonly BeasDbContext beasContext;

        public MrpOrdersService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }

        public IQueryable<MrpOrderDto> Get()
        {
            // GroupJoin followed by SelectMany over DefaultIfEmpty forms a left outer join. An
            // order whose ItemCode has no match in Items still yields one row, with ItemName and
            // Uom left null. If several items share a code, the order appears once per match. Typ
            // "B" maps to PURCHASE and any other value, null included, maps to PRODUCTION. Only
            // Confirmed equal to 1 becomes true, and a null ItemCode becomes an empty string.
            var query = beasContext.MrpOrders
                .AsNoTracking()
                .Where(o => o.Status == null || o.Status == 0)
                .GroupJoin(
                    beasContext.Items,
                    o => o.ItemCode,
                    oitm => oitm.ItemCode,
                    (o, itemJoin) => new
                    {
                        o,
                        itemJoin
                    }
                )
                .SelectMany(
                    x => x.itemJoin.DefaultIfEmpty(),
                    (x, item) => new MrpOrderDto
                    {
                        Id = x.o.Id,
                        ItemCode = x.o.ItemCode ?? "",
                        ItemName = item != null ? item.ItemName : null,

                        OrderType = x.o.Typ == "B" ? "PURCHASE" : "PRODUCTION",
                        Typ = x.o.Typ,
                        Status = x.o.Status,
                        Confirmed = x.o.Confirmed == 1,
                        CardCode = x.o.CardCode,

                        Quantity = x.o.Quantity,
                        Price = x.o.Price,
                        Currency = x.o.Currency,

                        Uom = item != null ? item.InventoryUoMCode : null,
                        WhsCode = x.o.WhsCode,
                        BinCode = x.o.BinCode,
                        ProductionLine = x.o.ProductionLine,

                        DeliveryDate = x.o.DeliveryDate,
                        BaseType = x.o.BaseType,
                        BaseDocEntry = x.o.BaseDocEntry,
                        BaseDocNum = x.o.BaseDocNum,
                        BaseLine = x.o.BaseLine,
                        BaseLine2 = x.o.BaseLine2,
                        Info = x.o.Info,
                        AdditionalText = x.o.AdditionalText,
                        Project = x.o.Project,
                        ProjectUid = x.o.ProjectUid,
                        ProfitCenter = x.o.ProfitCenter,
                        BlanketAgreementNo = x.o.BlanketAgreementNo,

                        ProductionType = x.o.ProductionType,
                        Version = x.o.Version,
                        DrawingNumber = x.o.DrawingNumber,
                        ShortVariant = x.o.ShortVariant,
                        Configuration = x.o.Configuration,

                        Udf1 = x.o.Udf1,
                        Udf2 = x.o.Udf2,
                        Udf3 = x.o.Udf3,
                        Udf4 = x.o.Udf4,

                        BranchId = x.o.BranchId,
                        BranchName = x.o.BranchName,
                        CreatedOn = x.o.CreatedOn,
                        CreatedBy = x.o.CreatedBy,

                        ModifiedOn = x.o.ModifiedOn,
                        ModifiedBy = x.o.ModifiedBy
                    }
                );

            // The query is returned unexecuted, so callers can add filters, sorting or paging that
            // get translated into the same SQL.
            return query;
        }
    }
}
