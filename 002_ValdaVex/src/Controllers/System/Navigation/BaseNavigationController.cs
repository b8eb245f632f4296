/*
 * Provides the shared endpoints that step through one entity set key by key: first, last, previous
 * and next. Subclasses supply the queryable source, the key selector expression and the parsing of
 * the incoming string key. Each endpoint orders or filters that query by the key, projects to the
 * key alone and takes a single value. The found key is returned as its ToString text inside
 * NavigationKeyResponse.
 */
using System.Linq;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.System.Navigation
{
    public abstract class BaseNavigationController<TDto, TKey> : ControllerBase
        where TDto : class
        where TKey : IComparable<TKey>
    {
        protected abstract IQueryable<TDto> GetQuery();
        protected abstract Expression<Func<TDto, TKey>> GetKeySelector();
        /// <summary>
        /// Runs before any query in previous and next, so a parse exception ends the request before
        /// the repository is read.
        /// </summary>
        protected abstract TKey ParseKey(string key);

        [HttpGet("first")]
        [ProducesResponseType(typeof(NavigationKeyResponse), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        public ActionResult<NavigationKeyResponse> GetFirst()
        {
            var selector = GetKeySelector();
            var firstKey = GetQuery()
                .OrderBy(selector)
                .Select(selector)
                .FirstOrDefault();

            // A default key counts as "no row." For int keys, keys {0, 5} make GetFirst pick 0,
            // which IsDefault rejects, giving 404.
            return !IsDefault(firstKey)
                ? Ok(new NavigationKeyResponse(firstKey.ToString()))
                : NotFound();
        }

        [HttpGet("last")]
        [ProducesResponseType(typeof(NavigationKeyResponse), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        public ActionResult<NavigationKeyResponse> GetLast()
        {
            var selector = GetKeySelector();
            var lastKey = GetQuery()
                .OrderByDescending(selector)
                .Select(selector)
                .FirstOrDefault();

            return !IsDefault(lastKey)
                ? Ok(new NavigationKeyResponse(lastKey.ToString()))
                : NotFound();
        }

        [HttpGet("previous")]
        [ProducesResponseType(typeof(NavigationKeyResponse), StatusCodes.Status200OK)]
        public ActionResult<NavigationKeyResponse> GetPrevious([FromQuery] string key)
        {
            var parsedKey = ParseKey(key);
            var selector = GetKeySelector();
            // Projecting to keys first lets the strict less-than filter and the descending order
            // pick the nearest smaller key. For example, keys 3, 7, 9 with key=7 give 3, and key=3
            // gives nothing.
            var previousKey = GetQuery()
                .Select(selector)
                .Where(k => k.CompareTo(parsedKey) < 0)
                .OrderByDescending(k => k)
                .FirstOrDefault();

            // When there is no neighbour, the result is 200 with a null Key rather than the 404
            // that first and last return.
            return Ok(new NavigationKeyResponse(IsDefault(previousKey) ? null : previousKey.ToString()));
        }

        [HttpGet("next")]
        [ProducesResponseType(typeof(NavigationKeyResponse), StatusCodes.Status200OK)]
        public ActionResult<NavigationKeyResponse> GetNext([FromQuery] string key)
        {
            var parsedKey = ParseKey(key);
            var selector = GetKeySelector();
            // Mirror of previous. Keys 3, 7, 9 with key=7 give 9, and key=9 gives a null Key.
            var nextKey = GetQuery()
                .Select(selector)
                .Where(k => k.CompareTo(parsedKey) > 0)
                .OrderBy(k => k)
                .FirstOrDefault();

            return Ok(new NavigationKeyResponse(IsDefault(nextKey) ? null : nextKey.ToString()));
        }

        /// <summary>
        /// Treats null and the type's default the same way. For int keys this means 0, and for
        /// string keys it means null but not an empty string.
        /// </summary>
        private static bool IsDefault(TKey value)
            => value == null || EqualityComparer<TKey>.Default.Equals(value, default!);
    }

    /// <summary>
    /// String-keyed shorthand whose ParseKey passes the key through, so subclasses only provide the
    /// query and the selector.
    /// </summary>
    public abstract class BaseNavigationController<TDto> : BaseNavigationController<TDto, string>
        where TDto : class
    {
        protected override string ParseKey(string key) => key;
    }

    public record NavigationKeyResponse(string Key);
}
