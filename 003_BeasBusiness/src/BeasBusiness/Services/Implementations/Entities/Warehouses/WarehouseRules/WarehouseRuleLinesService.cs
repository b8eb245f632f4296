using System.ComponentModel.DataAnnotations;
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.Warehouse.WarehouseRule;
using BeasBusiness.Models.BinLocation;
using BeasBusiness.Models.BusinessPartner;
using BeasBusiness.Models.Project;
using BeasBusiness.Models.Warehouse;
using BeasBusiness.Models.Warehouse.WarehouseRule;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Others.Exceptions;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Warehouses.WarehouseRules;

/// <summary>
/// Service over the warehouse rule lines: read, create, update, delete,
/// copy and reorder, validating the referenced rule, warehouses, business
/// partner, project and target bin.
/// </summary>
public partial class WarehouseRuleLinesService : IWarehouseRuleLinesRepository
{
    public IQueryable<global::BeasBusiness.Models.Warehouse.WarehouseRule.WarehouseRuleLineDto> Get() => beasContext.WarehouseRuleLines.AsNoTracking().Select(global::BeasBusiness.Mappings.Entities.Warehouse.WarehouseRule.WarehouseRuleLineMapper.FromDbToDto);
	// "0" (or no value) means the warehouse has no BEAS bin type.
	private const string NoBeasBinType = "0";

	private readonly BeasDbContext beasContext;

	public WarehouseRuleLinesService(BeasDbContext beasContext)
	{
		this.beasContext = beasContext;
	}

	/// <summary>
	/// Reads the line through the projection, then loads its bin code script
	/// with a second query.
	/// </summary>
	public async Task<WarehouseRuleLineDto?> GetByKeyAsync(string code, string type, int lineId)
	{
		var line = await Get().FirstOrDefaultAsync(x => x.Code == code && x.Type == type && x.LineId == lineId);
		if (line == null)
		{
			return null;
		}
		// The projection from Get() does not carry the script, so it is read here with the same
		// key; without this the returned line has no script.
		line.BinCodeScript = await beasContext.WarehouseRuleLines.AsNoTracking()
			.Where(x => x.Code == code && x.Type == type && x.LineId == lineId)
			.Select(x => x.BinCodeScript)
			.FirstOrDefaultAsync();
		return line;
	}

	/// <summary>
	/// Creates a line in an existing rule: takes the next free LineID from
	/// WarehouseRuleLineKeys and SortID = highest SortID of the rule + 1
	/// (1 when the rule has no sorted lines), without renumbering the other
	/// lines. The creation and modification audit are filled with the current
	/// user and time; Bitmap and ColorId get their defaults when omitted.
	/// The references are validated by PrepareAsync.
	/// </summary>
	public async Task<WarehouseRuleLineDto?> CreateAsync(WarehouseRuleLineDto dto, string? currentUser)
	{
		string code = (dto.Code ?? "").Trim();
		string type = (dto.Type ?? "").Trim().ToUpperInvariant();
		bool ruleExists = await beasContext.WarehouseRules.AsNoTracking()
			.AnyAsync(x => x.Code == code && x.Type == type);
		if (!ruleExists)
		{
			throw FieldValidationException.ReferenceNotFound(nameof(dto.Code), "WAREHOUSE_RULE", code);
		}
		var domain = WarehouseRuleLineMapper.FromDtoToDomain(dto);
		await PrepareAsync(domain);

		// The LineID reservation and the insert share this transaction, so when it exists, a
		// failed save does not commit the reserved key. BeginAsync may return null, hence the
		// checks before each commit.
		await using var transaction = await WarehouseRuleLineKeys.BeginAsync(beasContext);
		int lineId = await WarehouseRuleLineKeys.NextAsync(beasContext);
		// MaxAsync over a nullable column yields null when the rule has no lines or none has a
		// SortID, so the new line gets SortID 1. Example: lines with SortIDs 1, 2 and 5 give the
		// new line 6; the gap is left as it is.
		int? maxSortId = await beasContext.WarehouseRuleLines.AsNoTracking()
			.Where(x => x.Code == code && x.Type == type)
			.MaxAsync(x => x.SortId);
		// One timestamp for both audits, so a new line shows equal creation and modification
		// times.
		var now = DateTime.Now;
		var dbEntity = new WarehouseRuleLineDB
		{
			Code = code,
			Type = type,
			LineId = lineId,
			SortId = (maxSortId ?? 0) + 1,
			CreatedTimestamp = now,
			CreatedUser = currentUser,
			ModifiedTimestamp = now,
			ModifiedUser = currentUser,
		};
		domain.Bitmap ??= "bmp\\formel.png";
		domain.ColorId ??= 0;
		WarehouseRuleLineMapper.ApplyDomain(dbEntity, domain);
		beasContext.WarehouseRuleLines.Add(dbEntity);
		await beasContext.SaveChangesAsync();
		if (transaction != null)
		{
			await transaction.CommitAsync();
		}
		return await GetByKeyAsync(code, type, lineId);
	}

