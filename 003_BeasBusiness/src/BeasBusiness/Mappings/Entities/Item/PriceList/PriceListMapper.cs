using System.Linq.Expressions;
using BeasBusiness.Models.Item.PriceList;

namespace BeasBusiness.Mappings.Entities.Item.PriceList;

// Statyczna klasa z metodami Mappingu dla klasy PriceListMapper
internal static class PriceListMapper
{
    // Mapowanie obiektu PriceListDB na PriceListDto
    public static readonly Expression<Func<PriceListDB, PriceListDto>> FromDbToDto =
        (db) => new PriceListDto
        {
            ListNum = db.ListNum,
            ListName = db.ListName.Trim()
        };
}
