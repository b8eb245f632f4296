/*
 * Client shape of a user override; Level starts as Read's code, "R".
 */
namespace BeasBusiness.Models.Permission
{
    public class UserPermissionDto
    {
        public short UserId { get; set; }
        public string PermissionCode { get; set; } = string.Empty;
        public string Level { get; set; } = AccessLevel.Read.ToCode();
    }
}