	/// <summary>
	/// Replaces the editable fields of an existing line. ProductionLine is
	/// cleared when the target warehouse changes; omitted Bitmap and ColorId
	/// keep the stored values. The modification audit is updated, the
	/// creation audit never. Validates as CreateAsync does.
	/// </summary>
	public async Task<WarehouseRuleLineDto?> UpdateAsync(string code, string type, int lineId, WarehouseRuleLineDto dto, string? currentUser)
	{
		var dbEntity = await FindAsync(code, type, lineId);
		var domain = WarehouseRuleLineMapper.FromDtoToDomain(dto);
		await PrepareAsync(domain);
		// Compared with the stored value trimmed, so a difference only in trailing padding does
		// not count as a change of target warehouse.
		if (domain.ToWarehouseCode != dbEntity.ToWarehouseCode?.Trim())
		{
			// ProductionLine is cleared because it belongs to the old target warehouse.
			dbEntity.ProductionLine = null;
		}
		// Unlike CreateAsync, an omitted Bitmap or ColorId keeps the stored value instead of
		// falling back to the defaults.
		domain.Bitmap ??= dbEntity.Bitmap;
		domain.ColorId ??= dbEntity.ColorId;
		WarehouseRuleLineMapper.ApplyDomain(dbEntity, domain);
		dbEntity.ModifiedTimestamp = DateTime.Now;
		dbEntity.ModifiedUser = currentUser;
		await beasContext.SaveChangesAsync();
		return await GetByKeyAsync(code, type, lineId);
	}

	/// <summary>
	/// Removes the line for good.
	/// </summary>
	public async Task DeleteAsync(string code, string type, int lineId)
	{
		var dbEntity = await FindAsync(code, type, lineId);
		beasContext.WarehouseRuleLines.Remove(dbEntity);
		await beasContext.SaveChangesAsync();
	}

	/// <summary>
	/// Copies a line into the same rule with a new LineID, placed right after
	/// the source line; the rule's lines are then renumbered.
	/// </summary>
	public async Task<WarehouseRuleLineDto?> CopyAsync(string code, string type, int lineId, string? currentUser)
	{
		var source = await FindAsync(code, type, lineId);

		await using var transaction = await WarehouseRuleLineKeys.BeginAsync(beasContext);
		int newLineId = await WarehouseRuleLineKeys.NextAsync(beasContext);
		var now = DateTime.Now;
		var copy = WarehouseRuleLineMapper.Copy(source, source.Code, source.Type, newLineId, null, currentUser, now);
		var lines = await LinesInOrderAsync(code, type);
		// FindIndex cannot return -1 here, because the source was just found in the same rule; the
		// copy goes right after it. Example: source at position 2 of 4 makes the copy position 3
		// and shifts the old 3 and 4 to 4 and 5.
		lines.Insert(lines.FindIndex(x => x.LineId == lineId) + 1, copy);
		// The copy is added to the context separately, because inserting it in the list alone does
		// not make EF Core track it.
		beasContext.WarehouseRuleLines.Add(copy);
		// Renumber runs after the insert so every line from the copy onward moves down by one and
		// the order stays dense.
		Renumber(lines, currentUser, now);
		await beasContext.SaveChangesAsync();
		if (transaction != null)
		{
			await transaction.CommitAsync();
		}
		return await GetByKeyAsync(code, type, newLineId);
	}

