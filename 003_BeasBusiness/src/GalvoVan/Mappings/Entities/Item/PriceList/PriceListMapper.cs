/*
 * Maps a price-list database row to its DTO as an expression tree, so a query can project it
 * directly.
 */
using BeasBusiness.Models.Item.PriceList;
using System.Linq.Expressions;

namespace BeasBusiness.Mappings.Entities.Item.PriceList
{
    internal static class PriceListMapper
    {
        public static readonly Expression<Func<PriceListDB, PriceListDto>> FromDbToDto = db => new PriceListDto
        {
            ListNum = (int)db.ListNum,
            ListName = db.ListName.Trim()
        };
    }
}
