/*
 * Carries one scrap row of a time receipt. Quantity is non-nullable here, unlike on
 * TimeReceiptScrapDB, so it defaults to 0.
 */
namespace BeasBusiness.Models.TimeReceipt;

public class TimeReceiptScrapDto
{
    public int SystemNumber {get; set;}
    public required string ScrapId {get; set;}
    public decimal Quantity {get; set;}
    public decimal? ScrapPercent {get; set;}
    public string? ScrapReason {get; set;}
    public string? UDF1 {get; set;}
    public string? UDF2 {get; set;}
    public string? UDF3 {get; set;}
    public string? UDF4 {get; set;}
}