	/// <summary>
	/// Reorders a rule's lines: every line gets SortID = its position, dense
	/// 1..N. Lines of the rule missing from OrderedLineIds keep their relative
	/// order right after the listed ones. Fails when the rule does not exist
	/// or OrderedLineIds repeats a LineID or names one outside the rule.
	/// Audit as UpdateAsync's, only on the lines whose SortID changes.
	/// </summary>
	public async Task ReorderAsync(WarehouseRuleLineReorderDto dto, string? currentUser)
	{
		if (dto.OrderedLineIds == null)
		{
			throw FieldValidationException.Required(nameof(dto.OrderedLineIds));
		}
		string code = (dto.Code ?? "").Trim();
		string type = (dto.Type ?? "").Trim().ToUpperInvariant();
		bool ruleExists = await beasContext.WarehouseRules.AsNoTracking()
			.AnyAsync(x => x.Code == code && x.Type == type);
		if (!ruleExists)
		{
			throw FieldValidationException.ReferenceNotFound(nameof(dto.Code), "WAREHOUSE_RULE", code);
		}
		var lines = await LinesInOrderAsync(code, type);
		// ToDictionary throws on a repeated key, and LineIDs are unique within a rule, so this
		// holds one entry per line.
		var byId = lines.ToDictionary(x => x.LineId);
		var unknown = dto.OrderedLineIds.Where(id => !byId.ContainsKey(id)).ToList();
		// A duplicate LineID would give one line two positions, so a shorter distinct count is
		// rejected. The message lists only unknown IDs, and so it is empty when the only problem
		// is a repeat.
		if (unknown.Count > 0 || dto.OrderedLineIds.Distinct().Count() != dto.OrderedLineIds.Count)
		{
			throw new ValidationException(new ValidationResult(
				$"OrderedLineIds must be distinct lines of warehouse rule '{code}'; not in it: {string.Join(", ", unknown)}.",
				new[] { nameof(dto.OrderedLineIds) }), null, null);
		}
		var ordered = dto.OrderedLineIds.Select(id => byId[id]).ToList();
		// Unlisted lines keep the relative order from LinesInOrderAsync. Example: lines 10, 20 and
		// 30 with the list [30] give 30, 10, 20 and then SortIDs 1, 2, 3.
		ordered.AddRange(lines.Where(line => !dto.OrderedLineIds.Contains(line.LineId)));
		Renumber(ordered, currentUser, DateTime.Now);
		await beasContext.SaveChangesAsync();
	}

	private async Task<WarehouseRuleLineDB> FindAsync(string code, string type, int lineId)
	{
		return await beasContext.WarehouseRuleLines.FirstOrDefaultAsync(x => x.Code == code && x.Type == type && x.LineId == lineId)
			?? throw new EntityNotFoundException("WAREHOUSE_RULE_LINE", code, type, lineId);
	}

	/// <summary>
	/// The rule's lines ordered by SortID (lines without one first), then
	/// LineID, loaded with tracking so they can then be updated in place.
	/// </summary>
	private async Task<List<WarehouseRuleLineDB>> LinesInOrderAsync(string code, string type)
	{
		// The ordering runs in memory after the load; lines without a SortID come first because of
		// int.MinValue, and equal SortIDs are split by LineID so the order is stable.
		return (await beasContext.WarehouseRuleLines.Where(x => x.Code == code && x.Type == type).ToListAsync())
			.OrderBy(x => x.SortId ?? int.MinValue)
			.ThenBy(x => x.LineId)
			.ToList();
	}

	/// <summary>
	/// SortID = 1..N by position, fixing the stored SortID when it differs
	/// (and stamping the audit) only there.
	/// </summary>
	private static void Renumber(IReadOnlyList<WarehouseRuleLineDB> ordered, string? currentUser, DateTime now)
	{
		for (int i = 0; i < ordered.Count; i++)
		{
			int sortId = i + 1;
			// Lines already at the right position are left untouched, so their audit does not
			// change and they are not saved.
			if (ordered[i].SortId != sortId)
			{
				ordered[i].SortId = sortId;
				ordered[i].ModifiedTimestamp = now;
				ordered[i].ModifiedUser = currentUser;
			}
		}
	}

