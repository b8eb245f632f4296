/*
 * Carries one item price list entry with list names added, using int for list numbers and a bool
 * Overwritten in place of the stored one-character flag.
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
    public int? BasePriceListNum { get; set; }
    public string? BasePriceListName { get; set; }
    public decimal? Factor { get; set; }
}
