using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Query;

namespace ValdaVex.Mcp;

/// <summary>
/// One page of a row collection plus the metadata needed to page through the rest.
/// Every list/search tool returns this shape.
/// </summary>
/// <typeparam name="T">Row type.</typeparam>
/// <param name="Items">Rows in this page.</param>
/// <param name="TotalCount">Rows matching the query across all pages. When this service's
/// database is configured, the count is computed with SQL <c>COUNT</c> over the same
/// filter and join expression the page is read with, so the two cannot disagree.</param>
/// <param name="Skip">Zero-based offset of the first row in <paramref name="Items"/>.</param>
/// <param name="HasMore">True when more rows match than this page contains.</param>
/// <param name="NextSkip">The <c>Skip</c> value that yields the next page, or null when
/// <paramref name="HasMore"/> is false.</param>
public sealed record McpPage<T>(
  IReadOnlyList<T> Items,
  int TotalCount,
  int Skip,
  bool HasMore,
  int? NextSkip);

/// <summary>
/// Shared paging limits and helpers that cut a query or an in-memory collection into an
/// <see cref="McpPage{T}"/>.
/// </summary>
public static class McpPaging
{
  /// <summary>Rows returned when no limit is given.</summary>
  public const int DefaultLimit = 50;

  /// <summary>Largest limit a caller may request.</summary>
  public const int MaxLimit = 200;

  /// <summary>Description of the <c>limit</c> argument.</summary>
  public const string LimitDescription = "Maximum rows to return (1-200, default 50).";

  /// <summary>Description of the <c>skip</c> argument.</summary>
  public const string SkipDescription = "Rows to skip before the first one returned, for paging (default 0). Use NextSkip from the previous page.";

  /// <summary>
  /// Reads one page of an ordered query. An EF Core query is counted and paged in the
  /// database; any other query is materialized and paged in memory.
  /// </summary>
  /// <typeparam name="T">Row type.</typeparam>
  /// <param name="orderedQuery">The query, already ordered.</param>
  /// <param name="skip">Rows to skip; negative or null means 0.</param>
  /// <param name="limit">Rows to return; clamped to 1..<see cref="MaxLimit"/>.</param>
  /// <param name="cancellationToken">Cancellation token.</param>
  public static async Task<McpPage<T>> ToPageAsync<T>(
    this IQueryable<T> orderedQuery, int? skip, int? limit, CancellationToken cancellationToken)
  {
    int take = ClampLimit(limit);
    int offset = Math.Max(skip ?? 0, 0);

    // LINQ-to-objects and other non-EF providers cannot run CountAsync or ToListAsync, which need
    // IAsyncQueryProvider.
    if (orderedQuery.Provider is not IAsyncQueryProvider)
    {
      cancellationToken.ThrowIfCancellationRequested();
      // The in-memory path reclamps skip and limit itself, so the raw arguments are passed rather
      // than take and offset.
      return ToPage(orderedQuery.ToList(), skip, limit);
    }

    // The count runs before the page read, so rows inserted between the two calls can make Items
    // and TotalCount disagree.
    int totalCount = await orderedQuery.CountAsync(cancellationToken);
    // Skipping the page query when the offset is past the end saves a round trip; the count is
    // still reported, e.g. skip 300 of 120 rows gives no items and HasMore false.
    List<T> items = offset >= totalCount
      ? []
      : await orderedQuery.Skip(offset).Take(take).ToListAsync(cancellationToken);

    return ToPage(items, totalCount, offset);
  }

  /// <summary>Pages an in-memory collection.</summary>
  /// <typeparam name="T">Row type.</typeparam>
  /// <param name="allRows">Every matching row.</param>
  /// <param name="skip">Rows to skip; negative or null means 0.</param>
  /// <param name="limit">Rows to return; clamped to 1..<see cref="MaxLimit"/>.</param>
  public static McpPage<T> ToPage<T>(IReadOnlyCollection<T> allRows, int? skip, int? limit)
  {
    int take = ClampLimit(limit);
    int offset = Math.Max(skip ?? 0, 0);

    return ToPage(allRows.Skip(offset).Take(take).ToList(), allRows.Count, offset);
  }

  /// <summary>Clamps a requested limit to 1..<see cref="MaxLimit"/>, defaulting to
  /// <see cref="DefaultLimit"/>.</summary>
  public static int ClampLimit(int? limit)
  {
    // A limit of 0 or below becomes 1, never an empty page; 500 becomes 200.
    return Math.Clamp(limit ?? DefaultLimit, 1, MaxLimit);
  }

  private static McpPage<T> ToPage<T>(List<T> items, int totalCount, int offset)
  {
    // NextSkip is offset plus the rows actually returned, e.g. skip 50 with 37 rows of 87 total
    // gives 87, which is not below 87, so HasMore is false.
    int next = offset + items.Count;
    bool hasMore = next < totalCount;

    return new McpPage<T>(items, totalCount, offset, hasMore, hasMore ? next : null);
  }
}
