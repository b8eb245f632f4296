using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore.Diagnostics;

namespace BeasBusiness.Others.Shared.Hana
{
    // Ordering by a decimal key is rewritten to order by the key converted to
    // double (nullable keys to double?, keeping nulls). The conversion from decimal
    // to double is monotone, so the sort order is preserved.
    public class HanaQueryExpressionInterceptor : IQueryExpressionInterceptor
    {
        public Expression QueryCompilationStarting(Expression queryExpression, QueryExpressionEventData eventData)
        {
            return new DecimalOrderByRewriter().Visit(queryExpression);
        }

        private sealed class DecimalOrderByRewriter : ExpressionVisitor
        {
            private static readonly HashSet<string> OrderMethods = new(StringComparer.Ordinal)
            {
                "OrderBy", "OrderByDescending", "ThenBy", "ThenByDescending"
            };

            protected override Expression VisitMethodCall(MethodCallExpression node)
            {
                if (node.Method.DeclaringType == typeof(Queryable)
                    && OrderMethods.Contains(node.Method.Name)
                    && node.Arguments.Count == 2)
                {
                    // Only the two-argument overloads are handled; the overloads that take a
                    // comparer keep their original key.
                    var keySelector = ExtractLambda(node.Arguments[1]);
                    if (keySelector is not null
                        && (keySelector.ReturnType == typeof(decimal) || keySelector.ReturnType == typeof(decimal?)))
                    {
                        var rewritten = WrapAsDouble(keySelector);
                        var source = Visit(node.Arguments[0]);
                        // The element type comes from the visited source, in case a rewrite inside
                        // it changed its type.
                        var elementType = source.Type.GetGenericArguments()[0];
                        // The generic definition is picked by name and parameter count, which
                        // excludes the comparer overloads.
                        var rewrittenMethod = typeof(Queryable).GetMethods()
                            .First(m => m.Name == node.Method.Name && m.GetParameters().Length == 2)
                            .MakeGenericMethod(elementType, rewritten.ReturnType);
                        return Expression.Call(rewrittenMethod, source, Expression.Quote(rewritten));
                    }
                }

                return base.VisitMethodCall(node);
            }

            // Accepts both raw and quoted lambdas.
            private static LambdaExpression? ExtractLambda(Expression expr)
            {
                return expr is UnaryExpression { NodeType: ExpressionType.Quote } u
                    ? u.Operand as LambdaExpression
                    : expr as LambdaExpression;
            }

            // Lambda x => x.Amount becomes x => (double)x.Amount ((double?)x.Amount for nullable).
            private static LambdaExpression WrapAsDouble(LambdaExpression keySelector)
            {
                var parameter = keySelector.Parameters[0];
                Expression body = keySelector.Body;
                if (keySelector.ReturnType == typeof(decimal?))
                {
                    // A null key stays null, so it keeps its usual position in the ordering.
                    return Expression.Lambda(Expression.Convert(body, typeof(double?)), parameter);
                }

                // Very close decimal keys can map to the same double, so their order may tie after
                // conversion.
                return Expression.Lambda(Expression.Convert(body, typeof(double)), parameter);
            }
        }
    }
}
