using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore.Diagnostics;

namespace BeasBusiness.Data;

/// <summary>
/// Rewrites ordering by a boolean key into ordering by a nullable int rank
/// (false 0, true 1, null stays null), so boolean columns sort the same way on every provider.
/// </summary>
internal sealed class BooleanOrderingInterceptor : IQueryExpressionInterceptor
{
    /// <summary>
    /// Runs once per query compilation, so the rewritten tree is what gets cached and translated.
    /// </summary>
    public Expression QueryCompilationStarting(Expression queryExpression, QueryExpressionEventData eventData) =>
        new BooleanKeyRewriter().Visit(queryExpression);

    /// <summary>
    /// Visits Queryable ordering calls and replaces a bool or bool? key selector with its rank.
    /// </summary>
    private sealed class BooleanKeyRewriter : ExpressionVisitor
    {
        private static readonly HashSet<string> OrderingMethods = new(StringComparer.Ordinal)
            { "OrderBy", "OrderByDescending", "ThenBy", "ThenByDescending" };
        private static readonly ConstantExpression NullRank = Expression.Constant(null, typeof(int?));
        private static readonly ConstantExpression FalseRank = Expression.Constant(0, typeof(int?));
        private static readonly ConstantExpression TrueRank = Expression.Constant(1, typeof(int?));

        protected override Expression VisitMethodCall(MethodCallExpression node)
        {
            // Only two-argument Queryable ordering calls match, and only when the key, unquoted,
            // is a lambda returning bool or bool?; every other call falls through unchanged.
            if (IsOrdering(node)
                && StripQuote(node.Arguments[1]) is LambdaExpression key
                && IsBoolean(key.ReturnType))
            {
                // The source is visited first so nested orderings further down the chain are
                // rewritten as well.
                var source = Visit(node.Arguments[0]);
                var ranked = Expression.Lambda(Rank(Visit(key.Body)), key.Parameters);
                // The ordering method is rebuilt with int? as its key type, because the original
                // generic method is closed over bool and would reject the new lambda.
                return Expression.Call(
                    node.Method.GetGenericMethodDefinition().MakeGenericMethod(node.Method.GetGenericArguments()[0], typeof(int?)),
                    source, Expression.Quote(ranked));
            }
            return base.VisitMethodCall(node);
        }

        private static bool IsOrdering(MethodCallExpression node) =>
            node.Method.DeclaringType == typeof(Queryable) && node.Arguments.Count == 2
            && OrderingMethods.Contains(node.Method.Name);

        private static bool IsBoolean(Type type) => type == typeof(bool) || type == typeof(bool?);
        private static Expression StripQuote(Expression expression) =>
            expression is UnaryExpression { NodeType: ExpressionType.Quote } q ? q.Operand : expression;

        /// <summary>null maps to a null rank, false to 0, true to 1.</summary>
        private static Expression Rank(Expression key)
        {
            // A bool key is lifted to bool? so one null test covers both key types; for a plain
            // bool the null branch never fires.
            var nullable = key.Type == typeof(bool?) ? key : Expression.Convert(key, typeof(bool?));
            // For example, keys true, null and false rank 1, null and 0, so ascending order puts
            // false before true on every provider.
            return Expression.Condition(
                Expression.Equal(nullable, Expression.Constant(null, typeof(bool?))),
                NullRank,
                Expression.Condition(
                    Expression.Equal(nullable, Expression.Constant(true, typeof(bool?))),
                    TrueRank,
                    FalseRank));
        }
    }
}
