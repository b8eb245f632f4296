using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.CalculationSchema;

/// <summary>
/// Validation and normalization of a standard calculation schema (STANDARD_CALS_SETUP).
///
/// Errors are bound to the member they concern, so each can be shown at its own field.
/// </summary>
internal partial class CalculationSchemaDomain
{
    /// <summary>
    /// The number of user formula rows a schema holds.
    /// </summary>
    public const int UserFormulaCount = 25;

    /// <summary>
    /// The highest value a user formula row with a cost type source may carry; the lowest is 1.
    /// </summary>
    public const int MaxUserFormulaValue = 21;

    public required string Code { get; set; }

    public string? Description { get; set; }

    public string? Info { get; set; }

    public string? UDF1 { get; set; }

    public string? UDF2 { get; set; }

    public string? UDF3 { get; set; }

    public string? UDF4 { get; set; }

    public bool CalculateSubassembly { get; set; }

    public bool SchemaBySubassembly { get; set; }

    public bool LockChange { get; set; }

    public bool DisableSchemaView { get; set; }

    public bool CalculateAutomatic { get; set; }

    public bool NoBestOffers { get; set; }

    public bool UseActualPrice { get; set; }

    public List<CalculationSchemaUserFormulaDto>? UserFormulas { get; set; }

    /// <summary>
    /// Field limits are checked before the flag rules, so a length error is thrown on its own,
    /// without the flag messages.
    /// </summary>
    public void Validate(CalculationSchemaDomain? stored = null)
    {
        ValidateFields();
        ValidateFlags(stored);
    }

    /// <summary>
    /// Collects every field error and throws them as one message, so the caller sees all limits at
    /// once.
    /// </summary>
    public void ValidateFields()
    {
        var errors = new List<string>();

        if (string.IsNullOrWhiteSpace(Code))
        {
            errors.Add("Code is required.");
        }
        else if (Code.Trim().Length > 20)
        {
            errors.Add("Code must not exceed 20 characters.");
        }

        // A null text compares as false here, so an absent description or user field always
        // passes.
        if (Description?.Length > 255)
        {
            errors.Add("Description must not exceed 255 characters.");
        }

        if (UDF1?.Length > 50 || UDF2?.Length > 50 || UDF3?.Length > 50 || UDF4?.Length > 50)
        {
            errors.Add("User fields must not exceed 50 characters.");
        }

        if (errors.Count > 0)
        {
            throw new ValidationException(string.Join(" ", errors));
        }
    }

    /// <summary>
    /// Normalizes the user formula rows in place and rejects invalid ones.
    ///
    /// A row without a heading is cleared entirely. A row whose source is a cost type must name an
    /// overhead cost type of this schema and carry a value in range. Any other source drops the
    /// value; it must be a valid source, and a result field the setup does not name is accepted
    /// only when the stored row already names this very source.
    /// </summary>
    public void NormalizeAndValidateUserFormulas(
        IReadOnlySet<int> schemaCostTypeIds,
        IReadOnlySet<int> namedResultSlots,
        IReadOnlyDictionary<int, int?>? storedObjectIds = null)
    {
        // A null list leaves the stored rows alone; only a supplied list is checked and rewritten.
        if (UserFormulas == null)
        {
            return;
        }

        var errors = new List<(string Path, string Message)>();

        // The list must hold one row per index from 1 to 25, with no gaps or duplicates, before
        // any row is inspected.
        var wellFormed = UserFormulas.Count == UserFormulaCount
            && UserFormulas.Select(uf => uf.Index).Distinct().Count() == UserFormulas.Count
            && UserFormulas.All(uf => uf.Index >= 1 && uf.Index <= UserFormulaCount);

        if (!wellFormed)
        {
            throw new ValidationException(
                new ValidationResult($"UserFormulas must hold exactly {UserFormulaCount} entries with Index 1..{UserFormulaCount}.", new[] { nameof(UserFormulas) }),
                null,
                null);
        }

        // Rows are visited in index order so messages come out by column, whatever order the
        // caller sent.
        foreach (var formula in UserFormulas.OrderBy(uf => uf.Index))
        {
            // The path is zero-based (index 3 gives UserFormulas[2]), so it matches the row's
            // position in an ordered list.
            var path = $"{nameof(UserFormulas)}[{formula.Index - 1}]";

            // A blank heading marks an unused column: its source and value are wiped so no stale
            // data is saved behind it.
            if (string.IsNullOrWhiteSpace(formula.Text))
            {
                formula.Text = null;
                formula.ObjectId = null;
                formula.Value = null;
                continue;
            }

            if (formula.Text.Length > 255)
            {
                errors.Add(($"{path}.Text", $"Display column {formula.Index}: the heading must not exceed 255 characters."));
            }

            // Null, zero and negative sources are not cost types, so they never keep a value.
            if (formula.ObjectId is not > 0)
            {
                formula.Value = null;

                if (formula.ObjectId is not null && !IsPseudoSource(formula.ObjectId.Value))
                {
                    errors.Add(($"{path}.ObjectId", $"Display column {formula.Index}: {formula.ObjectId.Value} is not a valid source."));
                    // An unknown source skips the result-field check, because it has no slot to
                    // look up.
                    continue;
                }

                if (formula.ObjectId is int resultSource)
                {
                    var slot = ResultSlot(resultSource);

                    // A source is refused only when it maps to a slot, that slot has no name in
                    // the setup, and the stored row did not already hold this same source. A row
                    // kept unchanged still passes after its slot loses its name.
                    var room = slot is not null
                        && !namedResultSlots.Contains(slot.Value)
                        && (storedObjectIds is null || storedObjectIds.GetValueOrDefault(formula.Index) != resultSource);

                    if (room)
                    {
                        errors.Add(($"{path}.ObjectId", $"Display column {formula.Index}: post-calculation result field {slot!.Value} has no name in the setup, so {resultSource} cannot be chosen."));
                    }
                }

                continue;
            }

            // Only a positive source reaches this point, so it is treated as a cost type id.
            if (!schemaCostTypeIds.Contains(formula.ObjectId.Value))
            {
                errors.Add(($"{path}.ObjectId", $"Display column {formula.Index}: cost type {formula.ObjectId.Value} is not an overhead cost type of this schema."));
            }

            // A null value also fails here, so a cost type row always needs a value from 1 to 21.
            if (formula.Value is not (>= 1 and <= MaxUserFormulaValue))
            {
                errors.Add(($"{path}.Value", $"Display column {formula.Index}: the value of the object must be between 1 and {MaxUserFormulaValue}."));
            }
        }

        // All row errors are raised together, each tagged with its own row path.
        ThrowIfAny(errors);
    }

