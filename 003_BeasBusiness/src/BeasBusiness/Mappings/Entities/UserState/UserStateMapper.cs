/*
 * Projects per-user state rows, keyed by user code and state key, into DTOs within the query. Both
 * keys are trimmed, and null JSON becomes an empty string.
 */
using BeasBusiness.Models.UserState;
using System.Linq.Expressions;

namespace BeasBusiness.Mappings.Entities.UserState;

internal static class UserStateMapper
{
    public static readonly Expression<Func<UserStateDB, UserStateDto>> FromDbToDto =
        db => new UserStateDto
        {
            UserCode = db.UserCode.Trim(),
            StateKey = db.StateKey.Trim(),
            ValueJson = db.ValueJson ?? "",
            Version = db.Version,
            ModifiedAt = db.ModifiedAt
        };

}
