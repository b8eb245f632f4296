using System.Linq.Expressions;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.System.Navigation;

/// <summary>
/// Base response for navigation endpoints
/// </summary>
public record NavigationKeyResponse(string Key);

/// <summary>
/// Generic base controller for entity navigation (First, Last, Previous, Next)
/// </summary>
/// <typeparam name="TDto">The DTO type</typeparam>
/// <typeparam name="TKey">The key type (must be comparable, e.g., int, string)</typeparam>
public abstract class BaseNavigationController<TDto, TKey> : ControllerBase
    where TDto : class
    where TKey : IComparable<TKey>
{
    /// <summary>
    /// Gets the IQueryable for the repository
    /// </summary>
    protected abstract IQueryable<TDto> GetQuery();

    /// <summary>
    /// Gets the key selector expression for the DTO (e.g., d => d.MandantId)
    /// </summary>
    protected abstract Expression<Func<TDto, TKey>> GetKeySelector();

    /// <summary>
    /// Parses the key string to the key type
    /// </summary>
    protected abstract TKey ParseKey(string key);

    /// <summary>
    /// Gets the first record's key
    /// </summary>
    [HttpGet("first")]
    [ProducesResponseType(typeof(NavigationKeyResponse), 200)]
    [ProducesResponseType(404)]
    public ActionResult<NavigationKeyResponse> GetFirst()
    {
        Expression<Func<TDto, TKey>> keySelector = GetKeySelector();
        // Ordering by the key and projecting it first keeps the query to a single key value.
        TKey key = GetQuery().OrderBy(keySelector).Select(keySelector).FirstOrDefault();

        // A default key counts as no record, so an int key of 0 or a null string yields 404 even
        // when such a row exists.
        if (!IsDefault(key))
        {
            return Ok(new NavigationKeyResponse(key.ToString()!));
        }

        return NotFound();
    }

    /// <summary>
    /// Gets the last record's key
    /// </summary>
    [HttpGet("last")]
    [ProducesResponseType(typeof(NavigationKeyResponse), 200)]
    [ProducesResponseType(404)]
    public ActionResult<NavigationKeyResponse> GetLast()
    {
        Expression<Func<TDto, TKey>> keySelector = GetKeySelector();
        // Same as GetFirst with the order reversed.
        TKey key = GetQuery().OrderByDescending(keySelector).Select(keySelector).FirstOrDefault();

        if (!IsDefault(key))
        {
            return Ok(new NavigationKeyResponse(key.ToString()!));
        }

        return NotFound();
    }

    /// <summary>
    /// Gets the previous record's key
    /// </summary>
    [HttpGet("previous")]
    [ProducesResponseType(typeof(NavigationKeyResponse), 200)]
    [ProducesResponseType(404)]
    public ActionResult<NavigationKeyResponse> GetPrevious([FromQuery] string key)
    {
        // Runs before the query; a key the subclass cannot parse throws instead of returning 404.
        TKey parsedKey = ParseKey(key);
        Expression<Func<TDto, TKey>> keySelector = GetKeySelector();
        // Strictly less than the given key, so the given key itself is never returned, and the key
        // need not exist. For keys 3, 7, 9 and key=8 the result is 7.
        TKey result = GetQuery()
            .Select(keySelector)
            .Where(k => k.CompareTo(parsedKey) < 0)
            .OrderByDescending(k => k)
            .FirstOrDefault();

        if (!IsDefault(result))
        {
            return Ok(new NavigationKeyResponse(result.ToString()!));
        }

        return NotFound();
    }

    /// <summary>
    /// Gets the next record's key
    /// </summary>
    [HttpGet("next")]
    [ProducesResponseType(typeof(NavigationKeyResponse), 200)]
    [ProducesResponseType(404)]
    public ActionResult<NavigationKeyResponse> GetNext([FromQuery] string key)
    {
        TKey parsedKey = ParseKey(key);
        Expression<Func<TDto, TKey>> keySelector = GetKeySelector();
        // Strictly greater than the given key, nearest first. For keys 3, 7, 9 and key=7 the
        // result is 9; with key=9 nothing is found and the result is 404.
        TKey result = GetQuery()
            .Select(keySelector)
            .Where(k => k.CompareTo(parsedKey) > 0)
            .OrderBy(k => k)
            .FirstOrDefault();

        if (!IsDefault(result))
        {
            return Ok(new NavigationKeyResponse(result.ToString()!));
        }

        return NotFound();
    }

    /// <summary>
    /// Handles both reference keys, where null means empty, and value keys, where default such as 0
    /// means empty.
    /// </summary>
    private static bool IsDefault(TKey value)
    {
        if (value == null)
        {
            return true;
        }

        return EqualityComparer<TKey>.Default.Equals(value, default!);
    }
}

/// <summary>
/// Convenience base for the common case where TKey == string and the DTO key
/// is already a string (no ParseKey needed).
/// </summary>
public abstract class BaseNavigationController<TDto> : BaseNavigationController<TDto, string>
    where TDto : class
{
    /// <summary>
    /// String keys are used as given, with no trimming or case change.
    /// </summary>
    protected override string ParseKey(string key) => key;
}
