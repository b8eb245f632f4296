/*
 * Supplies one extra grid column for the "WorkOrder" entity and fills it with values. GetColumns
 * declares a numeric "DaysOpen" column that is hidden by default. ResolveValuesAsync ignores the
 * requested field names and returns 0 as the "DaysOpen" value for each entity key, completing
 * synchronously.
 */
using BeasBusiness.Models.CustomField;
using BeasBusiness.Services.Repositories.System;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.CustomFields;

// Sample code-based grid column for work orders.
public class SampleWorkOrderColumnProvider : IGridColumnProvider
{
    public string EntityName => "WorkOrder";

    public IReadOnlyList<ResolvedCustomColumn> GetColumns() =>
    [
        new ResolvedCustomColumn
        {
            FieldName="DaysOpen",
            Label="Days Open",
            SourceKind="CodeProvider",
            DataType="number",
            DefaultVisible=false
        }
    ];

    public Task<IReadOnlyDictionary<(string FieldName,object EntityKey),object?>> ResolveValuesAsync(
        IReadOnlyList<string> fieldNames,
        IReadOnlyList<object> entityKeys,
        CancellationToken cancellationToken)
    {
        var results=new Dictionary<(string FieldName,object EntityKey),object?>();
        foreach (var key in entityKeys)
            results[("DaysOpen",key)]=0;
        return Task.FromResult<IReadOnlyDictionary<(string FieldName,object EntityKey),object?>>(results);
    }
}
