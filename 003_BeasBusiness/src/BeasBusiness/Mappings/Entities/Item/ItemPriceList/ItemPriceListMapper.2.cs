/*
 * Copies a database price-list row into its DTO, trimming the linked price-list name when one
 * exists and mapping Overwritten "Y" to true and any other value, null included, to false.
 */
using BeasBusiness.Models.Item.ItemPriceList;
using System.Linq.Expressions;

namespace BeasBusiness.Mappings.Entities.Item.ItemPriceList
{
    internal static class ItemPriceListMapper
    {
        /// <summary>
        /// As an expression tree rather than a delegate, this can be handed to a queryable Select
        /// for translation or compiled for in-memory rows.
        /// </summary>
        public static readonly Expression<Func<ItemPriceListDB, ItemPriceListDto>> FromDbToDto =
            db => new ItemPriceListDto
            {
                ItemCode = db.ItemCode,
                PriceListNum = (int)db.PriceListNum,
                PriceListName = db.PriceList != null
                                ? db.PriceList.ListName.Trim()
                                : null,
                Price = db.Price,
                Currency = db.Currency,
                Overwritten = (db.Overwritten == "Y") ? true : false
            };
    }
}
