/*
 * Projects a user's home configuration row into a DTO within the query. The user code is trimmed,
 * and a null JSON value becomes an empty string.
 */
using BeasBusiness.Models.UserHomeConfig;
using System.Linq.Expressions;

namespace BeasBusiness.Mappings.Entities.UserHomeConfig;

internal static class UserHomeConfigMapper
{
    public static readonly Expression<Func<UserHomeConfigDB, UserHomeConfigDto>> FromDbToDto =
        db => new UserHomeConfigDto
        {
            UserCode = db.UserCode.Trim(),
            ConfigJson = db.ConfigJson ?? "",
            Version = db.Version,
            ModifiedAt = db.ModifiedAt
        };
}
