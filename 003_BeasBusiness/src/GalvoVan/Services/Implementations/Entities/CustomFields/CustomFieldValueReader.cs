/*
 * Reads custom field values for a filtered set of entity rows through EF Core queries built at run
 * time. ReadAsync closes the generic ReadBatchAsync over the entity's CLR type, then sends the
 * projections for each row filter in chunks of up to ValueSlots. BuildQuery turns the key
 * properties and projection lambdas into a projection onto the K and V slots of
 * CustomFieldValueRow, and Collect files each returned row under its joined key. Failures live in
 * the shared result, so a column that failed once is not queried again and is finally stripped
 * from every row.
 */
namespace BeasBusiness.Services.Implementations.Entities.CustomFields;

using System;
using global::System.Collections.Generic;
using global::System.Linq;
using global::System.Linq.Expressions;
using global::System.Reflection;
using global::System.Threading;
using global::System.Threading.Tasks;
using BeasBusiness.Data;
using Microsoft.EntityFrameworkCore;

// CUSTOM FIELDS -- reads the custom field values of the filtered result. One query per row filter and batch of columns,
// independently of the page size: the rows come back keyed by the entity key parts, so each row can be looked up afterwards.
internal static class CustomFieldValueReader
{
    // CustomFieldValueRow declares V1..V16, so one query carries at most this many columns.
    public const int ValueSlots = 16;

    // A failure on one column must not blank the others: a failing batch is retried column by column, so the failing
    // columns come back in Failures and the rest stay in ValuesByRowKey.
    public static async Task<CustomFieldReadResult> ReadAsync(
        BeasBusiness.Data.BeasDbContext context,
        Type clrType,
        IReadOnlyList<LambdaExpression> rowFilters,
        IReadOnlyList<CustomFieldKeyProperty> keyProperties,
        IReadOnlyList<CustomFieldProjection> projections,
        CancellationToken cancellationToken)
    {
        var result = new CustomFieldReadResult();
        // ReadBatchAsync is generic over the entity type, which is only known here as a Type, so
        // it is closed by reflection once per call.
        var readBatch = ReadBatchMethod.MakeGenericMethod(clrType);
        foreach (var rowFilter in rowFilters)
        {
            // Columns that already failed under an earlier filter are skipped, and ToList fixes
            // the list before Chunk; e.g. 20 projections give batches of 16 and 4.
            foreach (var batch in projections.Where(p => !result.Failures.ContainsKey(p.FieldName)).ToList().Chunk(ValueSlots))
            {
                await ReadBatchOrEachColumnAsync(readBatch, context, rowFilter, keyProperties, batch, result, cancellationToken);
            }
        }

        // A column can succeed under one filter and then fail under a later one, which would leave
        // values stored from the earlier read.
        BlankFailedColumns(result);
        return result;
    }

    // A column that failed in any read has no value in any row.
    private static void BlankFailedColumns(CustomFieldReadResult result)
    {
        foreach (var values in result.ValuesByRowKey.Values)
        {
            foreach (var failedField in result.Failures.Keys)
            {
                values.Remove(failedField);
            }
        }
    }

    internal static IQueryable<CustomFieldValueRow> BuildQuery<TDb>(
        BeasBusiness.Data.BeasDbContext context,
        LambdaExpression rowFilter,
        IReadOnlyList<CustomFieldKeyProperty> keyProperties,
        IReadOnlyList<CustomFieldProjection> projections)
        where TDb : class
    {
        // Reusing the filter's own parameter lets the Where and the Select share one lambda
        // parameter. The key access and the projections are rebound onto it. The row declares only
        // K1 to K4 and V1 to V16, so there is no property to bind beyond those.
        var parameter = rowFilter.Parameters[0];
        var bindings = new List<MemberBinding>();
        for (var i = 0; i < keyProperties.Count; i++)
        {
            bindings.Add(BindSlot($"K{i + 1}", CustomFieldKeyFilter.KeyAccess(parameter, keyProperties[i])));
        }

        for (var i = 0; i < projections.Count; i++)
        {
            bindings.Add(BindSlot($"V{i + 1}", OnRow(projections[i].Value, parameter)));
        }

        var projection = Expression.Lambda<Func<TDb, CustomFieldValueRow>>(
            Expression.MemberInit(Expression.New(typeof(CustomFieldValueRow)), bindings),
            parameter);

        // The cast requires rowFilter to be an Expression<Func<TDb, bool>> over this same TDb.
        return context.Set<TDb>().AsNoTracking().Where((Expression<Func<TDb, bool>>)rowFilter).Select(projection);
    }

