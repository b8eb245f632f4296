/*
 * Holds surcharge working values: a ten-slot Values array and named totals for material, labour,
 * production, cost of sales, net, gross and sales price with their surcharges. All start at zero,
 * and Values cannot be replaced, only its elements written.
 */
namespace BeasBusiness.Others.PostCalculation.Engine;

internal sealed class GalsalorSurcharge
{
    public decimal[] Values { get; } = new decimal[10];
    public decimal MaterialCost { get; set; }
    public decimal LabourCost { get; set; }
    public decimal ProductionSurcharge { get; set; }
    public decimal ProductionCost { get; set; }
    public decimal CostOfSales { get; set; }
    public decimal CostOfSalesSurcharge { get; set; }
    public decimal Net { get; set; }
    public decimal NetSurcharge { get; set; }
    public decimal Gross { get; set; }
    public decimal GrossSurcharge { get; set; }
    public decimal MaterialSurcharge { get; set; }
    public decimal LabourSurcharge { get; set; }
    public decimal SalesPrice { get; set; }
    public decimal SalesPriceBase { get; set; }
    public decimal LastSum { get; set; }
}
