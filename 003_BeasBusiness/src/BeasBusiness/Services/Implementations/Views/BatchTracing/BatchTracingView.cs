/*
 * Holds one detail row of document fields, most of them nullable, and adds a helper that projects
 * a sequence and keeps each distinct projected value once, in a list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BeasBusiness.Services.Implementations.Views.BatchTracing
{
    internal sealed class DocumentDetailRow
    {
        /// <summary>
        /// This is the only non-nullable member, so an unset row reads 0 here rather than null.
        /// </summary>
        public int          DocEntry       { get; set; }
        public int?         LineNum        { get; set; }
        public int?         DocNum         { get; set; }
        public string?      Reference2     { get; set; }
        public string?      Comments       { get; set; }
        public string?      PersonnelId    { get; set; }
        public string?      Station        { get; set; }
        public string?      BeasVersion    { get; set; }
        public int?         WoDocEntry     { get; set; }
        public int?         WoLine         { get; set; }
        public int?         BomPosition    { get; set; }
        public string?      BaseType       { get; set; }
        public int?         BaseDocEntry   { get; set; }
        public string?      ItemVersion    { get; set; }
    }

    internal static class BatchTraceEnumerableExtensions
    {
        /// <summary>
        /// The list is built eagerly, so the selector runs once per element at call time. The
        /// default equality comparer is used and nulls collapse to one entry: DocEntry values 5, 5,
        /// 7 give [5, 7].
        /// </summary>
        public static List<TValue> DistinctValues<TSource, TValue>(
            this IEnumerable<TSource> source,
            Func<TSource, TValue> selector) =>
            source.Select(selector).Distinct().ToList();
    }
}
