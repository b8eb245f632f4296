namespace BeasBusiness.Others.Exceptions;

/// <summary>
/// Builds a <see cref="FieldValidationException"/> from field-level facts.
///
/// <para>
/// Each call is one fact about one field. Rows return <c>this</c> so a caller reads as the list
/// of rules it applies. A validator stays silent when its value is valid.
/// </para>
/// </summary>
public sealed class FieldErrors
{
    /// <summary>
    /// Errors keep the order in which the rules ran, and one field can collect several errors.
    /// </summary>
    private readonly List<FieldError> errors = [];

    public FieldErrors Required(string field, string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            errors.Add(new FieldError(field, FieldRule.Required));
        }
        return this;
    }

    public FieldErrors MaxLength(string field, string? value, int max)
    {
        // A null value is skipped, so pair this with Required when the field is mandatory.
        if (value?.Length > max)
        {
            errors.Add(new FieldError(field, FieldRule.MaxLength)
            {
                Max = max,
                ActualLength = value.Length,
            });
        }
        return this;
    }

    public FieldErrors Range(string field, decimal? value, decimal min, decimal max)
    {
        // A null value fails neither comparison because lifted operators give false, so it is
        // never out of range. The bounds are inclusive.
        if (value < min || value > max)
        {
            errors.Add(new FieldError(field, FieldRule.Range)
            {
                Min = min,
                Max = max,
            });
        }
        return this;
    }

    /// <summary>Nothing here knows who else uses a value — the caller does, and says so.</summary>
    public FieldErrors AlreadyUsed(string field, object? value, string? usedBy = null)
    {
        // This always records an error, because the caller has already decided that the value is
        // taken.
        errors.Add(new FieldError(field, FieldRule.AlreadyUsed)
        {
            Value = value,
            UsedBy = usedBy,
        });
        return this;
    }

    public void ThrowIfAny()
    {
        // An empty list means every rule passed, and the method returns without throwing.
        if (errors.Count > 0)
        {
            throw new FieldValidationException(errors);
        }
    }
}
