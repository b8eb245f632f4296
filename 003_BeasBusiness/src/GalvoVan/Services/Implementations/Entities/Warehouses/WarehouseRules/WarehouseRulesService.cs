using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.Warehouse.WarehouseRule;
using BeasBusiness.Models.Item;
using BeasBusiness.Models.Warehouse.WarehouseRule;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Entities;
using LinqKit;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Warehouses.WarehouseRules;

public partial class WarehouseRulesService : IWarehouseRulesRepository
{
    /// <summary>
    /// This untracked projection underlies GetByKeyAsync and the final reads of the write methods;
    /// nothing runs until a caller enumerates it.
    /// </summary>
    public IQueryable<global::BeasBusiness.Models.Warehouse.WarehouseRule.WarehouseRuleDto> Get() => beasContext.WarehouseRules.AsNoTracking().Select(global::BeasBusiness.Mappings.Entities.Warehouse.WarehouseRule.WarehouseRuleMapper.FromDbToDto);
    private readonly BeasDbContext beasContext;

    public WarehouseRulesService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }

    public Task<WarehouseRuleDto?> GetByKeyAsync(string code, string type)
    {
        // Code and type are compared as given, without trimming, and the result is null when no
        // rule has that pair.
        return Get().FirstOrDefaultAsync(x => x.Code == code && x.Type == type);
    }

    public async Task<WarehouseRuleDto> CreateAsync(WarehouseRuleDto dto, string currentUser)
    {
        var domain = WarehouseRuleMapper.FromDtoToDomain(dto);
        // Domain validation runs before the database checks, so invalid input fails without any
        // query.
        domain.Validate();
        await ValidateNewCodeAsync(domain.Code, domain.Type);

        var now = DateTime.Now;
        beasContext.WarehouseRules.Add(new WarehouseRuleDB
        {
            Code = domain.Code,
            Type = domain.Type,
            Description = domain.Description,
            CreatedTimestamp = now,
            CreatedUser = currentUser,
            ModifiedTimestamp = now,
            ModifiedUser = currentUser
        });
        await beasContext.SaveChangesAsync();

        // The null-forgiving operator relies on the row just saved being found again under the
        // same code and type.
        return (await GetByKeyAsync(domain.Code, domain.Type))!;
    }

    public async Task<WarehouseRuleDto> UpdateAsync(string code, string type, WarehouseRuleDto dto, string currentUser)
    {
        var db = await beasContext.WarehouseRules
                     .FirstOrDefaultAsync(x => x.Code == code && x.Type == type)
                 ?? throw new EntityNotFoundException("WAREHOUSE_RULE", code, type);

        // Code/Type sind der Schlüssel — unveränderlich
        var domain = WarehouseRuleMapper.FromDtoToDomain(dto);
        // Overwriting the mapped key with the stored one means any code or type in the request
        // body is ignored; only the description is then copied onto the tracked row.
        domain.Code = db.Code;
        domain.Type = db.Type;
        domain.Validate();

        db.Description = domain.Description;
        db.ModifiedTimestamp = DateTime.Now;
        db.ModifiedUser = currentUser;
        await beasContext.SaveChangesAsync();

        return (await GetByKeyAsync(code, type))!;
    }

    public async Task DeleteAsync(string code, string type)
    {
        var dbEntity = await beasContext.WarehouseRules
                           .FirstOrDefaultAsync(x => x.Code == code && x.Type == type)
                       ?? throw new EntityNotFoundException("WAREHOUSE_RULE", code, type);

        // Nur beim Rule Group (Type G) gibt es eine Referenz auf Items.
        if (type == "G")
        {
            // The count is taken instead of a plain existence test because it goes into the
            // message and its parameters; for example, 3 items give "is the rule group of 3
            // item(s)".
            var usedByItems = await beasContext.Items
                .AsNoTracking()
                .CountAsync(i => i.WareHouseRuleCode == code);
            if (usedByItems > 0)
            {
                throw new BusinessRuleException(
                    code: "WAREHOUSE_RULE_IN_USE",
                    messageKey: "SYSTEM.MESSAGES.ERRORS.WAREHOUSE_RULE_IN_USE",
                    englishMessage: $"Warehouse rule '{code}' is the rule group of {usedByItems} item(s).")
                {
                    Params = new Dictionary<string, object?>
                    {
                        ["code"] = code,
                        ["type"] = type,
                        ["count"] = usedByItems
                    },
                    MessageParams = new Dictionary<string, object?>
                    {
                        ["code"] = code,
                        ["count"] = usedByItems
                    }
                };
            }
        }

        // Lines share the rule's code and type. They are loaded and marked for removal first, so
        // the single SaveChangesAsync below saves both deletions together.
        var lines = await beasContext.WarehouseRuleLines
            .Where(l => l.Code == code && l.Type == type)
            .ToListAsync();
        beasContext.WarehouseRuleLines.RemoveRange(lines);

        beasContext.WarehouseRules.Remove(dbEntity!);
        await beasContext.SaveChangesAsync();
    }

    public async Task<WarehouseRuleDto> DuplicateAsync(string code, string type, WarehouseRuleDuplicateDto dto, string currentUser)
    {
        var source = await beasContext.WarehouseRules.AsNoTracking()
                         .FirstOrDefaultAsync(x => x.Code == code && x.Type == type)
                     ?? throw new EntityNotFoundException("WAREHOUSE_RULE", code, type);

        // Only the code comes from the request. The type always comes from the source, and a blank
        // description falls back to the source's description. A null code becomes an empty string
        // before Validate runs.
        var domain = new WarehouseRuleDomain
        {
            Code = (dto.Code ?? "").Trim(),
            Type = source.Type,
            Description = string.IsNullOrWhiteSpace(dto.Description)
                ? source.Description
                : dto.Description.Trim()
        };
        domain.Validate();
        // The same new-code rules as create apply here, so the copy's code must be unused across
        // all types.
        await ValidateNewCodeAsync(domain.Code, domain.Type);

        // Lines are read untracked in SortId-then-LineId order, which fixes the order in which new
        // line ids are handed out.
        var lines = await beasContext.WarehouseRuleLines.AsNoTracking()
            .Where(l => l.Code == code && l.Type == type)
            .OrderBy(l => l.SortId).ThenBy(l => l.LineId)
            .ToListAsync();

        // BeginAsync can return null, and every use of the transaction below checks for that.
        var transaction = await WarehouseRuleLineKeys.BeginAsync(beasContext);
        try
        {
            var now = DateTime.Now;
            beasContext.WarehouseRules.Add(new WarehouseRuleDB
            {
                Code = domain.Code,
                Type = domain.Type,
                Description = domain.Description,
                CreatedTimestamp = now,
                CreatedUser = currentUser,
                ModifiedTimestamp = now,
                ModifiedUser = currentUser
            });

            // Each copied line takes the next id in sequence. For example, with source lines
            // sorted as A, B and a first id of 50, A gets 50 and B gets 51, and each keeps its own
            // SortId.
            var nextLineId = await WarehouseRuleLineKeys.NextAsync(beasContext);
            foreach (var line in lines)
            {
                beasContext.WarehouseRuleLines.Add(
                    WarehouseRuleLineMapper.Copy(line, domain.Code, domain.Type, nextLineId++, line.SortId, currentUser, now));
            }

            await beasContext.SaveChangesAsync();
            // The commit comes only after the rule and all of its lines are saved. If anything
            // throws first, the finally block disposes the uncommitted transaction, which rolls
            // back its work.
            if (transaction is not null)
            {
                await transaction.CommitAsync();
            }

            return (await GetByKeyAsync(domain.Code, domain.Type))!;
        }
        finally
        {
            if (transaction is not null)
            {
                await transaction.DisposeAsync();
            }
        }
    }

    /// <summary>
    /// Für Artikelregeln (Type I) muss der Regel-Code schon als Artikel existieren.
    /// Außerdem darf der Code über alle Regeltypen hinweg noch nicht vergeben sein.
    /// </summary>
    private async Task ValidateNewCodeAsync(string code, string type)
    {
        if (type == "I"
            && !await beasContext.Items.AsNoTracking().AnyAsync(i => i.ItemCode == code))
        {
            throw FieldValidationException.ReferenceNotFound("Code", "ITEM", code);
        }

        // Matching on code alone means that, for example, code X already stored as type G blocks
        // creating X as type I.
        if (await beasContext.WarehouseRules.AsNoTracking().AnyAsync(x => x.Code == code))
        {
            throw new BusinessRuleException(
                code: "WAREHOUSE_RULE_EXISTS",
                messageKey: "SYSTEM.MESSAGES.ERRORS.WAREHOUSE_RULE_EXISTS",
                englishMessage: $"A warehouse rule with code '{code}' exists already.")
            {
                Params = new Dictionary<string, object?> { ["code"] = code },
                MessageParams = new Dictionary<string, object?> { ["code"] = code }
            };
        }
    }
}
