/*
 * Read-only queries over the SAP user, group and user-group membership tables, all through one
 * injected BeasDbContext. Get builds the shared user projection, and the lookups by id and by code
 * filter it and run it. The other methods return the active-user lookup, the groups and the
 * memberships. Every query disables change tracking. Methods returning IQueryable run nothing
 * until the caller enumerates them, so the context must still be alive at that point.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.SapUser;
using BeasBusiness.Models.SapUser;
using BeasBusiness.Services.Repositories.System;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.System.SapUsers
{
    public class SapUsersService : ISapUsersRepository
    {
        private readonly BeasDbContext beasContext;

        public SapUsersService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }

        // ================================
        // LISTA COMPLETA DE USUARIOS
        // ================================
        public IQueryable<SapUserListDto> Get()
        {
            // Null code and name columns become empty strings before trimming. IsSuperuser is true
            // only for exactly "Y", so null or any other value gives false. GroupCount is a
            // correlated count of all membership rows for the user, whether or not the group still
            // exists.
            return beasContext.SapUsers
                .AsNoTracking()
                .Select(u => new SapUserListDto
                {
                    UserId = u.UserId,
                    UserCode = (u.UserCode ?? "").Trim(),
                    UserName = (u.UserName ?? "").Trim(),

                    IsSuperuser = u.Superuser == "Y",

                    GroupCount = beasContext.SapUserGroupMemberships
                        .Count(m => m.UserId == u.UserId)
                });
        }

        // ================================
        // SOLO USUARIOS ACTIVOS (LOOKUP)
        // ================================
        public IQueryable<SapUserLookupDto> GetActiveUsersLookup()
        {
            // Only rows whose Locked value is exactly "N" pass, so a null Locked excludes the
            // user. Rows with Groups equal to 99 are dropped as well. Sorting is on the raw,
            // untrimmed UserName.
            return beasContext.SapUsers
                .AsNoTracking()
                .Where(u => u.Locked == "N"
                         && u.Groups != 99)
                .OrderBy(u => u.UserName)
                .Select(u => new SapUserLookupDto
                {
                    UserCode = (u.UserCode ?? "").Trim(),
                    UserName = (u.UserName ?? "").Trim()
                });
        }

        // ================================
        // GRUPOS DISPONIBLES
        // ================================
        public IQueryable<SapUserGroupDto> GetGroups()
        {
            // The mapper defines the DTO shape, and the query stays composable for the caller.
            return beasContext.SapUserGroups
                .AsNoTracking()
                .Select(SapUserGroupMapper.FromDbToDto);
        }

        /// <summary>
        /// Obtiene un usuario por su identificador único (UserId).
        /// </summary>
        public async Task<SapUserListDto> GetByUserIdAsync(short userId, CancellationToken ct = default)
        {
            // This returns null when no user matches.
            return await Get()
                .FirstOrDefaultAsync(u => u.UserId == userId, ct);
        }

        /// <summary>
        /// Obtiene un usuario por su código de login (UserCode).
        /// </summary>
        public async Task<SapUserListDto> GetByUserCodeAsync(string userCode, CancellationToken ct = default)
        {
            // The match runs against the trimmed, null-safe code from Get, not the raw column.
            // With no OrderBy, duplicate codes yield an arbitrary one.
            return await Get()
                .FirstOrDefaultAsync(u => u.UserCode == userCode, ct);
        }

        public async Task<List<SapUserGroupDto>> GetMembershipsAsync(short userId, CancellationToken ct = default)
        {
            // The inner join drops memberships whose GroupId has no group row, so this list can be
            // shorter than GroupCount from Get. An unknown user gives an empty list.
            return await beasContext.SapUserGroupMemberships.AsNoTracking()
                .Join(beasContext.SapUserGroups.AsNoTracking(),
                      m => m.GroupId,
                      g => g.GroupId,
                      (m, g) => new { m, g })
                .Where(x => x.m.UserId == userId)
                .Select(x => new SapUserGroupDto
                {
                    GroupId = x.g.GroupId,
                    GroupName = (x.g.GroupName ?? "").Trim()
                })
                .ToListAsync(ct);
        }

        /// <summary>
        /// Catálogo de todas las membresías (usuario-grupo) para mapping en memoria.
        /// </summary>
        public async Task<List<SapUserMembershipDto>> GetAllMembershipsAsync(CancellationToken ct = default)
        {
            // This loads every membership joined to its group in one round trip, with the same
            // inner-join filtering, for grouping in memory.
            return await beasContext.SapUserGroupMemberships.AsNoTracking()
                .Join(beasContext.SapUserGroups.AsNoTracking(),
                      m => m.GroupId,
                      g => g.GroupId,
                      (m, g) => new SapUserMembershipDto
                      {
                          UserId = m.UserId,
                          GroupId = g.GroupId,
                          GroupName = (g.GroupName ?? "").Trim()
                      })
                .ToListAsync(ct);
        }
    }
}