    // Falls back to column-by-column when a multi-column query fails, so only the failing column is lost
    private static async Task ReadBatchOrEachColumnAsync(
        MethodInfo readBatch,
        BeasBusiness.Data.BeasDbContext context,
        LambdaExpression rowFilter,
        IReadOnlyList<CustomFieldKeyProperty> keyProperties,
        IReadOnlyList<CustomFieldProjection> batch,
        CustomFieldReadResult result,
        CancellationToken cancellationToken)
    {
        try
        {
            // Invoke returns object, and the cast recovers the Task so it can be awaited; a query
            // error then surfaces at the await and is caught below.
            Collect(
                await (Task<List<CustomFieldValueRow>>)readBatch.Invoke(null, [context, rowFilter, keyProperties, batch, cancellationToken])!,
                keyProperties.Count,
                batch,
                result);
        }
        catch (Exception ex) when (!cancellationToken.IsCancellationRequested)
        {
            // A single-column failure is final and is stored against that field name.
            if (batch.Count == 1)
            {
                result.Failures[batch[0].FieldName] = ex;
                return;
            }

            // Example: a batch of 16 with one bad column costs one failed query and then 16
            // single-column queries, 15 of which store values.
            foreach (var column in batch)
            {
                await ReadBatchOrEachColumnAsync(readBatch, context, rowFilter, keyProperties, [column], result, cancellationToken);
            }
        }
    }

    private static async Task<List<CustomFieldValueRow>> ReadBatchAsync<TDb>(
        BeasBusiness.Data.BeasDbContext context,
        LambdaExpression rowFilter,
        IReadOnlyList<CustomFieldKeyProperty> keyProperties,
        IReadOnlyList<CustomFieldProjection> batch,
        CancellationToken cancellationToken)
        where TDb : class
    {
        return await BuildQuery<TDb>(context, rowFilter, keyProperties, batch).ToListAsync(cancellationToken);
    }

    private static void Collect(List<CustomFieldValueRow> rows, int keyPartCount, IReadOnlyList<CustomFieldProjection> batch, CustomFieldReadResult result)
    {
        foreach (var row in rows)
        {
            // Only the first keyPartCount key slots form the key, matching the K slots bound in
            // BuildQuery.
            var key = row.RowKey(keyPartCount);
            if (!result.ValuesByRowKey.TryGetValue(key, out var values))
            {
                values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                result.ValuesByRowKey[key] = values;
            }

            // Slot i holds batch[i] because BuildQuery bound projections in batch order to V1, V2
            // and so on. Later batches and filters add to the same per-row dictionary, so a row's
            // values accumulate and the last read of a field wins.
            for (var i = 0; i < batch.Count; i++)
            {
                values[batch[i].FieldName] = row.ValueAt(i);
            }
        }
    }

    private static MemberAssignment BindSlot(string slot, Expression value) =>
        Expression.Bind(
            typeof(CustomFieldValueRow).GetProperty(slot),
            value.Type == typeof(object) ? value : Expression.Convert(value, typeof(object)));

    private static Expression OnRow(LambdaExpression value, ParameterExpression row) =>
        new ParameterSwap(value.Parameters[0], row).Visit(value.Body);

    /// <summary>
    /// Looked up among the non-public static methods by nameof, so it stays bound to ReadBatchAsync
    /// if that method is renamed.
    /// </summary>
    private static readonly MethodInfo ReadBatchMethod =
        typeof(CustomFieldValueReader).GetMethod(nameof(ReadBatchAsync), BindingFlags.NonPublic | BindingFlags.Static)!;

    private sealed class ParameterSwap(ParameterExpression from, ParameterExpression to) : ExpressionVisitor
    {
        /// <summary>
        /// Matches by reference, so only that exact parameter instance is replaced and any other
        /// parameters are left alone.
        /// </summary>
        protected override Expression VisitParameter(ParameterExpression node) => ReferenceEquals(node, from) ? to : node;
    }
}