	/// <summary>
	/// Applies the domain rules and validation, then checks the references:
	/// WarehouseCode/FromWarehouseCode/ToWarehouseCode -> WAREHOUSE,
	/// CardCode -> BUSINESS_PARTNER, ProjectCode -> PROJECT. ToBinCode: see
	/// TargetBinAsync.
	/// </summary>
	private async Task PrepareAsync(WarehouseRuleLineDomain domain)
	{
		domain.ApplyRules();
		domain.Validate();
		// ToWarehouseCode is checked before ToBinCode is resolved, so TargetBinAsync always sees
		// either a warehouse that exists or null.
		await EnsureWarehouseAsync(nameof(domain.ToWarehouseCode), domain.ToWarehouseCode);
		await EnsureWarehouseAsync(nameof(domain.WarehouseCode), domain.WarehouseCode);
		await EnsureWarehouseAsync(nameof(domain.FromWarehouseCode), domain.FromWarehouseCode);
		string? cardCode = domain.CardCode;
		if (cardCode != null && !await beasContext.BusinessPartners.AsNoTracking().AnyAsync(x => x.CardCode == cardCode))
		{
			throw FieldValidationException.ReferenceNotFound(nameof(domain.CardCode), "BUSINESS_PARTNER", cardCode);
		}
		string? projectCode = domain.ProjectCode;
		if (projectCode != null && !await beasContext.Projects.AsNoTracking().AnyAsync(x => x.Code == projectCode))
		{
			throw FieldValidationException.ReferenceNotFound(nameof(domain.ProjectCode), "PROJECT", projectCode);
		}
		string? toBinCode = domain.ToBinCode;
		if (toBinCode != null)
		{
			// May replace the code with null when the target warehouse has no bins, so the stored
			// ToBinCode can be null even when one was sent.
			domain.ToBinCode = await TargetBinAsync(domain.ToWarehouseCode, toBinCode);
		}
	}

	private async Task EnsureWarehouseAsync(string field, string? whsCode)
	{
		if (whsCode != null && !await beasContext.Warehouses.AsNoTracking().AnyAsync(w => w.WhsCode == whsCode))
		{
			throw FieldValidationException.ReferenceNotFound(field, "WAREHOUSE", whsCode);
		}
	}

	/// <summary>
	/// ToBinCode validation against the target warehouse. On a bin-enabled
	/// warehouse (BinActivated = 'Y') the code must name one of its bin
	/// locations; otherwise, on a warehouse with a BEAS bin type, one of its
	/// BEAS bin locations. On any other warehouse the code is dropped (null).
	/// An unknown bin fails with BIN_LOCATION.
	/// </summary>
	private async Task<string?> TargetBinAsync(string? whsCode, string binCode)
	{
		// With a null whsCode neither query matches, so the bin code is dropped rather than
		// rejected.
		bool sapBins = await beasContext.Warehouses.AsNoTracking().AnyAsync(w => w.WhsCode == whsCode && w.BinActivated == "Y");
		// A null BinType counts as "0", and both "0" and an empty string mean no BEAS bins. SAP
		// bins take precedence: the BEAS table is only read when the warehouse is not bin-enabled.
		bool beasBins = !sapBins && await beasContext.BeasWarehouses.AsNoTracking().AnyAsync(b => b.WhsCode == whsCode && (b.BinType ?? NoBeasBinType) != NoBeasBinType && (b.BinType ?? "") != "");
		if (!sapBins && !beasBins)
		{
			return null;
		}
		bool binExists = sapBins
			? await beasContext.BinLocations.AsNoTracking().AnyAsync(b => b.WhsCode == whsCode && b.BinCode == binCode)
			: await beasContext.BeasBinLocations.AsNoTracking().AnyAsync(b => b.WhsCode == whsCode && b.BinCode == binCode);
		if (!binExists)
		{
			throw FieldValidationException.ReferenceNotFound(nameof(WarehouseRuleLineDto.ToBinCode), "BIN_LOCATION", binCode);
		}
		return binCode;
	}
}
