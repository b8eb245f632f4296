/*
 * Manages per-entity audit settings rows and keeps them in line with the registry of auditable
 * entities and the tenant's cached configuration. Reads attach a Category from the registry,
 * falling back to "Other" for names it does not know. Writes stamp modification fields, save, and
 * then invalidate the tenant's config cache so later audit decisions see the change.
 * EnsureRegistryEntriesAsync seeds disabled rows for registered entities that have none.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Audit;
using BeasBusiness.Models.Audit;
using BeasBusiness.Others.Audit;
using BeasBusiness.Others.Tenant;
using BeasBusiness.Services.Repositories.System;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.System.Audit
{
    public class AuditConfigsService : IAuditConfigsRepository
    {
        private readonly BeasDbContext beasContext;
        private readonly IAuditableEntityRegistry registry;
        private readonly IAuditConfigCache cache;
        private readonly IAuditContext auditContext;
        private readonly TenantProvider tenant;

        public AuditConfigsService(
            BeasDbContext beasContext,
            IAuditableEntityRegistry registry,
            IAuditConfigCache cache,
            IAuditContext auditContext,
            TenantProvider tenant)
        {
            this.beasContext = beasContext;
            this.registry = registry;
            this.cache = cache;
            this.auditContext = auditContext;
            this.tenant = tenant;
        }

        public IQueryable<AuditConfigDto> Get()
        {
            // Rows are materialized first because Category comes from the in-memory registry; any
            // operators callers add to the returned query run in memory over the whole table.
            var entities = beasContext.AuditConfigs.AsNoTracking().Select(AuditConfigMapper.FromDbToDto).ToList();

            foreach (var dto in entities)
            {
                var info = registry.TryGetByName(dto.EntityName);
                dto.Category = info?.Category ?? "Other";
            }

            return entities.AsQueryable();
        }

        public async Task<AuditConfigDto> GetByEntityNameAsync(string entityName, CancellationToken ct = default)
        {
            var row = await beasContext.AuditConfigs
                .AsNoTracking()
                .FirstOrDefaultAsync(c => c.EntityName == entityName, ct);
            // An unknown entity name yields null rather than an exception.
            if (row == null) return null;

            var dto = AuditConfigMapper.FromDbToDto.CompileCached().Invoke(row);
            dto.Category = registry.TryGetByName(entityName)?.Category ?? "Other";
            return dto;
        }

        public async Task<AuditConfigDto> UpdateAsync(string entityName, AuditConfigUpdateDto patch, CancellationToken ct = default)
        {
            var row = await beasContext.AuditConfigs.FirstOrDefaultAsync(c => c.EntityName == entityName, ct);
            // Unknown names return null with nothing changed or saved.
            if (row == null) return null;

            // Only flags present in the patch are applied; a patch with neither still stamps the
            // modification fields and invalidates the cache.
            if (patch.IsEnabled.HasValue) row.IsEnabled = patch.IsEnabled.Value;
            if (patch.RequiresReason.HasValue) row.RequiresReason = patch.RequiresReason.Value;

            row.ModifiedDate = DateTime.UtcNow;
            row.ModifiedBy = auditContext.GetUserCode();

            await beasContext.SaveChangesAsync(ct);
            // Invalidating after the save means a reload triggered in between cannot cache the old
            // values.
            cache.Invalidate(tenant.GetTenantId());

            var dto = AuditConfigMapper.FromDbToDto.CompileCached().Invoke(row);
            dto.Category = registry.TryGetByName(row.EntityName)?.Category ?? "Other";
            return dto;
        }

        public async Task EnsureRegistryEntriesAsync(CancellationToken ct = default)
        {
            // Ordinal, case-sensitive matching, so a registry name differing from a stored row
            // only in case gets its own row.
            var existing = (await beasContext.AuditConfigs.AsNoTracking().Select(c => c.EntityName).ToListAsync(ct))
                .ToHashSet(StringComparer.Ordinal);

            var toInsert = new List<AuditConfigDB>();
            foreach (var name in registry.GetEntityNames())
            {
                if (existing.Contains(name)) continue;
                // New entities start with auditing and reasons off until changed through
                // UpdateAsync.
                toInsert.Add(new AuditConfigDB { EntityName = name, IsEnabled = false, RequiresReason = false });
            }

            // When every registered name already has a row, nothing is saved and the cache is left
            // alone.
            if (toInsert.Count > 0)
            {
                beasContext.AuditConfigs.AddRange(toInsert);
                // Bypass our own audit interceptor while saving config rows themselves.
                using (AuditInterceptor.Suppress())
                {
                    await beasContext.SaveChangesAsync(ct);
                }
                cache.Invalidate(tenant.GetTenantId());
            }
        }
    }
}
