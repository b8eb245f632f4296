/*
 * Projects a price-list database row into its DTO as an expression tree, so it can be inspected or
 * used inside query projections as well as compiled.
 */
using BeasBusiness.Models.Item.ItemPriceList;
using System.Linq.Expressions;

namespace BeasBusiness.Mappings.Entities.Item.ItemPriceList;

internal static class ItemPriceListMapper
{
    /// <summary>
    /// Both list names are trimmed, and are null when the related list is missing. Overwritten is
    /// true only for exactly "Y", so "y", "N" or null give false.
    /// </summary>
    public static readonly Expression<Func<ItemPriceListDB, ItemPriceListDto>> FromDbToDto =
        db => new ItemPriceListDto
        {
            ItemCode = db.ItemCode,
            PriceListNum = db.PriceListNum,
            PriceListName = db.PriceList != null ? db.PriceList.ListName.Trim() : null,
            Price = db.Price,
            Currency = db.Currency,
            Overwritten = db.Overwritten == "Y",
            BasePriceListNum = db.BasePriceListNum,
            BasePriceListName = db.BasePriceList != null ? db.BasePriceList.ListName.Trim() : null,
            Factor = db.Factor
        };
}
