/*
 * Manages calculation schemas: it reads them as DTOs, creates, updates, deletes and duplicates
 * them, reports where they are used, and rebuilds the standard schema "Std" from the
 * StandardCostTypes template. Create and update turn the DTO into a domain object for validation,
 * then ApplyDomain copies its values onto the database entity before SaveChangesAsync. Duplicate
 * and restore run inside OverheadCostKeys.WriteAsync and take new overhead cost ids from
 * OverheadCostKeys.NextAsync. Both then call RemapUserFormulas so the 25 user formula slots point
 * at the resulting overhead cost ids. Delete removes a schema's overhead costs and material group
 * surcharges together with its header.
 */
using System.Linq.Expressions;
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.CalculationSchema;
using BeasBusiness.Mappings.Entities.OverheadCost;
using BeasBusiness.Models.CalculationSchema;
using BeasBusiness.Models.Item.MaterialGroup;
using BeasBusiness.Models.OverheadCost;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Others.Shared.Translation;
using BeasBusiness.Services.Implementations.Entities.OverheadCost;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.CalculationSchema;

public partial class CalculationSchemasService : ICalculationSchemasRepository
{
    /// <summary>
    /// Read path with no tracking, projected through the mapper; GetByKeyAsync, DuplicateAsync and
    /// RestoreStandardAsync return their results through it, so callers see the saved rows.
    /// </summary>
    public IQueryable<global::BeasBusiness.Models.CalculationSchema.CalculationSchemaDto> Get() => beasContext.CalculationSchemas.AsNoTracking().Select(global::BeasBusiness.Mappings.Entities.CalculationSchema.CalculationSchemaMapper.FromDbToDto);
	private const string StandardDescription = "Standard";

	// The standard schema's texts arrive untranslated (German) from the template;
	// the localisation is applied at restore time.
	private const string GermanLanguage = "D";

	private readonly BeasDbContext beasContext;

	private readonly IDesktopDictionaryProvider dictionary;

	public CalculationSchemasService(BeasDbContext beasContext, IDesktopDictionaryProvider? dictionary = null)
	{
		this.beasContext = beasContext;
		// Without an injected provider, the translator reads its texts from the same database
		// context.
		this.dictionary = dictionary ?? new DesktopDictionaryProvider(beasContext);
	}

	public async Task<CalculationSchemaDto?> GetByKeyAsync(string code)
		=> await Get().FirstOrDefaultAsync(x => x.Code == code);

	/// <summary>
	/// Order matters: validation runs first, then formula normalization, then the uniqueness check,
	/// so invalid input fails before any database lookup on the code.
	/// </summary>
	public async Task<CalculationSchemaDto> CreateAsync(CalculationSchemaDto dto, string currentUser)
	{
		var domain = dto.FromDtoToDomain();
		domain.Validate();
		// Passes an empty id set because a schema being created owns no overhead costs yet.
		domain.NormalizeAndValidateUserFormulas(new HashSet<int>(), await NamedResultSlotsAsync());

		var trimmedCode = domain.Code.Trim();

		// The check ignores case, so creating "std" fails when "Std" exists.
		if (await CodeIsTakenAsync(trimmedCode))
			throw new AlreadyExistsException("CALCULATION_SCHEMA", trimmedCode);

		// Created and modified stamps share one timestamp on a new row.
		var now = DateTime.Now;

		var dbEntity = new CalculationSchemaDB
		{
			Code = trimmedCode, CreatedTimestamp = now, CreatedUser = currentUser, ModifiedTimestamp = now, ModifiedUser = currentUser
		};

		ApplyDomain(dbEntity, domain);

		beasContext.CalculationSchemas.Add(dbEntity);
		await beasContext.SaveChangesAsync();

		return dbEntity.ToDto();
	}

