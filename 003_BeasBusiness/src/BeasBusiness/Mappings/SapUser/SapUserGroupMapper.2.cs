/*
 * Projects user group rows into DTOs, turning a null group name into an empty string and trimming
 * surrounding whitespace.
 */
using System.Linq.Expressions;
using BeasBusiness.Models.SapUser;


namespace BeasBusiness.Mappings.SapUser;

internal static class SapUserGroupMapper
{
    public static readonly Expression<Func<SapUserGroupDB, SapUserGroupDto>> FromDbToDto = db => new SapUserGroupDto
    {
        GroupId = db.GroupId,
        GroupName = (db.GroupName ?? "").Trim()
    };
}