    /// <summary>
    /// Each rule fires only when one of its flags was changed, or when there is no stored schema. A
    /// stored schema that already breaks a rule can still be saved with other edits.
    /// </summary>
    public void ValidateFlags(CalculationSchemaDomain? stored)
    {
        var errors = new List<(string Path, string Message)>();

        var automaticChanged = stored == null
            || CalculateAutomatic != stored.CalculateAutomatic
            || UseActualPrice != stored.UseActualPrice;

        var subjectChanged = stored == null
            || SchemaBySubassembly != stored.SchemaBySubassembly
            || CalculateSubassembly != stored.CalculateSubassembly;

        if (automaticChanged && CalculateAutomatic && UseActualPrice)
        {
            errors.Add((nameof(UseActualPrice), "Calculate automatically and Always determine current material price cannot both be set."));
        }

        if (subjectChanged && SchemaBySubassembly && !CalculateSubassembly)
        {
            errors.Add((nameof(SchemaBySubassembly), "Calculation schema per assembly requires Calculate surcharges for sub-positions."));
        }

        ThrowIfAny(errors);
    }

    /// <summary>
    /// Throws one exception carrying all collected messages, tagged with the members they concern.
    /// </summary>
    private static void ThrowIfAny(List<(string Path, string Message)> errors)
    {
        if (errors.Count == 0)
        {
            return;
        }

        // The message joins all texts; member names are de-duplicated, so two errors on one field
        // tag it once.
        throw new ValidationException(
            new ValidationResult(
                string.Join(" ", errors.Select(error => error.Message)),
                errors.Select(error => error.Path).Distinct().ToList()),
            null,
            null);
    }

    /// <summary>
    /// The fixed non-positive sources a user formula may name.
    /// </summary>
    private static readonly HashSet<int> FixedPseudoSources =
    [
        0, -1, -2, -3, -4, -5, -6, -1000, -1001
    ];

    /// <summary>
    /// A non-positive source is valid when it is one of the fixed pseudo sources or a
    /// post-calculation result field (one that has a result slot).
    /// </summary>
    private static bool IsPseudoSource(int objectId) =>
        FixedPseudoSources.Contains(objectId) || ResultSlot(objectId) is not null;

    /// <summary>
    /// The slot a post-calculation result field objId maps to. The negated objId has a tens digit
    /// of one to four, which is the slot, and a unit digit of zero to two.
    /// </summary>
    public static int? ResultSlot(int objectId)
    {
        // Example: -21 gives 21, which is in range with unit digit 1, so the slot is 2. -23 (digit
        // 3) and -9 (below 10) give null.
        var value = -objectId;

        return value is >= 10 and <= 42 && value % 10 <= 2
            ? value / 10
            : null;
    }

}