	public async Task<CalculationSchemaDto> UpdateAsync(string code, CalculationSchemaDto dto, string currentUser)
	{
		// The key must equal the trimmed DTO code exactly and with case: "A1" against " A1 "
		// passes, but "a1" against "A1" throws.
		if (!string.Equals(code, dto.Code?.Trim(), StringComparison.Ordinal))
			throw new ArgumentException("Calculation schema code cannot be changed.");

		var domain = dto.FromDtoToDomain();
		domain.ValidateFields();

		if (await beasContext.CalculationSchemas.FirstOrDefaultAsync(x => x.Code == code) is not { } dbEntity)
			throw new EntityNotFoundException("CALCULATION_SCHEMA", code);

		// Flag validation compares the requested values with the stored ones, so it needs the
		// entity loaded first.
		domain.ValidateFlags(dbEntity.ToDto().FromDtoToDomain());

		// Stored object ids of slots 1 to 25 are captured here, before ApplyDomain overwrites
		// them, so normalization can compare old and new references.
		var storedObjectIds = Enumerable.Range(1, 25)
			.ToDictionary(index => index, index => dbEntity.ReadUserFormula(index).ObjectId);

		// Only this schema's overhead costs of Type 2 or 200 to 299 count as valid formula
		// targets.
		domain.NormalizeAndValidateUserFormulas(await OverheadCostIdsOfSchemaAsync(code), await NamedResultSlotsAsync(), storedObjectIds);

		ApplyDomain(dbEntity, domain);

		dbEntity.ModifiedTimestamp = DateTime.Now;
		dbEntity.ModifiedUser = currentUser;

		await beasContext.SaveChangesAsync();

		return dbEntity.ToDto();
	}

	public async Task DeleteAsync(string code)
	{
		if (await beasContext.CalculationSchemas.FirstOrDefaultAsync(x => x.Code == code) is not { } dbEntity)
			throw new EntityNotFoundException("CALCULATION_SCHEMA", code);

		// Later comparisons use the trimmed code, so a stored value padded with trailing spaces
		// still matches "Std" and the dependent rows.
		var trimmedCode = dbEntity.Code.Trim();

		if (trimmedCode == "Std")
			throw new BusinessRuleException("CALC_SCHEMA_STD_PROTECTED",
				"SYSTEM.MESSAGES.ERRORS.CALC_SCHEMA_STD_PROTECTED",
				"The standard calculation schema 'Std' cannot be deleted.")
			{
				Params = new Dictionary<string, object?> { ["key"] = trimmedCode },
				MessageParams = new Dictionary<string, object?> { ["key"] = trimmedCode }
			};

		// Only work order positions and precalculations block deletion; items, short variants and
		// batch calculations counted by GetUsageAsync do not.
		var workOrders = await beasContext.WorkOrdersPositions.CountAsync(x => x.SchemaId == trimmedCode);
		var precalculations = await beasContext.Precalculations.CountAsync(x => x.SchemaId == trimmedCode);

		if (workOrders > 0 || precalculations > 0)
		{
			var inUseParams = new Dictionary<string, object?>
			{
				["key"] = trimmedCode,
				["workOrders"] = workOrders,
				["precalculations"] = precalculations
			};

			throw new BusinessRuleException("CALC_SCHEMA_IN_USE", "SYSTEM.MESSAGES.ERRORS.CALC_SCHEMA_IN_USE",
				$"Calculation schema '{trimmedCode}' is used by {workOrders} work order positions and {precalculations} precalculations.")
			{
				Params = inUseParams,
				MessageParams = inUseParams
			};
		}

		// Dependent overhead costs and surcharges are removed in the same SaveChangesAsync as the
		// header.
		beasContext.OverheadCosts.RemoveRange(await beasContext.OverheadCosts.Where(x => x.SchemaId == trimmedCode).ToListAsync());
		beasContext.MaterialGroupSurcharges.RemoveRange(await beasContext.MaterialGroupSurcharges.Where(x => x.SchemaId == trimmedCode).ToListAsync());
		beasContext.CalculationSchemas.Remove(dbEntity);

		await beasContext.SaveChangesAsync();
	}

	public async Task<CalculationSchemaUsageDto> GetUsageAsync(string code)
	{
		if (!await beasContext.CalculationSchemas.AsNoTracking().AnyAsync(x => x.Code == code))
			throw new EntityNotFoundException("CALCULATION_SCHEMA", code);

		// A one-element code list, so the single usage entry is at index 0.
		var usages = await UsagesOfAsync([code], await SetupDefaultSchemasAsync());

		return usages[0];
	}

	private async Task<bool> CodeIsTakenAsync(string code)
	{
		var upperCode = code.ToUpper();

		// Both sides are upper-cased, making the existence test case-insensitive.
		return await beasContext.CalculationSchemas.AsNoTracking().AnyAsync(x => x.Code.ToUpper() == upperCode);
	}

	private async Task<List<string>> SetupDefaultSchemasAsync()
	{
		// Only setup rows with a blank user are read, i.e. the global values of the two schema
		// variables.
		return await beasContext.BeasSysSetup.AsNoTracking()
			.Where(s => (s.VariableId == "kalk_schema" ||
						s.VariableId == "kalk_bschema") &&
						s.User.Trim() == "")
			.Select(s => s.Value)
			.ToListAsync();
	}

