using System.Linq.Expressions;

namespace ValdaVex.Mcp;

/// <summary>
/// Case-insensitive, anywhere-in-the-text matching built as an expression tree of
/// <c>ToLower</c> and <c>Contains</c> calls, so a query provider can translate it.
/// </summary>
public static class McpSearch
{
  /// <summary>
  /// The text every search tool's <c>search</c> argument ends with. Kept in one place so
  /// the word searches stay worded alike.
  /// </summary>
  public const string TextDescriptionSuffix = " Case-insensitive, matches anywhere in the text.";

  private static readonly System.Reflection.MethodInfo ToLowerMethod =
    typeof(string).GetMethod("ToLower", Type.EmptyTypes)!;

  private static readonly System.Reflection.MethodInfo ContainsMethod =
    typeof(string).GetMethod("Contains", [typeof(string)])!;

  /// <summary>
  /// Restricts <paramref name="query"/> to rows whose any selected field contains
  /// <paramref name="term"/>. An empty or whitespace term returns the query unchanged, so
  /// a tool can apply it unconditionally.
  /// </summary>
  /// <typeparam name="T">Element type being searched.</typeparam>
  /// <param name="query">Source query.</param>
  /// <param name="term">Free-text search term.</param>
  /// <param name="fields">The text fields to match against, one by one.</param>
  /// <returns>The filtered query.</returns>
  public static IQueryable<T> WhereContainsText<T>(
    this IQueryable<T> query, string term, params Expression<Func<T, string>>[] fields)
  {
    // With no fields there is nothing to combine, and BuildPredicate would produce a null body.
    if (string.IsNullOrWhiteSpace(term) || fields.Length == 0)
    {
      return query;
    }

    return query.Where(BuildPredicate(term, fields));
  }

  /// <summary>
  /// Builds the <c>x =&gt; f(x) != null &amp;&amp; f(x).ToLower().Contains(term) || ...</c>
  /// expression. The term is lowercased once at build time, and a null column is skipped
  /// rather than compared.
  /// </summary>
  /// <typeparam name="T">Element type.</typeparam>
  /// <param name="term">Free-text term; trimmed and invariant-lowercased.</param>
  /// <param name="fields">Fields to match against.</param>
  /// <returns>The predicate expression.</returns>
  public static Expression<Func<T, bool>> BuildPredicate<T>(
    string term, params Expression<Func<T, string>>[] fields)
  {
    ParameterExpression lambdaParameter = Expression.Parameter(typeof(T), "x");
    // The term is lowercased with the invariant culture so the constant does not vary with the
    // server's culture; the column side uses ToLower, which the provider translates.
    ConstantExpression needle = Expression.Constant(term.Trim().ToLowerInvariant(), typeof(string));

    Expression? combined = null;
    foreach (Expression<Func<T, string>> field in fields)
    {
      // Each selector has its own parameter; re-rooting them on one shared parameter lets the
      // bodies join into a single lambda the provider can translate.
      Expression selected = new ParameterReplacer(field.Parameters[0], lambdaParameter).Visit(field.Body);
      // Without the null test, in-memory evaluation would throw on a null column when calling
      // ToLower.
      Expression notNull = Expression.NotEqual(selected, Expression.Constant(null, typeof(string)));
      Expression lowered = Expression.Call(selected, ToLowerMethod);
      Expression matches = Expression.AndAlso(notNull, Expression.Call(lowered, ContainsMethod, needle));

      // Fields are joined with OrElse, so a row matches when any one field contains the term.
      combined = combined is null ? matches : Expression.OrElse(combined, matches);
    }

    return Expression.Lambda<Func<T, bool>>(combined!, lambdaParameter);
  }

  /// <summary>
  /// Swaps one lambda's parameter for another's, so the text selectors written against
  /// each entity can be re-rooted on the shared query parameter.
  /// </summary>
  private sealed class ParameterReplacer(ParameterExpression from, ParameterExpression to) : ExpressionVisitor
  {
    protected override Expression VisitParameter(ParameterExpression node)
    {
      return node == from ? to : base.VisitParameter(node);
    }
  }
}
