/*
 * Reads and writes user-defined field configuration rows, each identified by an entity name plus a
 * field name. Single-row reads, updates and deletes take a text key that ParseKey splits on '|'
 * before querying. BatchSaveAsync makes the stored rows of one entity match the given list and
 * commits all its changes in one SaveChangesAsync call. A missing DataType is stored as "text" on
 * every write path.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.UdfConfig;
using BeasBusiness.Mappings.Entities.UdfConfig;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using Sap.Data.Hana;

namespace BeasBusiness.Services.Implementations.Entities.UdfConfigs;

public class UdfConfigsService: IUdfConfigsRepository
{
    private readonly BeasDbContext beasContext;

    public UdfConfigsService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }

    public async Task<UdfConfigDto?> GetByKeyAsync(string code)
    {
        var (entityName, fieldName) = ParseKey(code);
        UdfConfigDB? c = await beasContext.UdfConfigs
            .AsNoTracking()
            .FirstOrDefaultAsync(x => x.EntityName == entityName && x.FieldName == fieldName);

        // Null when no row matches; otherwise the mapping expression is compiled and applied in
        // memory to the loaded entity.
        return c == null ? null : UdfConfigMapper.FromDbToDto.Compile()(c);
    }

    public async Task<UdfConfigDto> CreateAsync(UdfConfigDto dto)
    {
        // Entity and field names are trimmed here so they match the trimmed parts ParseKey
        // produces for later lookups.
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
        return UdfConfigMapper.FromDbToDto.Compile()(dbEntity);
    }

    public async Task<UdfConfigDto> UpdateAsync(string code, UdfConfigDto dto)
    {
        var (entityName, fieldName) = ParseKey(code);
        // Loaded with tracking, unlike GetByKeyAsync, so the property changes below are detected
        // and written by SaveChangesAsync; the key columns stay unchanged.
        UdfConfigDB? dbEntity = await beasContext.UdfConfigs
            .FirstOrDefaultAsync(x => x.EntityName == entityName && x.FieldName == fieldName);

        // An unknown key throws KeyNotFoundException instead of returning null.
        if (dbEntity == null)
            throw new KeyNotFoundException($"UdfConfig with key ({code}) not found.");

        dbEntity.Label = dto.Label;
        dbEntity.Visible = dto.Visible;
        dbEntity.VisibleInEditView = dto.VisibleInEditView;
        dbEntity.Editable = dto.Editable;
        dbEntity.DataType = dto.DataType ?? "text";

        await beasContext.SaveChangesAsync();
        return UdfConfigMapper.FromDbToDto.Compile()(dbEntity);
    }

    public async Task DeleteAsync(string code)
    {
        var (entityName, fieldName) = ParseKey(code);
        UdfConfigDB? dbEntity = await beasContext.UdfConfigs
            .FirstOrDefaultAsync(x => x.EntityName == entityName && x.FieldName == fieldName);

        if (dbEntity == null)
            throw new KeyNotFoundException($"UdfConfig with key ({code}) not found.");

        beasContext.UdfConfigs.Remove(dbEntity);
        await beasContext.SaveChangesAsync();
    }

    public async Task<IEnumerable<UdfConfigDto>> BatchSaveAsync(string entityName, IEnumerable<UdfConfigDto> configs)
    {
        // Loads every stored row of the entity with tracking, so matches can be updated in place
        // and leftover rows removed.
        var existing = await beasContext.UdfConfigs
            .Where(x => x.EntityName == entityName)
            .ToListAsync();

        // Field names in the incoming list; any stored row whose name is not in this set is
        // deleted below.
        var incomingFields = configs.Select(c => c.FieldName).ToHashSet();

        foreach (var config in configs)
        {
            // Matching is by exact FieldName against the rows loaded above; for example, stored A
            // and B with incoming B and C updates B, adds C and removes A.
            var dbEntity = existing.FirstOrDefault(x => x.FieldName == config.FieldName);
            if (dbEntity != null)
            {
                dbEntity.Label = config.Label;
                dbEntity.Visible = config.Visible;
                dbEntity.VisibleInEditView = config.VisibleInEditView;
                dbEntity.Editable = config.Editable;
                dbEntity.DataType = config.DataType ?? "text";
            }
            else
            {
                beasContext.UdfConfigs.Add(new UdfConfigDB
                {
                    EntityName = entityName,
                    FieldName = config.FieldName,
                    Label = config.Label,
                    Visible = config.Visible,
                    VisibleInEditView = config.VisibleInEditView,
                    Editable = config.Editable,
                    DataType = config.DataType ?? "text"
                });
            }
        }

        var removedFields = existing.Where(x => !incomingFields.Contains(x.FieldName)).ToList();
        if (removedFields.Count > 0)
            beasContext.UdfConfigs.RemoveRange(removedFields);

        // A single save commits the updates, inserts and deletes together.
        await beasContext.SaveChangesAsync();

        // Re-queries the entity's rows after the save, so the result reflects what is stored,
        // projected through the mapping expression.
        return await beasContext.UdfConfigs
            .Where(x => x.EntityName == entityName)
            .Select(UdfConfigMapper.FromDbToDto)
            .ToListAsync();
    }

    /// <summary>
    /// Splits at the first '|' and trims both parts: " Items | Color" gives ("Items", "Color") and
    /// "A|B|C" gives ("A", "B|C"), while a key with no '|' gives the trimmed key and an empty field
    /// name.
    /// </summary>
    private static (string EntityName, string FieldName) ParseKey(string code)
    {
        var separatorIndex = code.IndexOf('|');
        if (separatorIndex >= 0)
            return (code[..separatorIndex].Trim(), code[(separatorIndex + 1)..].Trim());
        return (code.Trim(), string.Empty);
    }
}
