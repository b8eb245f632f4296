/*
 * One page of material lines with counts and a summary; IsLastPage is true once Page × PageSize
 * reaches TotalCount, e.g. page 3 of 50 with 150 rows.
 */
namespace BeasBusiness.Models.MaterialRequirement
{
    public class MaterialRequirementResult
    {
        public List<MaterialRequirementLineDto> Results { get; set; } = new();
        public int TotalCount { get; set; }
        public int Page { get; set; }
        public int PageSize { get; set; }
        public bool IsLastPage => Page * PageSize >= TotalCount;

        public MaterialRequirementSummary Summary { get; set; } = new();
    }
}
