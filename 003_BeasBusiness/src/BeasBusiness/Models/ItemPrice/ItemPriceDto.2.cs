/*
 * Flattened price row for one item and business partner, holding base price fields plus one period
 * price (LineNum) and one quantity break (QuantityLineNum, Quantity-prefixed fields). Several
 * periods or breaks for the same pair therefore take several rows that share ItemCode and
 * CardCode.
 */
namespace BeasBusiness.Models.ItemPrice;

public class ItemPriceDto
{
    public required string ItemCode { get; set; }

    public required string CardCode { get; set; }

    public string? CardName { get; set; }

    public short LineNum { get; set; }

    public decimal? Price { get; set; }

    public string? Currency { get; set; }

    public decimal? Discount { get; set; }

    public DateTime? FromDate { get; set; }

    public DateTime? ToDate { get; set; }

    public decimal? PeriodPrice { get; set; }

    public string? PeriodCurrency { get; set; }

    public short QuantityLineNum { get; set; }

    public decimal? QuantityAmount { get; set; }

    public decimal? QuantityPrice { get; set; }

    public string? QuantityCurrency { get; set; }

    public decimal? QuantityDiscount { get; set; }
}
