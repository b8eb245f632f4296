/*
 * Client shape of a catalog entry with PermissionDB's fields. Strings default to empty and both
 * flags to false, unlike PermissionDB's true defaults.
 */
namespace BeasBusiness.Models.Permission
{
    public class PermissionDto
    {
        public string Code { get; set; } = string.Empty;
        public string Resource { get; set; } = string.Empty;
        public string Category { get; set; } = string.Empty;
        public string? Description { get; set; }
        public string Module { get; set; } = string.Empty;
        public bool SupportsFullControl { get; set; }
        public bool IsSystem { get; set; }
    }
}
