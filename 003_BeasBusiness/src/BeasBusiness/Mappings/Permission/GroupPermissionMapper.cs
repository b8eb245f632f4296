/*
 * Maps group permission rows to DTOs and back with the same cleanup both ways: code and level are
 * trimmed, a null code becomes empty and a null level becomes "R".
 */
using BeasBusiness.Models.Permission;
using System;
using System.Linq.Expressions;

namespace BeasBusiness.Mappings.Permission;

internal static class GroupPermissionMapper
{
    /// <summary>
    /// As an expression tree, it can be passed to a LINQ Select for a query provider to translate.
    /// </summary>
    public static readonly Expression<Func<GroupPermissionDB, GroupPermissionDto>> FromDbToDto =
        db => new GroupPermissionDto
        {
            GroupId = db.GroupId,
            PermissionCode = (db.PermissionCode ?? "").Trim(),
            Level = (db.Level ?? "R").Trim()
        };

    public static GroupPermissionDB FromDtoToDb(GroupPermissionDto dto) => new()
    {
        GroupId = dto.GroupId,
        PermissionCode = (dto.PermissionCode ?? "").Trim(),
        Level = (dto.Level ?? "R").Trim()
    };
}
