/*
 * Holds a personnel group code with its description and checks both, reporting every failed rule
 * at once.
 */
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.PersonnelGroup
{
    internal class PersonnelGroupDomain
    {
        public required string PersonnelGroup { get; set; }
        public string? Description { get; set; }

        public void Validate()
        {
            var errors = new List<string>();

            if (string.IsNullOrWhiteSpace(PersonnelGroup))
            {
                errors.Add("Personnel group is required.");
            }

            if (PersonnelGroup?.Length > 20)
            {
                errors.Add("Personnel group must not exceed 20 characters.");
            }

            if (Description?.Length > 100)
            {
                errors.Add("Description must not exceed 100 characters.");
            }

            // Messages are joined with spaces into one ValidationException, e.g. a 25-character
            // group with a 120-character description yields both length messages together.
            if (errors.Count > 0)
            {
                throw new ValidationException(string.Join(" ", errors));
            }
        }
    }
}
