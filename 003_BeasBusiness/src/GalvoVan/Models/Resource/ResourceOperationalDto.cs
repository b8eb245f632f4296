/*
 * Reports a resource code with who registered it, a logged-in-since time, a reservation amount and
 * an overload flag.
 */
namespace BeasBusiness.Models.Resource
{
    public class ResourceOperationalDto
    {
        public required string Code { get; set; }

        public string? RegisteredBy { get; set; }

        public DateTime? LoggedInSince { get; set; }

        public decimal? Reservation { get; set; }

        public bool IsOverloaded { get; set; }
    }
}
