using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.PurchaseRequest
{
    /// <summary>
    /// Purchase request create contract: every updatable request value, plus the item code.
    /// </summary>
    public class PurchaseRequestCreateDto : PurchaseRequestUpdateDto
    {
        /// <summary>Item number (<c>ItemCode</c>). Max 50 characters.</summary>
        [StringLength(50)]
        public string? ItemCode { get; set; }
    }
}