	/// <summary>
	/// The result list lines up with codes by index, with one entry per code. Each source table is
	/// grouped and counted per schema in the database, and the counts are then mapped back through
	/// IndexOfCode.
	/// </summary>
	private async Task<List<CalculationSchemaUsageDto>> UsagesOfAsync(IReadOnlyList<string> codes, IReadOnlyCollection<string> setupDefaults)
	{
		var usages = codes.Select(code => new CalculationSchemaUsageDto
		{
			IsSetupDefault = setupDefaults.Any(value => value?.Trim() == code.Trim())
		}).ToList();

		// With no codes, an empty list returns before any query runs.
		if (codes.Count == 0)
			return usages;

		var keys = codes.ToList();

		var workOrders = await CountPerSchemaAsync(beasContext.WorkOrdersPositions.AsNoTracking()
			.Where(x => keys.Contains(x.SchemaId))
			.Select(x => x.SchemaId));

		foreach (var row in workOrders)
			if (IndexOfCode(codes, row.Schema) is { } index)
				usages[index].WorkOrders += row.Count;

		var precalculations = await CountPerSchemaAsync(beasContext.Precalculations.AsNoTracking()
			.Where(x => keys.Contains(x.SchemaId))
			.Select(x => x.SchemaId));

		foreach (var row in precalculations)
			if (IndexOfCode(codes, row.Schema) is { } index)
				usages[index].Precalculations += row.Count;

		var items = await CountPerSchemaAsync(beasContext.Items.AsNoTracking()
			.Where(x => keys.Contains(x.CalculationSchemaCode))
			.Select(x => x.CalculationSchemaCode));

		foreach (var row in items)
			if (IndexOfCode(codes, row.Schema) is { } index)
				usages[index].Items += row.Count;

		var shortVariants = await CountPerSchemaAsync(beasContext.ShortVariants.AsNoTracking()
			.Where(x => keys.Contains(x.CalculationSchema))
			.Select(x => x.CalculationSchema));

		foreach (var row in shortVariants)
			if (IndexOfCode(codes, row.Schema) is { } index)
				usages[index].ShortVariants += row.Count;

		// Batch calculations are grouped by both schema columns together. A group adds to the
		// first code's entry, and also to the purchased code's entry when that is a different
		// code. Example: SchemaId "A" with PurchasedSchemaId "A" adds once to A, while "A" with
		// "B" adds to both.
		var batchCalculations = await beasContext.BatchCalculations.AsNoTracking()
			.Where(x => keys.Contains(x.SchemaId) || keys.Contains(x.PurchasedSchemaId))
			.GroupBy(x => new { x.SchemaId, x.PurchasedSchemaId })
			.Select(group => new { group.Key.SchemaId, group.Key.PurchasedSchemaId, Count = group.Count() })
			.ToListAsync();

		foreach (var row in batchCalculations)
		{
			var schemaIndex = IndexOfCode(codes, row.SchemaId);
			var purchasedIndex = IndexOfCode(codes, row.PurchasedSchemaId);

			if (schemaIndex is { } index)
				usages[index].BatchCalculations += row.Count;

			// The inequality test stops a group whose two columns name the same code from being
			// counted twice.
			if (purchasedIndex is { } purchased && purchased != schemaIndex)
				usages[purchased].BatchCalculations += row.Count;
		}

		return usages;
	}

	private static Task<List<SchemaCount>> CountPerSchemaAsync(IQueryable<string> schemaIds)
	{
		return schemaIds.GroupBy(schemaId => schemaId)
			.Select(group => new SchemaCount(group.Key, group.Count()))
			.ToListAsync();
	}

	/// <summary>
	/// Ignores trailing spaces and tries an exact-case match over all codes before a
	/// case-insensitive pass. Example: with codes ["STD", "Std"] and value "Std  ", the first pass
	/// returns 1; with codes ["STD"] it returns 0 from the second pass.
	/// </summary>
	private static int? IndexOfCode(IReadOnlyList<string> codes, string? value)
	{
		if (value == null)
			return null;

		var trimmedValue = value.TrimEnd();

		for (var index = 0; index < codes.Count; index++)
			if (string.Equals(codes[index].TrimEnd(), trimmedValue, StringComparison.Ordinal))
				return index;

		for (var index = 0; index < codes.Count; index++)
			if (string.Equals(codes[index].TrimEnd(), trimmedValue, StringComparison.OrdinalIgnoreCase))
				return index;

		return null;
	}

