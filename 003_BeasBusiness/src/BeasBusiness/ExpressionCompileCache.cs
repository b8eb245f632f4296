using System;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace BeasBusiness {

    internal static class ExpressionCompileCache {

        /// <summary>
        /// Entries are held weakly by the expression, so a collected lambda drops its compiled
        /// delegate too; nothing is compiled twice for the same live instance.
        /// </summary>
        private static readonly ConditionalWeakTable<LambdaExpression, Delegate> Compiled = new();


        public static TDelegate CompileCached<TDelegate>(this Expression<TDelegate> expression) where TDelegate : Delegate {
            // Keyed on the expression instance (normally a cached static lambda), so the
            // compiled delegate is shared for as long as the expression itself is alive.
            return (TDelegate)Compiled.GetValue(expression, static lambda => lambda.Compile());
        }
    }
}
