/*
 * Holds the output of a read: values keyed by row key and then by field name, plus failures per
 * field, all compared ignoring case.
 */
namespace BeasBusiness.Services.Implementations.Entities.CustomFields;

using System;
using global::System.Collections.Generic;

internal sealed class CustomFieldReadResult
{
    public Dictionary<string, Dictionary<string, object>> ValuesByRowKey { get; } = new(StringComparer.OrdinalIgnoreCase);

    public Dictionary<string, Exception> Failures { get; } = new(StringComparer.OrdinalIgnoreCase);
}