	private sealed record SchemaCount(string Schema, int Count);

	public async Task<CalculationSchemaDto> DuplicateAsync(string sourceCode, CalculationSchemaDuplicateDto dto, string currentUser)
	{
		var trimmedSource = sourceCode.Trim();
		// A missing target code becomes empty so the Required check reports it.
		var trimmedTarget = dto.Code?.Trim() ?? string.Empty;

		new FieldErrors()
			.Required("Code", trimmedTarget).MaxLength("Code", trimmedTarget, 20)
			.MaxLength("Description", dto.Description, 255)
			.ThrowIfAny();

		if (await beasContext.CalculationSchemas.AsNoTracking().FirstOrDefaultAsync(x => x.Code == trimmedSource) is not { } source)
			throw new EntityNotFoundException("CALCULATION_SCHEMA", trimmedSource);

		if (await CodeIsTakenAsync(trimmedTarget))
			throw new AlreadyExistsException("CALCULATION_SCHEMA", trimmedTarget);

		// The copy work happens inside OverheadCostKeys.WriteAsync, which also wraps id
		// allocation.
		await OverheadCostKeys.WriteAsync(beasContext, async () =>
		{
			var now = DateTime.Now;
			var copy = CopyHeader(source, trimmedTarget, dto.Description ?? source.Description, currentUser, now);

			// Source types are ordered by SortOrder and then BuchNrId, so new ids follow that
			// order. Example: ids 7 (sort 1) and 3 (sort 2) with next id 100 map 7 to 100 and 3 to
			// 101.
			var sourceTypes = await beasContext.OverheadCosts.AsNoTracking()
				.Where(x => x.SchemaId == trimmedSource)
				.OrderBy(x => x.SortOrder)
				.ThenBy(x => x.BuchNrId)
				.ToListAsync();

			var newIds = new Dictionary<int, int>();
			var newId = await OverheadCostKeys.NextAsync(beasContext);

			foreach (var type in sourceTypes)
			{
				newIds[type.BuchNrId] = newId;
				beasContext.OverheadCosts.Add(type.Copy(newId, trimmedTarget, type.Designation, currentUser, now));
				newId++;
			}

			// Copied formula references switch to the new ids; a reference to an id outside the
			// copied set is cleared.
			RemapUserFormulas(copy, newIds);
			beasContext.CalculationSchemas.Add(copy);

			var sourceSurcharges = await beasContext.MaterialGroupSurcharges.AsNoTracking()
				.Where(x => x.SchemaId == trimmedSource)
				.ToListAsync();

			// A surcharge is copied only if its EntryNumber is one of the copied overhead cost
			// ids, and it takes that id's new value.
			foreach (var surcharge in sourceSurcharges.Where(x => newIds.ContainsKey(x.EntryNumber)))
				beasContext.MaterialGroupSurcharges.Add(CopySurcharge(surcharge, trimmedTarget, newIds[surcharge.EntryNumber]));

			await beasContext.SaveChangesAsync();
		});

		return Get().First(x => x.Code == trimmedTarget);
	}

