/*
 * Exposes a price list's number, widened to int, and its required name.
 */
namespace BeasBusiness.Models.Item.PriceList
{
    public class PriceListDto
    {
        public int ListNum { get; set; }
        public required string ListName { get; set; }
    }
}
