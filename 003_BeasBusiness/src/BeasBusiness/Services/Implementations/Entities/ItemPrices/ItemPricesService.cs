using BeasBusiness.Data;
using BeasBusiness.Models.ItemPrice;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.ItemPrices
{
    /// <summary>
    /// Special prices (OSPP) with their period lines (SPP1) and quantity breaks (SPP2).
    /// </summary>
    public class ItemPricesService : IItemPricesRepository
    {
        private readonly BeasDbContext beasContext;

        public ItemPricesService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }

        /// <summary>
        /// One row per special price, per period line and per quantity break. A header without
        /// period lines gives one row with LineNum 0 and the header's validity dates; a period line
        /// without breaks gives QuantityLineNum 0 and null quantity fields.
        /// </summary>
        public IQueryable<ItemPriceDto> Get() =>
            from h in beasContext.ItemSpecialPrices.AsNoTracking()
            join bp in beasContext.BusinessPartners.AsNoTracking() on h.CardCode equals bp.CardCode into partners
            from bp in partners.DefaultIfEmpty()
            join p in beasContext.ItemSpecialPricePeriods.AsNoTracking()
                on new { h.CardCode, h.ItemCode } equals new { p.CardCode, p.ItemCode } into periods
            from p in periods.DefaultIfEmpty()
            join q in beasContext.ItemSpecialPriceQuantities.AsNoTracking()
                on new { p.CardCode, p.ItemCode, LineNum = p.LineNum } equals new { q.CardCode, q.ItemCode, LineNum = q.SPP1LineNum } into breaks
            from q in breaks.DefaultIfEmpty()
            select new ItemPriceDto
            {
                ItemCode = h.ItemCode,
                CardCode = h.CardCode,
                CardName = bp != null ? bp.CardName : null,
                LineNum = p != null ? p.LineNum : (short)0,
                Price = h.Price,
                Currency = h.Currency,
                Discount = h.Discount,
                FromDate = p != null ? p.FromDate : h.ValidFrom,
                ToDate = p != null ? p.ToDate : h.ValidTo,
                PeriodPrice = p != null ? p.Price : null,
                PeriodCurrency = p != null ? p.Currency : null,
                QuantityLineNum = q != null ? q.SPP2LineNum : (short)0,
                QuantityAmount = q != null ? q.Amount : null,
                QuantityPrice = q != null ? q.Price : null,
                QuantityCurrency = q != null ? q.Currency : null,
                QuantityDiscount = q != null ? q.Discount : null
            };
    }
}