	public async Task<CalculationSchemaDto> RestoreStandardAsync(string currentUser)
	{
		var standardCode = "Std";
		// The translator is built before the write block, so dictionary lookups happen outside it.
		var translate = await StandardTextTranslatorAsync();

		await OverheadCostKeys.WriteAsync(beasContext, async () =>
		{
			var now = DateTime.Now;

			var header = await beasContext.CalculationSchemas.FirstOrDefaultAsync(x => x.Code == standardCode);

			if (header == null)
			{
				header = new CalculationSchemaDB
				{
					Code = standardCode,
					Description = StandardDescription,
					CreatedTimestamp = now,
					CreatedUser = currentUser,
					ModifiedTimestamp = now,
					ModifiedUser = currentUser
				};

				beasContext.CalculationSchemas.Add(header);
			}

			// Tracked rows of "Std", keyed by id; each row matched to a template entry is removed
			// from this map, and whatever remains is deleted afterwards.
			var standardTypes = await beasContext.OverheadCosts
				.Where(x => x.SchemaId == standardCode)
				.ToDictionaryAsync(x => x.BuchNrId);

			var templateIds = StandardCostTypes.All.Select(x => x.BuchNrId).ToList();
			// Template ids already used by other schemas cannot be given to "Std" and must be
			// replaced.
			var occupied = await beasContext.OverheadCosts.AsNoTracking()
				.Where(x => templateIds.Contains(x.BuchNrId) && x.SchemaId != standardCode)
				.Select(x => x.BuchNrId)
				.ToListAsync();

			var takenIds = occupied.ToHashSet();
			var nextNew = await OverheadCostKeys.NextAsync(beasContext);
			var keptIds = new HashSet<int>();

			foreach (var template in StandardCostTypes.All)
			{
				var designation = translate(template.Designation);

				var id = takenIds.Contains(template.BuchNrId)
					? StandInId(template, designation, standardTypes, templateIds, keptIds) ?? nextNew++
					: template.BuchNrId;

				keptIds.Add(id);

				var target = template.ToDb(id, standardCode, designation, translate(template.Question));

				// An existing row takes the template values in place; otherwise a new row is
				// added.
				if (standardTypes.Remove(id, out var stored))
					beasContext.Entry(stored).CurrentValues.SetValues(target);
				else
					beasContext.OverheadCosts.Add(target);
			}

			// Rows the restored baseline never defined are removed: a type the
			// template does not know belongs to no baseline and must not survive
			// in it.
			var removedIds = standardTypes.Keys.ToList();
			beasContext.OverheadCosts.RemoveRange(standardTypes.Values);

			if (removedIds.Count > 0)
			{
				// Surcharges hanging off the deleted overhead cost ids are removed with them.
				var removedSurcharges = await beasContext.MaterialGroupSurcharges
					.Where(x => x.SchemaId == standardCode && removedIds.Contains(x.EntryNumber))
					.ToListAsync();

				beasContext.MaterialGroupSurcharges.RemoveRange(removedSurcharges);
			}

			// Uses an identity map, so formulas that point at kept ids stay unchanged and all
			// other references are cleared.
			RemapUserFormulas(header, keptIds.ToDictionary(id => id));

			await beasContext.SaveChangesAsync();
		});

		return Get().First(x => x.Code == standardCode);
	}

	/// <summary>
	/// Chooses a row of the same Type whose id is neither a template id nor already kept, matching
	/// by sort order or by trimmed designation. When several qualify, it takes the lowest id; it
	/// returns null when none does.
	/// </summary>
	private static int? StandInId(StandardCostTypeTemplate template, string designation,
		IReadOnlyDictionary<int, OverheadCostDB> standardTypes, IReadOnlyCollection<int> templateIds, IReadOnlySet<int> keptIds)
	{
		return standardTypes.Values
			.Where(row => row.Type == template.Type && !templateIds.Contains(row.BuchNrId) && !keptIds.Contains(row.BuchNrId))
			.Where(row => row.SortOrder == template.SortOrder || row.Designation?.Trim() == designation.Trim())
			.OrderBy(row => row.BuchNrId)
			.Select(row => (int?)row.BuchNrId)
			.FirstOrDefault();
	}

	private async Task<IReadOnlySet<int>> OverheadCostIdsOfSchemaAsync(string code)
	{
		var ids = await beasContext.OverheadCosts.AsNoTracking()
			.Where(x => x.SchemaId == code && (x.Type == 2 || (x.Type >= 200 && x.Type <= 299)))
			.Select(x => x.BuchNrId)
			.ToListAsync();

		return ids.ToHashSet();
	}

	private async Task<IReadOnlySet<int>> NamedResultSlotsAsync()
	{
		// The ids of the named post-calculation result slots are the keys of the map read from the
		// database.
		return (await PostCalculationResultNames.ReadAsync(beasContext)).Keys.ToHashSet();
	}

