/*
 * Bundles, as delegates, the execution counter access and the keyed reads and writes of values and
 * work values.
 */
using BeasBusiness.Data;
using LinqKit;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Others.Precalculation.Engine;

internal sealed record PkBuffer(bool Hana, Func<decimal> Execs, Action<decimal> SetExecs, Func<IReadOnlyCollection<string>, KeyValuePair<string, object?>[]> Read, Action<IReadOnlyCollection<string>, IReadOnlyList<object?>> Write, Func<IDictionary<string, decimal?>, KeyValuePair<string, object?>[]>? ReadWorkValues = null, Action<IReadOnlyCollection<string>, IReadOnlyList<decimal?>>? WriteWorkValues = null);
