/*
 * Currency returned to callers: a required Code, and Locked as a nullable bool.
 */
namespace BeasBusiness.Models.Item.Currency;

public class CurrencyDto
{
    public required string Code { get; set; }

    public string? Name { get; set; }

    public string? IsoCode { get; set; }

    public bool? Locked { get; set; }
}