	private async Task<Func<string, string>> StandardTextTranslatorAsync()
	{
		// Asks the dictionary provider for the setup language; German template texts pass through
		// unchanged.
		var language = await dictionary.SetupLanguageAsync();

		// Grouping by German text keeps a German text that occurs more than once from breaking
		// ToDictionary; the first English text wins.
		var englishByGerman = StandardCostTypes.All
			.SelectMany(template => new[] { (template.Designation, template.DesignationEnglish), (template.Question, template.QuestionEnglish) })
			.GroupBy(pair => pair.Item1)
			.ToDictionary(group => group.Key, group => group.First().Item2);

		if (language == GermanLanguage)
			return text => text;

		var wholeText = await dictionary.WholeTextAsync(language);

		// Blank text is returned as is; otherwise the language's dictionary text is used, and the
		// template's English text applies when the lookup yields null.
		return text => !string.IsNullOrWhiteSpace(text) ? wholeText(text) ?? englishByGerman[text] : text;
	}

/// <summary>
/// Walks slots 1 to 25 and rewrites each one that holds a positive object id, using the given
/// old-to-new id map.
/// </summary>
private static void RemapUserFormulas(CalculationSchemaDB header, IReadOnlyDictionary<int, int> newIds)
	{
		for (var index = 1; index <= 25; index++)
		{
			var formula = header.ReadUserFormula(index);

			if (formula.ObjectId is not { } oldId || oldId <= 0)
				continue;

			if (newIds.TryGetValue(oldId, out var mapped))
				formula.ObjectId = mapped;
			else
			{
				// The overhead was not copied: the reference is dropped rather
				// than left dangling.
				formula.Text = null;
				formula.ObjectId = null;
				formula.Value = null;
			}

			header.WriteUserFormula(formula);
		}
	}

	/// <summary>
	/// Copies the descriptive fields, the flags and all 25 user formula slots from the source,
	/// while the audit fields get the new user and time.
	/// </summary>
	private static CalculationSchemaDB CopyHeader(CalculationSchemaDB source, string code, string? description, string currentUser, DateTime now)
	{
		var copy = new CalculationSchemaDB
		{
			Code = code,
			Description = description,
			Info = source.Info,
			UDF1 = source.UDF1,
			UDF2 = source.UDF2,
			UDF3 = source.UDF3,
			UDF4 = source.UDF4,
			CalculateSubassembly = source.CalculateSubassembly,
			SchemaBySubassembly = source.SchemaBySubassembly,
			LockChange = source.LockChange,
			DisableSchemaView = source.DisableSchemaView,
			CalculateAutomatic = source.CalculateAutomatic,
			NoBestOffers = source.NoBestOffers,
			UseActualPrice = source.UseActualPrice,
			CreatedTimestamp = now,
			CreatedUser = currentUser,
			ModifiedTimestamp = now,
			ModifiedUser = currentUser
		};

		for (var index = 1; index <= 25; index++)
			copy.WriteUserFormula(source.ReadUserFormula(index));

		return copy;
	}

	/// <summary>
	/// Copies a surcharge's values under the target schema and the remapped entry number.
	/// </summary>
	private static MaterialGroupSurchargeDB CopySurcharge(MaterialGroupSurchargeDB source, string schemaId, int entryNumber)
	{
		return new MaterialGroupSurchargeDB
		{
			MaterialGroupCode = source.MaterialGroupCode,
			SchemaId = schemaId,
			EntryNumber = entryNumber,
			FullCostsSurchargePercent = source.FullCostsSurchargePercent,
			MarginalCostsPercent = source.MarginalCostsPercent,
			FullCostsPercent = source.FullCostsPercent,
			MarketCostsPercent = source.MarketCostsPercent,
			MarginalCostsValue = source.MarginalCostsValue,
			FullCostsValue = source.FullCostsValue,
			FullCostsAccount = source.FullCostsAccount,
			MarginalCostsAccount = source.MarginalCostsAccount,
			AccountF = source.AccountF
		};
	}

	/// <summary>
	/// Stores each boolean flag in its integer column as 1 or 0.
	/// </summary>
	private static void ApplyDomain(CalculationSchemaDB dbEntity, CalculationSchemaDomain domain)
	{
		dbEntity.Description = domain.Description;
		dbEntity.Info = domain.Info;
		dbEntity.UDF1 = domain.UDF1;
		dbEntity.UDF2 = domain.UDF2;
		dbEntity.UDF3 = domain.UDF3;
		dbEntity.UDF4 = domain.UDF4;
		dbEntity.CalculateSubassembly = domain.CalculateSubassembly ? 1 : 0;
		dbEntity.SchemaBySubassembly = domain.SchemaBySubassembly ? 1 : 0;
		dbEntity.LockChange = domain.LockChange ? 1 : 0;
		dbEntity.DisableSchemaView = domain.DisableSchemaView ? 1 : 0;
		dbEntity.CalculateAutomatic = domain.CalculateAutomatic ? 1 : 0;
		dbEntity.NoBestOffers = domain.NoBestOffers ? 1 : 0;
		dbEntity.UseActualPrice = domain.UseActualPrice ? 1 : 0;

		// With null UserFormulas, no slot is written and the stored formulas stay as they are.
		foreach (var formula in domain.UserFormulas ?? [])
			dbEntity.WriteUserFormula(formula);
	}
}
