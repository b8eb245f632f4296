/*
 * Projects a SAP user group row into its DTO as a LINQ expression tree, trimming the name and
 * turning a null name into an empty string.
 */
using BeasBusiness.Models.SapUser;
using System;
using System.Linq.Expressions;

namespace BeasBusiness.Mappings.SapUser;

internal static class SapUserGroupMapper
{
    public static readonly Expression<Func<SapUserGroupDB, SapUserGroupDto>> FromDbToDto =
        db => new SapUserGroupDto
        {
            GroupId = db.GroupId,
            GroupName = (db.GroupName ?? "").Trim()
        };
}
