/*
 * Carries one item's price in one price list, with the list name flattened in and the overwritten
 * flag as a bool.
 */
namespace BeasBusiness.Models.Item.ItemPriceList;

public class ItemPriceListDto
{
    public required string ItemCode { get; set; }
    public int PriceListNum { get; set; }
    public string? PriceListName { get; set; }
    public decimal? Price { get; set; }
    public string? Currency { get; set; }
    public bool Overwritten { get; set; }
}
