/*
 * Reads and writes display settings for user-defined fields. Each setting is keyed by an entity
 * name and a field name, joined as "Entity|Field". Reads use an untracked query mapped to DTOs,
 * while single-row lookups, updates and deletes split the key with ParseKey and match both parts.
 * For entities listed in DesktopNames, GetByEntityAsync also adds unsaved entries built from
 * labels in the system setup table, for slots that have a label but no stored row. BatchSaveAsync
 * upserts one entity's settings in a single save and then returns the merged list through
 * GetByEntityAsync.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.UdfConfig;
using LinqKit;
using BeasBusiness.Models.UdfConfig;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.UdfConfigs
{
    public partial class UdfConfigsService : IUdfConfigsRepository
    {
        private readonly BeasDbContext beasContext;

        public UdfConfigsService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }

        /// <summary>
        /// The query is untracked and not yet run, so callers can add filters or paging before it
        /// reaches the database, and changes to the returned DTOs are never saved.
        /// </summary>
        public IQueryable<UdfConfigDto> Get() => beasContext.UdfConfigs.AsNoTracking().Select(UdfConfigMapper.FromDbToDto());

        public async Task<UdfConfigDto?> GetByKeyAsync(string code)
        {
            // For example, " Precalculation | UDF2 " gives ("Precalculation", "UDF2"). A code
            // without '|' gives an empty field name, so it only matches a row whose field name is
            // empty.
            var (entityName, fieldName) = ParseKey(code);
            var config = await beasContext.UdfConfigs
                .AsNoTracking()
                .FirstOrDefaultAsync(x => x.EntityName == entityName && x.FieldName == fieldName);
            if (config == null) return null;
            return UdfConfigMapper.FromDbToDto().Invoke(config);
        }

        // Entities whose UDF slots are labelled in the system setup table (setup key prefix, slot count).
        private static readonly Dictionary<string, (string SetupPrefix, int Slots)> DesktopNames = new(StringComparer.OrdinalIgnoreCase)
        {
            ["Precalculation"] = ("pkhaupt_udf", 4),
            ["CostType"] = ("pktyp_udf", 4),
        };

        /// <summary>
        /// Stored rows come first and synthetic slot entries are appended. The whole list is then
        /// sorted ordinally by field name, so "UDF10" comes before "UDF2". The DesktopNames lookup
        /// ignores case.
        /// </summary>
        public async Task<List<UdfConfigDto>> GetByEntityAsync(string entityName, CancellationToken ct = default)
        {
            var configs = await Get()
                .Where(x => x.EntityName == entityName)
                .ToListAsync(ct);

            if (DesktopNames.TryGetValue(entityName, out var named))
            {
                configs.AddRange(await DesktopNamedSlotsAsync(entityName, named.SetupPrefix, named.Slots, configs, ct));
            }

            return configs.OrderBy(x => x.FieldName, StringComparer.Ordinal).ToList();
        }

        private async Task<List<UdfConfigDto>> DesktopNamedSlotsAsync(string entityName, string setupPrefix, int slots, List<UdfConfigDto> stored, CancellationToken ct)
        {
            // With prefix "pktyp_udf" and 4 slots, the keys are pktyp_udf1 to pktyp_udf4. Only
            // setup rows whose trimmed user is empty are read, which excludes per-user values.
            var keys = Enumerable.Range(1, slots).Select(slot => setupPrefix + slot).ToList();
            var rows = await beasContext.BeasSysSetup.AsNoTracking()
                .Where(s => s.User.Trim() == "" && keys.Contains(s.VariableId.Trim()))
                .Select(s => new { s.VariableId, s.Value })
                .ToListAsync(ct);
            // Rows are grouped by trimmed key, ignoring case, and the first value in each group is
            // kept, so duplicate setup rows do not make ToDictionary throw. A null value becomes
            // an empty label.
            var byKey = rows.GroupBy(r => r.VariableId.Trim(), StringComparer.OrdinalIgnoreCase)
                .ToDictionary(g => g.Key, g => (g.First().Value ?? string.Empty).Trim(), StringComparer.OrdinalIgnoreCase);

            var synthetic = new List<UdfConfigDto>();
            for (var slot = 1; slot <= slots; slot++)
            {
                var fieldName = $"UDF{slot}";
                var label = byKey.GetValueOrDefault(setupPrefix + slot) ?? string.Empty;
                // A slot with a missing or blank label adds nothing. A slot that already has a
                // stored row, with field names compared ignoring case, is also skipped, so the
                // stored settings win over the setup label.
                if (label.Length == 0) continue;
                if (stored.Any(x => string.Equals(x.FieldName, fieldName, StringComparison.OrdinalIgnoreCase))) continue;
                // Synthetic entries use the same code format as stored rows but are never saved,
                // so UpdateAsync or DeleteAsync with such a code throws EntityNotFoundException
                // until a row is created.
                synthetic.Add(new UdfConfigDto
                {
                    Code = $"{entityName}|{fieldName}",
                    Name = $"{entityName}|{fieldName}: {label}",
                    EntityName = entityName,
                    FieldName = fieldName,
                    Label = label,
                    Visible = 0,
                    VisibleInEditView = 1,
                    Editable = 1,
                    DataType = "text"
                });
            }

            return synthetic;
        }

        public async Task<UdfConfigDto> CreateAsync(UdfConfigDto dto)
        {
            // Entity and field names are trimmed so that ParseKey's trimmed keys can find the row
            // later. A null DataType is stored as "text".
            var dbEntity = new UdfConfigDB
            {
                EntityName = dto.EntityName.Trim(),
                FieldName = dto.FieldName.Trim(),
                Label = dto.Label,
                Visible = dto.Visible,
                VisibleInEditView = dto.VisibleInEditView,
                Editable = dto.Editable,
                DataType = dto.DataType ?? "text"
            };
            beasContext.UdfConfigs.Add(dbEntity);
            await beasContext.SaveChangesAsync();
            return UdfConfigMapper.FromDbToDto().Invoke(dbEntity);
        }

        public async Task<UdfConfigDto> UpdateAsync(string code, UdfConfigDto dto)
        {
            var (entityName, fieldName) = ParseKey(code);
            // This query is tracked, so the property changes below are written by
            // SaveChangesAsync. Only the display settings change, and the entity and field names
            // that form the key stay the same.
            var dbEntity = await beasContext.UdfConfigs
                .FirstOrDefaultAsync(x => x.EntityName == entityName && x.FieldName == fieldName)
                ?? throw new EntityNotFoundException("UDF_CONFIG", code);

            dbEntity.Label = dto.Label;
            dbEntity.Visible = dto.Visible;
            dbEntity.VisibleInEditView = dto.VisibleInEditView;
            dbEntity.Editable = dto.Editable;
            dbEntity.DataType = dto.DataType ?? "text";
            await beasContext.SaveChangesAsync();
            return UdfConfigMapper.FromDbToDto().Invoke(dbEntity);
        }

        public async Task DeleteAsync(string code)
        {
            var (entityName, fieldName) = ParseKey(code);
            var udfConfig = await beasContext.UdfConfigs
                .FirstOrDefaultAsync(x => x.EntityName == entityName && x.FieldName == fieldName)
                ?? throw new EntityNotFoundException("UDF_CONFIG", code);

            beasContext.UdfConfigs.Remove(udfConfig);
            await beasContext.SaveChangesAsync();
        }

        public async Task<IEnumerable<UdfConfigDto>> BatchSaveAsync(string entityName, IEnumerable<UdfConfigDto> configs)
        {
            // All rows of the entity are loaded and tracked once, so the updates and inserts in
            // the loop are written together by the single SaveChangesAsync.
            var existingConfigs = await beasContext.UdfConfigs
                .Where(x => x.EntityName == entityName)
                .ToListAsync();

            foreach (var config in configs)
            {
                // Matching is done in memory by exact, case-sensitive field name, against the rows
                // loaded before the loop.
                var existing = existingConfigs.FirstOrDefault(x => x.FieldName == config.FieldName);

                if (existing != null)
                {
                    existing.Label = config.Label;
                    existing.Visible = config.Visible;
                    existing.VisibleInEditView = config.VisibleInEditView;
                    existing.Editable = config.Editable;
                    existing.DataType = config.DataType ?? "text";
                }
                else
                {
                    // The row's entity comes from the entityName argument, not from each item.
                    beasContext.UdfConfigs.Add(new UdfConfigDB
                    {
                        EntityName = entityName,
                        FieldName = config.FieldName.Trim(),
                        Label = config.Label,
                        Visible = config.Visible,
                        VisibleInEditView = config.VisibleInEditView,
                        Editable = config.Editable,
                        DataType = config.DataType ?? "text"
                    });
                }
            }

            await beasContext.SaveChangesAsync();
            // The result is read back through GetByEntityAsync, so it also includes synthetic slot
            // entries and is sorted by field name.
            return await GetByEntityAsync(entityName);
        }

        private static (string entityName, string fieldName) ParseKey(string code)
        {
            var index = code.IndexOf('|');
            // The key is split at the first '|' only, so "A|B|C" gives entity "A" and field "B|C".
            return index >= 0 ? (code.Substring(0, index).Trim(), code.Substring(index + 1).Trim()) : (code.Trim(), string.Empty);
        }
    }
}
