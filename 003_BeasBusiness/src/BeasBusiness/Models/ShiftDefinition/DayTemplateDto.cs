/*
 * Carries a day template with its four created and modified audit values. Unlike DayTemplateDomain
 * it has no validation, and Locked is a bool.
 */
namespace BeasBusiness.Models.ShiftDefinition
{
    public class DayTemplateDto
    {
        public required string TagmusterId { get; set; }
        public string? Bez { get; set; }
        public string? BitmapId { get; set; }
        public int? ColorId { get; set; }
        public bool Locked { get; set; }

        public DateTime? CreatedTimestamp { get; set; }
        public string? CreatedUser { get; set; }
        public DateTime? ModifiedTimestamp { get; set; }
        public string? ModifiedUser { get; set; }
    }
}
