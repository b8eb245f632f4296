namespace BeasBusiness.Models.Personnel
{
    /// <summary>
    /// Pairs a required code with an optional name and holds nothing else.
    /// </summary>
    public class PersonnelUserLookupDto
    {
        public required string Code { get; set; }

        public string? Name { get; set; }
    }
}
