/*
 * Holds a default transit time and a minimum transit time.
 */
namespace BeasBusiness.Models.Resource.TransitTime
{
    public class TransitTimeDefaultDto
    {
        public decimal DefaultTransitTime { get; set; }
        public decimal MinimumTransitTime { get; set; }
    }
}
