/*
 * Offers one numeric WorkOrder grid column, hidden by default, through IGridColumnProvider.
 * ResolveValuesAsync fills it with 0 for each requested key and does not look at the requested
 * field names.
 */
namespace BeasBusiness.Services.Implementations.Entities.CustomFields;

using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using BeasBusiness.Models.CustomField;
using BeasBusiness.Services.Repositories.System;

public class SampleWorkOrderColumnProvider : IGridColumnProvider
{
    public string EntityName => "WorkOrder";

    public IReadOnlyList<ResolvedCustomColumn> GetColumns() =>
    [
        new()
        {
            FieldName = "DaysOpen",
            Label = "Days Open",
            SourceKind = "CodeProvider",
            DataType = "number",
            DefaultVisible = false,
        },
    ];

    public Task<IReadOnlyDictionary<(string FieldName, object EntityKey), object>> ResolveValuesAsync(
        IReadOnlyList<string> fieldNames,
        IReadOnlyList<object> entityKeys,
        CancellationToken cancellationToken)
    {
        // A repeated key overwrites its single entry, and an empty key list gives an empty
        // dictionary.
        var values = new Dictionary<(string FieldName, object EntityKey), object>();
        foreach (var key in entityKeys)
        {
            // The value is a boxed int 0 and is not derived from the key.
            values[("DaysOpen", key)] = 0;
        }

        // The task is already complete when returned, since no asynchronous work is done.
        return Task.FromResult<IReadOnlyDictionary<(string FieldName, object EntityKey), object>>(values);
    }
}
