/*
 * Converts permission rows and user-permission assignments to DTOs, trimming text and turning most
 * nulls into empty strings. The permission projection exists both as a query expression and as a
 * compiled delegate for rows already in memory; assignments also map back from DTO to row.
 */
using BeasBusiness.Models.Permission;
using System;
using System.Linq.Expressions;

namespace BeasBusiness.Mappings.Permission
{
    /// <summary>
    /// Mapper статический.
    /// </summary>
    internal static class PermissionMapper
    {
        /// <summary>
        /// Expression для проекции (можно использовать в Select).
        /// </summary>
        public static readonly Expression<Func<PermissionDB, PermissionDto>> FromDbToDto = db => new PermissionDto
        {
            Code = (db.Code ?? string.Empty).Trim(),
            Resource = (db.Resource ?? string.Empty).Trim(),
            Category = (db.Category ?? string.Empty).Trim(),
            Description = db.Description == null ? null : db.Description.Trim(),
            Module = (db.Module ?? string.Empty).Trim(),
            SupportsFullControl = db.SupportsFullControl,
            IsSystem = db.IsSystem
        };

        /// <summary>
        /// Compiled делегат.
        /// </summary>
        public static readonly Func<PermissionDB, PermissionDto> ToDto = FromDbToDto.Compile();
    }

    /// <summary>
    /// Both directions apply the same trimming and defaults, so a row written from a DTO reads back
    /// unchanged.
    /// </summary>
    internal static class UserPermissionMapper
    {
        public static readonly Expression<Func<UserPermissionDB, UserPermissionDto>> FromDbToDto = db => new UserPermissionDto
        {
            UserId = db.UserId,
            PermissionCode = (db.PermissionCode ?? string.Empty).Trim(),
            Level = (db.Level ?? "R").Trim()
        };

        /// <summary>
        /// A level left null on the DTO is stored as "R", so a null dto fails on its first property
        /// access.
        /// </summary>
        public static UserPermissionDB FromDtoToDb(UserPermissionDto dto)
        {
            return new UserPermissionDB
            {
                UserId = dto.UserId,
                PermissionCode = (dto.PermissionCode ?? string.Empty).Trim(),
                Level = (dto.Level ?? "R").Trim()
            };
        }
    }
}
