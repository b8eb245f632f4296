using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Microsoft.EntityFrameworkCore.Diagnostics;

namespace BeasBusiness.Others.Shared.Hana
{
    /// <summary>
    /// Rewrites query expressions before EF compiles them for HANA:
    ///   A) negated Contains / StartsWith / EndsWith are rewritten into IndexOf comparisons with a null test,
    ///      or into a comparison on a conditional for EndsWith;
    ///   B) decimal ORDER BY keys are wrapped as Convert(key, double).
    /// The rewrite runs in QueryCompilationStarting.
    /// </summary>
    public class HanaQueryExpressionInterceptor : IQueryExpressionInterceptor
    {
        /// <summary>
        /// The decimal rewrite runs first, so the negated-search rewrite also sees the rebuilt
        /// OrderBy calls.
        /// </summary>
        public Expression QueryCompilationStarting(Expression queryExpression, QueryExpressionEventData eventData)
            => new NegatedLikeRewriter().Visit(new DecimalOrderByRewriter().Visit(queryExpression));

        // NOT Contains(v)   => subject IS NULL OR IndexOf(v) = -1
        // NOT StartsWith(v) => subject IS NULL OR IndexOf(v) <> 0
        // NOT EndsWith(v)   => (EndsWith(v) ? 0 : 1) = 1
        private sealed class NegatedLikeRewriter : ExpressionVisitor
        {
            private static readonly MethodInfo Contains = typeof(string).GetMethod("Contains", new[] { typeof(string) })!;
            private static readonly MethodInfo StartsWith = typeof(string).GetMethod("StartsWith", new[] { typeof(string) })!;
            private static readonly MethodInfo EndsWith = typeof(string).GetMethod("EndsWith", new[] { typeof(string) })!;
            private static readonly MethodInfo IndexOf = typeof(string).GetMethod("IndexOf", new[] { typeof(string) })!;

            protected override Expression VisitUnary(UnaryExpression node)
            {
                if (node.NodeType == ExpressionType.Not
                    && node.Operand is MethodCallExpression { Object: not null } like
                    && like.Arguments.Count == 1
                    && (like.Method == Contains || like.Method == StartsWith || like.Method == EndsWith))
                {
                    // Subject and pattern are visited first so nested negations inside them are
                    // rewritten too.
                    var subject = Visit(like.Object)!;
                    var pattern = Visit(like.Arguments[0]);

                    // EndsWith keeps its own call and is only moved into a conditional, so a null
                    // subject gives EndsWith false, then 1, and the row counts as not matching.
                    if (like.Method == EndsWith)
                    {
                        return Expression.Equal(
                            Expression.Condition(
                                Expression.Call(subject, EndsWith, pattern),
                                Expression.Constant(0), Expression.Constant(1)),
                            Expression.Constant(1));
                    }

                    // Contains tests for -1 (not found anywhere); StartsWith tests for anything
                    // but 0, so a match found later in the text still counts as not starting with
                    // the pattern.
                    var notMatched = like.Method == Contains
                        ? Expression.Equal(Expression.Call(subject, IndexOf, pattern), Expression.Constant(-1))
                        : Expression.NotEqual(Expression.Call(subject, IndexOf, pattern), Expression.Constant(0));

                    // The null test keeps rows whose subject is null, which a plain NOT LIKE would
                    // drop.
                    return Expression.OrElse(Expression.Equal(subject, Expression.Constant(null, typeof(string))),
                        notMatched);
                }

                return base.VisitUnary(node);
            }
        }

        // Applies to OrderBy/OrderByDescending/ThenBy/ThenByDescending with a decimal or nullable decimal key.
        private sealed class DecimalOrderByRewriter : ExpressionVisitor
        {
            private static readonly HashSet<string> OrderMethods = new(StringComparer.Ordinal)
                { "OrderBy", "OrderByDescending", "ThenBy", "ThenByDescending" };

            protected override Expression VisitMethodCall(MethodCallExpression node)
            {
                // Only the two-argument Queryable overloads are rewritten; overloads taking a
                // comparer have three arguments and pass through unchanged.
                if (node.Method.DeclaringType == typeof(Queryable)
                    && OrderMethods.Contains(node.Method.Name)
                    && node.Arguments.Count == 2
                    && ExtractLambda(node.Arguments[1]) is { } key
                    && (key.ReturnType == typeof(decimal) || key.ReturnType == typeof(decimal?)))
                {
                    var wrapped = WrapAsDouble(key);
                    // The source is visited so earlier OrderBy calls in the chain are rewritten
                    // before this one is rebuilt.
                    var source = Visit(node.Arguments[0]);
                    var sourceElementType = source.Type.GetGenericArguments()[0];

                    // The generic method is rebuilt because the key type changes from decimal to
                    // double; First matches the overload without a comparer.
                    return Expression.Call(
                        typeof(Queryable).GetMethods()
                            .First(m => m.Name == node.Method.Name && m.GetParameters().Length == 2)
                            .MakeGenericMethod(sourceElementType, wrapped.ReturnType),
                        source, Expression.Quote(wrapped));
                }

                return base.VisitMethodCall(node);
            }

            private static LambdaExpression? ExtractLambda(Expression expr)
                => expr is UnaryExpression { NodeType: ExpressionType.Quote } quote
                    ? quote.Operand as LambdaExpression
                    : expr as LambdaExpression;

            /// <summary>
            /// p =&gt; (double?)p.Stk: a nullable key is converted to double? and keeps its nulls.
            /// </summary>
            private static LambdaExpression WrapAsDouble(LambdaExpression keySelector)
            {
                var parameter = keySelector.Parameters[0];
                Expression body = keySelector.Body;

                // A null key stays null, so it keeps its usual position in the ordering.
                // Converting to double may lose precision beyond about 15 significant digits, so
                // very close decimals can sort as equal.
                body = Expression.Convert(body, keySelector.ReturnType == typeof(decimal?) ? typeof(double?) : typeof(double));

                return Expression.Lambda(body, parameter);
            }
        }
    }
}
