/*
 * Holds one account code, fixed at construction, with settable amounts and a Wip flag; every
 * amount starts at zero and is stored as assigned.
 */
namespace BeasBusiness.Others.PostCalculation.Engine;

internal sealed class GalsalorAccount
{
    public GalsalorAccount(string account) => Account = account;
    public string Account { get; }
    public decimal Amount { get; set; }
    public bool Wip { get; set; }
    public decimal AmountMarginal { get; set; }
    public decimal AmountFixed { get; set; }
    public decimal AmountFull { get; set; }
}
