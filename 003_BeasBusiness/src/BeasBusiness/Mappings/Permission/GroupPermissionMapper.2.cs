/*
 * Converts group permission rows to DTOs and back, normalizing both directions the same way: a
 * null permission code becomes empty, a null level becomes "R", and both are trimmed.
 */
using System.Linq.Expressions;
using BeasBusiness.Models.Permission;


namespace BeasBusiness.Mappings.Permission;

internal static class GroupPermissionMapper
{
    /// <summary>
    /// This is an expression tree rather than a compiled delegate, so it can be passed to a query's
    /// Select and translated by the LINQ provider.
    /// </summary>
    public static readonly Expression<Func<GroupPermissionDB, GroupPermissionDto>> FromDbToDto = db => new GroupPermissionDto
    {
        GroupId = db.GroupId,
        PermissionCode = (db.PermissionCode ?? "").Trim(),
        Level = (db.Level ?? "R").Trim()
    };

    /// <summary>
    /// Applies the same defaults as the projection, so a DTO with Level null is stored as "R".
    /// </summary>
    public static GroupPermissionDB FromDtoToDb(GroupPermissionDto dto)
    {
        return new GroupPermissionDB
        {
            GroupId = dto.GroupId,
            PermissionCode = (dto.PermissionCode ?? "").Trim(),
            Level = (dto.Level ?? "R").Trim()
        };
    }
}
