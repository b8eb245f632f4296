/*
 * Projects user rows into list DTOs. Code and name are null-safe and trimmed, and superuser is
 * true only for the exact value "Y".
 */
using System.Linq.Expressions;
using BeasBusiness.Models.SapUser;


namespace BeasBusiness.Mappings.SapUser;

internal static class SapUserListMapper
{
    public static readonly Expression<Func<SapUserDB, SapUserListDto>> FromDbToDto = db => new SapUserListDto
    {
        UserId = db.UserId,
        UserCode = (db.UserCode ?? "").Trim(),
        UserName = (db.UserName ?? "").Trim(),
        IsSuperuser = db.Superuser == "Y",
        GroupCount = 0
    };
}
