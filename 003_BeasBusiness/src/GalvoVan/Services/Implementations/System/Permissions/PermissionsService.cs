/*
 * Maintains the permission catalog: system permissions declared by the injected registry are
 * synced into the Permissions table, and custom permissions are created, edited and deleted by
 * callers. EnsureRegistryEntriesAsync inserts or refreshes registry rows and, through
 * RetireRemovedSystemPermissionsAsync, stages removal of listed retired codes with their grants,
 * then saves everything in one audit-suppressed call. The create, update and delete paths refuse
 * to touch system rows, and NormalizeAndValidate and ValidateMetadata enforce code format and
 * field lengths. Deleting a custom permission also deletes its group and user grants in the same
 * save.
 */
using System.Text.RegularExpressions;
using BeasBusiness.Data;
using BeasBusiness.Mappings.Permission;
using BeasBusiness.Models.Permission;
using BeasBusiness.Others.Audit;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Others.Permissions;
using BeasBusiness.Services.Repositories.System.Permissions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace BeasBusiness.Services.Implementations.System.Permissions
{
    /// <summary>
    /// Permission catalog. SAP/system permissions are immutable and auto-registered from
    /// <see cref="IPermissionRegistry"/> at startup; custom permissions can be created,
    /// updated, and deleted at runtime.
    /// </summary>
    public class PermissionsService(BeasDbContext beasContext, IPermissionRegistry registry, ILogger<PermissionsService> logger) : IPermissionsRepository
    {
        /// <summary>
        /// A code is one lower-case letter or digit followed by up to 49 more of those or '.', '_',
        /// '-', so 1–50 characters in total. For example, "sales.orders-view" matches, while
        /// "Sales" and "-sales" do not.
        /// </summary>
        private static readonly Regex CodePattern = new("^[a-z0-9][a-z0-9._-]{0,49}$", RegexOptions.Compiled);

        /// <summary>
        /// Read-only projection with no change tracking, so callers can compose further filters
        /// into the database query.
        /// </summary>
        public IQueryable<PermissionDto> Get()
            => beasContext.Permissions.AsNoTracking().Select(PermissionMapper.FromDbToDto);

        // Insert rows for any SAP permission that doesn't yet exist plus refresh metadata
        // (Category/Description/Module/SupportsFullControl) drift. User codes are ignored —
        // they're managed through CRUD only.
        public async Task EnsureRegistryEntriesAsync(CancellationToken ct = default)
        {
            // All rows are loaded tracked, so the property edits below are saved without explicit
            // Update calls. ToDictionary throws if two stored rows share a code.
            Dictionary<string, PermissionDB> stored = (await beasContext.Permissions.ToListAsync(ct))
                .ToDictionary(p => p.Code, StringComparer.Ordinal);

            // Tracks whether anything was staged, so the database is only written when the stored
            // catalog actually differs from the registry.
            bool changed = false;
            foreach (PermissionInfo info in registry.GetAll())
            {
                if (stored.TryGetValue(info.Code, out PermissionDB? row))
                {
                    // A stored row whose code is now declared in the registry but is flagged as
                    // custom also counts as drift, and it is converted into a system row here.
                    if (!row.IsSystem || row.SupportsFullControl != info.SupportsFullControl
                        || row.Resource != info.Resource || row.Category != info.Category
                        || row.Module != info.Module || row.Description != info.Description)
                    {
                        row.Resource = info.Resource;
                        row.Category = info.Category;
                        row.Description = info.Description;
                        row.Module = info.Module;
                        row.SupportsFullControl = info.SupportsFullControl;
                        row.IsSystem = true;
                        changed = true;
                    }
                }
                else
                {
                    // A registry code with no stored row is added as a system row. It is not
                    // visible in `stored`, so the retirement pass below cannot select it.
                    beasContext.Permissions.Add(new PermissionDB
                    {
                        Code = info.Code,
                        Resource = info.Resource,
                        Category = info.Category,
                        Description = info.Description,
                        Module = info.Module,
                        SupportsFullControl = info.SupportsFullControl,
                        IsSystem = true
                    });
                    changed = true;
                }
            }

            // Retirement only stages removals against the same context. Its changes are committed
            // by the single SaveChangesAsync below, together with the inserts and updates.
            if (await RetireRemovedSystemPermissionsAsync(stored.Values, ct))
                changed = true;

            // System rows are code-owned — suppress auditing so startup writes never enter AuditLog
            if (changed)
                using (AuditInterceptor.Suppress())
                    await beasContext.SaveChangesAsync(ct);
        }

        // Prune system permissions that are no longer registered in code, together with their
        // group and user grants. Custom (non-system) rows are never touched. Only codes listed
        // here are retired, so an unrelated removal never deletes that permission's grants.
        private static readonly HashSet<string> RetiredSystemPermissionCodes = new(StringComparer.Ordinal)
        {
            "time-receipts"
        };

        /// <summary>
        /// A row is retired only when all three conditions hold: it is a system row, it is in the
        /// explicit retired list, and the registry no longer declares it. Returns whether anything
        /// was staged.
        /// </summary>
        private async Task<bool> RetireRemovedSystemPermissionsAsync(
            IEnumerable<PermissionDB> stored, CancellationToken ct)
        {
            HashSet<string> registered = registry.GetAll().Select(p => p.Code).ToHashSet(StringComparer.Ordinal);
            List<PermissionDB> retired = stored.Where(row =>
                row.IsSystem && RetiredSystemPermissionCodes.Contains(row.Code) && !registered.Contains(row.Code)).ToList();

            if (retired.Count == 0)
                return false;

            List<string> codes = retired.Select(row => row.Code).ToList();
            // Grants are fetched in two queries filtered by the retired codes and removed before
            // the permission rows. All three removals are committed together by the caller.
            List<GroupPermissionDB> groupGrants = await beasContext.GroupPermissions
                .Where(g => codes.Contains(g.PermissionCode)).ToListAsync(ct);
            List<UserPermissionDB> userGrants = await beasContext.UserPermissions
                .Where(u => codes.Contains(u.PermissionCode)).ToListAsync(ct);

            beasContext.GroupPermissions.RemoveRange(groupGrants);
            beasContext.UserPermissions.RemoveRange(userGrants);
            beasContext.Permissions.RemoveRange(retired);

            logger.LogInformation(
                "Retired system permissions {Codes} with {GroupGrants} group and {UserGrants} user grants",
                string.Join(", ", codes), groupGrants.Count, userGrants.Count);

            return true;
        }

        public async Task<PermissionDto> CreateAsync(PermissionDto dto, CancellationToken ct = default)
        {
            // Throws ArgumentException or FieldValidationException before any database access if
            // the code or metadata is invalid. Returns the trimmed code.
            string code = NormalizeAndValidate(dto);

            // Reject codes already declared in code (system) OR already in the DB (custom).
            bool isSystem = registry.GetAll().Any(p => p.Code == code);
            // The database lookup only runs when the code is not already a registry code, because
            // either match rejects the request the same way.
            bool existsInDb = !isSystem && await beasContext.Permissions.AnyAsync(p => p.Code == code, ct);
            if (isSystem || existsInDb)
                throw new AlreadyExistsException("PERMISSION", code);

            // Optional fields are normalised. A blank Description is stored as null, and a blank
            // Module becomes "Custom".
            PermissionDB row = new()
            {
                Code = code,
                // Match the controller-enforced convention (Name = Code); the record panel shows Resource.
                Resource = code,
                Category = dto.Category.Trim(),
                Description = string.IsNullOrWhiteSpace(dto.Description) ? null : dto.Description.Trim(),
                Module = ModuleOrDefault(dto.Module),
                SupportsFullControl = dto.SupportsFullControl,
                IsSystem = false
            };

            beasContext.Permissions.Add(row);
            await beasContext.SaveChangesAsync(ct);
            return PermissionMapper.ToDto(row);
        }

        public async Task<PermissionDto> UpdateAsync(string code, PermissionDto dto, CancellationToken ct = default)
        {
            // The lookup uses the code exactly as passed, untrimmed. The code itself is never
            // changed by an update; only its metadata is.
            PermissionDB? row = await beasContext.Permissions.FirstOrDefaultAsync(p => p.Code == code, ct);
            if (row == null) throw new EntityNotFoundException("PERMISSION", code);
            // System rows are owned by the registry sync, so edits here would be overwritten on
            // the next startup anyway.
            if (row.IsSystem) throw new InvalidOperationException($"'{code}' is a system permission and cannot be modified.");

            ValidateMetadata(dto);

            // Resource is reset to the code on every update, keeping the same convention
            // CreateAsync uses.
            row.Resource = code;
            row.Category = dto.Category.Trim();
            row.Description = string.IsNullOrWhiteSpace(dto.Description) ? null : dto.Description.Trim();
            row.Module = ModuleOrDefault(dto.Module);
            row.SupportsFullControl = dto.SupportsFullControl;

            await beasContext.SaveChangesAsync(ct);
            return PermissionMapper.ToDto(row);
        }

        /// <summary>
        /// Returns false for an unknown code, throws for a system code, and otherwise removes the
        /// grants and then the permission in one save.
        /// </summary>
        public async Task<bool> DeleteAsync(string code, CancellationToken ct = default)
        {
            PermissionDB? row = await beasContext.Permissions.FirstOrDefaultAsync(p => p.Code == code, ct);
            if (row == null) return false;
            if (row.IsSystem) throw new InvalidOperationException($"'{code}' is a system permission and cannot be deleted.");

            List<GroupPermissionDB> groupAssignments = await beasContext.GroupPermissions
                .Where(g => g.PermissionCode == code).ToListAsync(ct);
            List<UserPermissionDB> userAssignments = await beasContext.UserPermissions
                .Where(u => u.PermissionCode == code).ToListAsync(ct);

            beasContext.GroupPermissions.RemoveRange(groupAssignments);
            beasContext.UserPermissions.RemoveRange(userAssignments);
            beasContext.Permissions.Remove(row);
            await beasContext.SaveChangesAsync(ct);
            return true;
        }

        private static string NormalizeAndValidate(PermissionDto dto)
        {
            // A null code becomes an empty string, which fails the pattern, so a missing code
            // produces the same format error as a malformed one.
            string code = (dto.Code ?? "").Trim();
            if (!CodePattern.IsMatch(code))
                throw new ArgumentException("Code must be 1–50 characters, lower-case, and may contain letters, digits, '.', '-' and '_' only.");

            ValidateMetadata(dto);
            return code;
        }

        private static void ValidateMetadata(PermissionDto dto)
        {
            // Category is required.
            if (string.IsNullOrWhiteSpace(dto.Category))
                throw FieldValidationException.Required(nameof(PermissionDto.Category));
            // Lengths are measured after trimming, matching what gets stored. For example, a
            // 60-character Category made of 45 letters plus 15 spaces passes.
            if (dto.Category.Trim().Length > 50) throw new ArgumentException("Category must be 50 characters or fewer.");
            // Module and Description are optional, so their limits apply only when they are
            // non-empty.
            if (dto.Module is { Length: > 0 } && dto.Module.Trim().Length > 50) throw new ArgumentException("Module must be 50 characters or fewer.");
            if (dto.Description is { Length: > 0 } && dto.Description.Trim().Length > 200) throw new ArgumentException("Description must be 200 characters or fewer.");
        }

        private static string ModuleOrDefault(string? module)
            => string.IsNullOrWhiteSpace(module) ? "Custom" : module.Trim();
    }
}
