namespace BeasBusiness.Others.Shared;

using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore.Diagnostics;

/// <summary>
/// Interceptor for rewriting query expressions to work with HANA database.
/// Currently handles OrderBy/ThenBy with decimal and decimal? key selectors by
/// wrapping them in Convert(expr, double) + Coalesce(expr, 0) to avoid HANA provider bug.
/// </summary>
public class HanaQueryExpressionInterceptor : IQueryExpressionInterceptor
{
    /// <summary>
    /// Called when a query compilation starts. Rewrites OrderBy/ThenBy expressions.
    /// </summary>
    public Expression QueryCompilationStarting(Expression queryExpression, QueryExpressionEventData eventData)
    {
        // Runs once per query compilation; the returned tree replaces the original, so a tree with
        // no decimal sort keys passes through unchanged.
        return new DecimalOrderByRewriter().Visit(queryExpression);
    }

    /// <summary>
    /// Expression visitor that rewrites OrderBy/ThenBy calls with decimal or decimal? key selectors.
    /// </summary>
    private sealed class DecimalOrderByRewriter : ExpressionVisitor
    {
        /// <summary>
        /// Ordinal match on the four Queryable ordering names; overloads taking an IComparer have
        /// three arguments and are skipped by the count check.
        /// </summary>
        private static readonly HashSet<string> OrderMethods =
            new(StringComparer.Ordinal) { "OrderBy", "OrderByDescending", "ThenBy", "ThenByDescending" };

        /// <summary>
        /// Visits method call expressions and rewrites OrderBy/ThenBy with decimal key selectors.
        /// </summary>
        protected override Expression VisitMethodCall(MethodCallExpression node)
        {
            // Check if this is an OrderBy/ThenBy method call on Queryable
            if (node.Method.DeclaringType == typeof(System.Linq.Queryable) &&
                OrderMethods.Contains(node.Method.Name) &&
                node.Arguments.Count == 2)
            {
                // Get the key selector (lambda expression)
                var keySelector = ExtractLambda(node.Arguments[1]);

                // Only decimal and decimal? keys are rewritten; keys of any other type, and
                // arguments that are neither a quote nor a lambda, fall through to the default
                // visit.
                if (keySelector != null &&
                    (keySelector.ReturnType == typeof(decimal) ||
                     keySelector.ReturnType == typeof(decimal?)))
                {
                    // Wrap the key selector as double
                    var wrappedSelector = WrapAsDouble(keySelector);

                    // Visit the source query first
                    var source = Visit(node.Arguments[0]);

                    // Find the generic OrderBy/ThenBy method definition that takes a source and a key selector
                    var method = typeof(System.Linq.Queryable)
                        .GetMethods()
                        .First(m => m.Name == node.Method.Name && m.GetParameters().Length == 2);

                    // The source is an IQueryable<T> or IOrderedQueryable<T>, so its first generic
                    // argument is the element type T.
                    var elementType = source.Type.GetGenericArguments()[0];
                    // The new call is built for a double key; the wrapped selector returns double,
                    // so the types agree, e.g. OrderBy<Item, double>.
                    var genericMethod = method.MakeGenericMethod(elementType, typeof(double));

                    // Build the new expression with the wrapped key selector
                    var newArgs = new List<Expression> { source, Expression.Quote(wrappedSelector) };

                    // The rewritten lambda itself is not visited again, but the source was visited
                    // above, so ordering calls nested deeper in the chain are rewritten too.
                    return Expression.Call(genericMethod, newArgs);
                }
            }

            // Every call that is not rewritten is still visited, so ordering calls inside
            // subqueries and arguments are reached.
            return base.VisitMethodCall(node);
        }

        /// <summary>
        /// Extracts lambda expression from Quote or Lambda expression.
        /// </summary>
        private static LambdaExpression? ExtractLambda(Expression expr)
        {
            // Queryable methods receive their lambdas wrapped in a Quote node, so that shape is
            // checked first.
            if (expr is UnaryExpression { NodeType: ExpressionType.Quote } quote &&
                quote.Operand is LambdaExpression lambda)
                return lambda;

            if (expr is LambdaExpression lambdaExpr)
                return lambdaExpr;

            return null;
        }

        /// <summary>
        /// Wraps a decimal/decimal? key selector as double: Convert(expr, double) with Coalesce(expr, 0) for nullable.
        /// </summary>
        private static LambdaExpression WrapAsDouble(LambdaExpression keySelector)
        {
            // Key selectors for these methods take exactly one parameter, the element; reusing it
            // keeps the new body bound to the same parameter.
            var param = keySelector.Parameters[0];
            var body = keySelector.Body;

            // Handle nullable decimal -> null is treated as zero
            if (keySelector.ReturnType == typeof(decimal?))
            {
                // Null keys become 0, so rows with a null value sort together with rows whose
                // value is 0 rather than before or after all values.
                body = Expression.Coalesce(body, Expression.Constant(decimal.Zero, typeof(decimal)));
            }

            // Convert to double
            body = Expression.Convert(body, typeof(double));

            // Create new lambda as Func<T, double>
            // Converting to double can lose precision past about 15 significant digits, so
            // decimals that differ only beyond that may compare as equal.
            return Expression.Lambda(body, param);
        }
    }
}
