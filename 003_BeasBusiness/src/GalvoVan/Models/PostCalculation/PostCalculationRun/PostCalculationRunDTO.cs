/*
 * Flat shape of one run record, where required forces callers to set both key parts in the object
 * initializer.
 */
namespace BeasBusiness.Models.PostCalculation.PostCalculationRun
{
    public class PostCalculationRunDto
    {
        public required int CalcHeaderId { get; set; }
        public required int CalcNrId { get; set; }
        public DateTime? CalcDate { get; set; }
        public string? Info { get; set; }

        public DateTime? CreatedTimestamp { get; set; }
        public string? CreatedUser { get; set; }
        public DateTime? ModifiedTimestamp { get; set; }
        public string? ModifiedUser { get; set; }
    }
}
