/*
 * Projects a SAP user row into a list DTO, trimming code and name and turning nulls into empty
 * strings.
 */
using BeasBusiness.Models.SapUser;
using System;
using System.Linq.Expressions;

namespace BeasBusiness.Mappings.SapUser;

internal static class SapUserListMapper
{
    /// <summary>
    /// GroupCount is fixed at 0 here. IsSuperuser is true only for an exact "Y", so null, "N" or a
    /// lowercase "y" all yield false.
    /// </summary>
    public static readonly Expression<Func<SapUserDB, SapUserListDto>> FromDbToDto =
        db => new SapUserListDto
        {
            UserId = db.UserId,
            UserCode = (db.UserCode ?? "").Trim(),
            UserName = (db.UserName ?? "").Trim(),
            IsSuperuser = db.Superuser == "Y",
            GroupCount = 0
        };
}
