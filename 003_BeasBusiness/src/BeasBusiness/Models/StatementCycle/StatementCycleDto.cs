/*
 * Copies every StatementCycleDB property with the same name and type, with Code required. It drops
 * the [StringLength] and [Precision] limits, so nothing in this type stops a Code over 20
 * characters or a cost with more than 6 decimal places.
 */
namespace BeasBusiness.Models.StatementCycle
{
    public class StatementCycleDto
    {
        public required string Code { get; set; }
        public string? Description { get; set; }
        /// <summary>
        /// Current stays a string here, whereas ShippingTypeDto and DayTemplateDto turn their flags
        /// into bools.
        /// </summary>
        public string? Current { get; set; }
        public DateTime? StatementMonth { get; set; }
        public decimal? CalculatedInterest { get; set; }
        public decimal? SpaceCost { get; set; }
        public decimal? EnergyCost { get; set; }
        public decimal? WaterCost { get; set; }
        public DateTime? FiscalYearStart { get; set; }
        public string? CostCenterGroupId { get; set; }
        public string? AutoDistributionKey { get; set; }
        public int? BranchId { get; set; }
        public string? AbsorptionCostDistribution { get; set; }
        public string? AccountCodeCC { get; set; }
        public string? AccountCodeCTA { get; set; }
        public string? AccountCodeScrap { get; set; }
        public int? WipInitMonth { get; set; }
        public DateTime? CreatedTimestamp { get; set; }
        public string? CreatedUser { get; set; }
        public DateTime? ModifiedTimestamp { get; set; }
        public string? ModifiedUser { get; set; }
    }
}
