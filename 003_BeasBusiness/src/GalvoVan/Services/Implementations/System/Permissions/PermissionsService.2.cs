/*
 * Maintains the permission catalog table. EnsureRegistryEntriesAsync copies every
 * IPermissionRegistry entry into the table as a system row. It adds missing codes and rewrites
 * rows whose metadata differs, and it saves once with auditing suppressed, only if something
 * changed. CreateAsync, UpdateAsync and DeleteAsync work on custom rows, and update and delete
 * throw for system rows. The private helpers hold the code pattern and the metadata length limits
 * shared by create and update. Delete also removes group and user assignments of the code in the
 * same save.
 */
using System.Text.RegularExpressions;
using BeasBusiness.Data;
using BeasBusiness.Mappings.Permission;
using BeasBusiness.Models.Permission;
using BeasBusiness.Others.Audit;
using BeasBusiness.Others.Permissions;
using BeasBusiness.Services.Repositories.System.Permissions;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.System.Permissions
{
    /// <summary>
    /// EF Core implementation of <see cref="IPermissionsRepository"/>
    /// Reads project to <see cref="PermissionDto"/> via
    /// <see cref="PermissionMapper"/> and cover both <c>IsSystem</c>
    /// catalog rows and admin-added custom rows in one shape.
    /// </summary>
    public class PermissionsService : IPermissionsRepository
    {
        /// <summary>
        /// Allows 1 to 50 characters. The first must be a lower-case letter or digit, and the rest
        /// may also be '.', '_' or '-'. "sales.read" matches, while "Sales" or ".x" fail.
        /// </summary>
        private static readonly Regex CodePattern = new("^[a-z0-9][a-z0-9._-]{0,49}$", RegexOptions.Compiled);

        private readonly BeasDbContext beasContext;
        private readonly IPermissionRegistry registry;

        public PermissionsService(BeasDbContext beasContext, IPermissionRegistry registry)
        {
            this.beasContext = beasContext;
            this.registry = registry;
        }

        public IQueryable<PermissionDto> Get()
        {
            return beasContext.Permissions
                              .AsNoTracking()
                              .Select(PermissionMapper.FromDbToDto);
        }

        public async Task EnsureRegistryEntriesAsync(CancellationToken ct = default)
        {
            // Loads the whole table tracked, so edits to found rows are saved. Codes are keyed
            // ordinally, and a duplicate code would make ToDictionary throw.
            Dictionary<string, PermissionDB> existing = (await beasContext.Permissions.ToListAsync(ct))
                .ToDictionary(p => p.Code, StringComparer.Ordinal);

            bool changed = false;
            foreach (PermissionInfo info in registry.GetAll())
            {
                // A row with a registry code is forced to IsSystem even if it was created as
                // custom. Its metadata is then overwritten with the registry values. Code itself
                // is never compared or changed.
                if (existing.TryGetValue(info.Code, out PermissionDB? row))
                {
                    // Sync IsSystem + the metadata fields when the row no
                    // longer matches the registry entry.
                    if (!row.IsSystem
                        || row.SupportsFullControl != info.SupportsFullControl
                        || row.Resource != info.Resource
                        || row.Category != info.Category
                        || row.Module != info.Module
                        || row.Description != info.Description)
                    {
                        row.Resource = info.Resource;
                        row.Category = info.Category;
                        row.Description = info.Description;
                        row.Module = info.Module;
                        row.SupportsFullControl = info.SupportsFullControl;
                        row.IsSystem = true;
                        changed = true;
                    }
                    continue;
                }

                // Registry codes missing from the table are inserted as system rows. Table rows
                // absent from the registry are left as they are.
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

            // Suppress auditing for this registry seed flush.
            if (changed)
            {
                // The save runs only when a row was added or changed, so calling this on an
                // already synced table writes nothing.
                using (AuditInterceptor.Suppress())
                {
                    await beasContext.SaveChangesAsync(ct);
                }
            }
        }

        public async Task<PermissionDto> CreateAsync(
            PermissionDto dto, CancellationToken ct = default)
        {
            // Returns the trimmed code that is stored. The metadata checks have also passed by
            // this point.
            string code = NormalizeAndValidate(dto);

            // Cheap collision check against the in-memory catalog first so
            // a typo'd duplicate doesn't trip a SQL PK violation.
            bool inRegistry = registry.GetAll().Any(p => p.Code == code);
            // The database query runs only when the registry does not already hold the code.
            bool inDb = inRegistry || await beasContext.Permissions.AnyAsync(p => p.Code == code, ct);
            if (inDb)
            {
                throw new InvalidOperationException($"A permission with code '{code}' already exists.");
            }

            // Category and Description are stored trimmed. A blank description becomes null, and a
            // blank module becomes "Custom".
            PermissionDB row = new()
            {
                Code = code,
                // Custom codes alias Resource to the code.
                Resource = code,
                Category = dto.Category.Trim(),
                Description = string.IsNullOrWhiteSpace(dto.Description) ? null : dto.Description.Trim(),
                Module = ModuleOrDefault(dto.Module),
                SupportsFullControl = dto.SupportsFullControl,
                IsSystem = false
            };

            beasContext.Permissions.Add(row);
            await beasContext.SaveChangesAsync(ct);
            return PermissionMapper.ToDto.Invoke(row);
        }

        /// <summary>
        /// The code is only used for the lookup and is not checked against the code pattern here.
        /// The code of an existing row never changes.
        /// </summary>
        public async Task<PermissionDto> UpdateAsync(
            string code, PermissionDto dto, CancellationToken ct = default)
        {
            PermissionDB? row = await beasContext.Permissions.FirstOrDefaultAsync(p => p.Code == code, ct);
            if (row == null)
            {
                throw new KeyNotFoundException($"Permission '{code}' was not found.");
            }
            // System rows are refused here, so EnsureRegistryEntriesAsync remains the only path
            // that edits them.
            if (row.IsSystem)
            {
                throw new InvalidOperationException(
                    $"'{code}' is a system permission and cannot be modified.");
            }

            ValidateMetadata(dto);

            // Resource is reset to the code, so a custom row keeps its Resource equal to its Code
            // after every update.
            row.Resource = code;
            row.Category = dto.Category.Trim();
            row.Description = string.IsNullOrWhiteSpace(dto.Description) ? null : dto.Description.Trim();
            row.Module = ModuleOrDefault(dto.Module);
            row.SupportsFullControl = dto.SupportsFullControl;

            await beasContext.SaveChangesAsync(ct);
            return PermissionMapper.ToDto.Invoke(row);
        }

        /// <summary>
        /// Returns false for an unknown code and throws for a system code. The remaining case
        /// deletes and returns true.
        /// </summary>
        public async Task<bool> DeleteAsync(string code, CancellationToken ct = default)
        {
            PermissionDB? row = await beasContext.Permissions.FirstOrDefaultAsync(p => p.Code == code, ct);
            if (row == null)
            {
                return false;
            }
            if (row.IsSystem)
            {
                throw new InvalidOperationException(
                    $"'{code}' is a system permission and cannot be deleted.");
            }

            // Cascade manually to the group and user assignments.
            var groupAssignments = await beasContext.GroupPermissions
                                                    .Where(g => g.PermissionCode == code)
                                                    .ToListAsync(ct);
            // Both assignment lists are loaded tracked, so RemoveRange marks each row for
            // deletion.
            var userOverrides = await beasContext.UserPermissions
                                                 .Where(u => u.PermissionCode == code)
                                                 .ToListAsync(ct);

            beasContext.GroupPermissions.RemoveRange(groupAssignments);
            beasContext.UserPermissions.RemoveRange(userOverrides);
            beasContext.Permissions.Remove(row);

            // One save removes the assignments and the catalog row together.
            await beasContext.SaveChangesAsync(ct);
            return true;
        }

        private static string NormalizeAndValidate(PermissionDto dto)
        {
            // A null code becomes an empty string, which fails the pattern and throws
            // ArgumentException.
            string code = (dto.Code ?? "").Trim();
            if (!CodePattern.IsMatch(code))
            {
                throw new ArgumentException(
                    "Code must be 1–50 characters, lower-case, and may contain letters, digits, '.', '-' and '_' only.");
            }

            ValidateMetadata(dto);
            return code;
        }

        /// <summary>
        /// Length limits apply to trimmed values. A 55-character module with 10 trailing spaces
        /// trims to 45 and passes. A null or empty Module or Description skips its check, and a
        /// whitespace-only one passes with trimmed length 0.
        /// </summary>
        private static void ValidateMetadata(PermissionDto dto)
        {
            if (string.IsNullOrWhiteSpace(dto.Category))
            {
                throw new ArgumentException("Category is required.");
            }
            if (dto.Category.Trim().Length > 50)
            {
                throw new ArgumentException("Category must be 50 characters or fewer.");
            }
            if (dto.Module is { Length: > 0 } && dto.Module.Trim().Length > 50)
            {
                throw new ArgumentException("Module must be 50 characters or fewer.");
            }
            if (dto.Description is { Length: > 0 } && dto.Description.Trim().Length > 200)
            {
                throw new ArgumentException("Description must be 200 characters or fewer.");
            }
        }

        /// <summary>
        /// A null, empty or whitespace-only module is stored as "Custom". Any other module is
        /// stored trimmed.
        /// </summary>
        private static string ModuleOrDefault(string? module) =>
            string.IsNullOrWhiteSpace(module) ? "Custom" : module.Trim();
    }
}
