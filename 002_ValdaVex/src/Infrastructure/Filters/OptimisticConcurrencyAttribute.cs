using Microsoft.AspNetCore.Mvc;
using System;
using System.Linq;

namespace ValdaVex.Infrastructure.Filters
{
    /// <summary>
    /// Makes an HTTP API act on a record only when the version the web client
    /// says it read is still the version the record has: a record updated by
    /// another web client after it was read is answered with a concurrency
    /// conflict. Without named key parameters the record's key is read from
    /// the action's parameter <c>key</c>.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    sealed class OptimisticConcurrencyAttribute : TypeFilterAttribute
    {
        /// <summary>
        /// Used when the attribute names no key parameters.
        /// </summary>
        static readonly string[] SingleKey = { "key" };

        readonly string table;
        readonly string[] keyArguments;

        /// <summary>
        /// Creates an instance of this attribute from the things the filter
        /// is constructed with.
        /// </summary>
        /// <param name="table">The table of the record to watch.</param>
        /// <param name="keyArguments">The action's parameters that make up the whole key of the record after ALL of them are taken into account.</param>
        public OptimisticConcurrencyAttribute(string table, params string[] keyArguments) : base(typeof(OptimisticConcurrencyFilter))
        {
            this.table = table;
            // The filter receives the key parameters in this order and reads the key in the same
            // order.
            this.keyArguments = keyArguments.Length > 0 ? keyArguments : SingleKey;
            // Arguments is rebuilt here and again in each init accessor, because named properties
            // are set after the constructor and the filter must get their final values.
            Arguments = FilterArguments();
        }

        string[] ignoring = Array.Empty<string>();
        /// <summary>The properties whose value does not describe whether the record has been changed.</summary>
        public string[] Ignoring
        {
            get => ignoring;
            init
            {
                ignoring = value;
                // Positional order must match the filter's constructor after its services: table,
                // keys, ignored, included.
                Arguments = FilterArguments();
            }
        }

        string[] including = Array.Empty<string>();
        /// <summary>The subtables that are read as part of the record.</summary>
        public string[] Including
        {
            get => including;
            init
            {
                including = value;
                Arguments = FilterArguments();
            }
        }

        /// <summary>
        /// The arguments of <see cref="OptimisticConcurrencyFilter"/>'s
        /// constructor once the named ones of this attribute are read too.
        /// </summary>
        object?[] FilterArguments() => new object?[] { table, keyArguments, ignoring, including };
    }
}
