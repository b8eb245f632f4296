using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.Personnel {

    /// <summary>
    /// Domain validation behind the menu-group maintenance (BeasMenuGroupDB save).
    /// MenuID is the key; DescriptionID is the group's description.
    /// </summary>
    internal class MenuGroupDomain
    {
        public required string ProgramId { get; set; }
        public required string MenuId { get; set; }
        public string? DescriptionId { get; set; }

        /// <summary>Throws a <see cref="ValidationException"/> collecting all violated rules.</summary>
        public void Validate()
        {
            var errors = new List<string>();

            // Every rule runs before the throw, so a single exception lists all problems.
            if (string.IsNullOrWhiteSpace(ProgramId))
                errors.Add("Program is required.");
            // The length check is in an else branch, so a blank MenuId reports only "required",
            // never the length message as well.
            if (string.IsNullOrWhiteSpace(MenuId))
                errors.Add("Group is required.");
            else if (MenuId.Length > 20)
                errors.Add("Group must not exceed 20 characters.");
            if (DescriptionId != null && DescriptionId.Length > 255)
                errors.Add("Description must not exceed 255 characters.");

            if (errors.Count > 0)
                throw new ValidationException(string.Join(" ", errors));
        }
    }

    /// <summary>
    /// Transport shape for the per-program menu-group lookup. Id first.
    /// </summary>
    public class MenuGroupLookupDto
    {
        public required string ProgramId { get; set; }
        public required string MenuId { get; set; }
        public string? DescriptionId { get; set; }
    }
}
