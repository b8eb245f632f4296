using System.Collections.Concurrent;
using System.Linq.Expressions;
using System.Reflection;
using System.ComponentModel.DataAnnotations.Schema;

namespace BeasBusiness.Others.WorkOrders.Explosion;

internal static class ColumnCopier
{
	// One map per (source, target) type pair, built once.
	private static readonly ConcurrentDictionary<(Type Source, Type Target), IReadOnlyList<Pair>> Maps = new();

	private static readonly ConcurrentDictionary<Type, Dictionary<string, PropertyInfo>> ColumnsByType = new();

	private sealed record Pair(string Column, PropertyInfo Source, PropertyInfo Target, Func<object?, object?> Convert);

	/// <summary>
	/// Copies every column both types map, converting numerics and defaulting nulls for
	/// non-nullable targets.
	/// </summary>
	public static void Copy<TSource, TTarget>(TSource source, TTarget target)
		where TSource : class where TTarget : class
	{
		// The map is keyed by the generic types, so a derived instance copies only the columns of
		// its declared type.
		foreach (var pair in MapFor(typeof(TSource), typeof(TTarget)))
			pair.Target.SetValue(target, pair.Convert(pair.Source.GetValue(source)));
	}

	// Copies the named columns whose source value differs from the target's, and names them.
	// A column the model lacks, or cannot write, is skipped.
	//
	// Both sides are compared through their default value, so a missing value and the
	// type's default are no change.
	public static List<ColumnChange> CopyChanged<T>(T source, T target, IEnumerable<string> columns) where T : class
	{
		var byColumn = ColumnsByType.GetOrAdd(typeof(T), ColumnsOf);
		var changed = new List<ColumnChange>();
		foreach (var name in columns)
		{
			if (!byColumn.TryGetValue(name, out var property) || !property.CanWrite)
				continue;
			var before = property.GetValue(target);
			var after = property.GetValue(source);
			var type = property.PropertyType;
			// Trailing spaces and null versus default count as equal here, so such a column is
			// neither written nor reported.
			if (Equals(WithDefault(before, type), WithDefault(after, type)))
				continue;
			// The raw source value is written, without the numeric conversion Set applies.
			property.SetValue(target, after);
			changed.Add(new ColumnChange(name, before, after));
		}
		return changed;
	}

	// Row access by column name, over the columns a model maps to.
	public static object? Get(object row, string column) =>
		Property(row.GetType(), column).GetValue(row);

	public static void Set(object row, string column, object? value)
	{
		var property = Property(row.GetType(), column);
		var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
		// Only numeric-to-numeric mismatches are converted; any other mismatch is left for
		// SetValue to reject.
		if (value is not null && value.GetType() != type && IsNumeric(type) && IsNumeric(value.GetType()))
			value = Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
		property.SetValue(row, value);
	}

	public static void CopyColumn(object source, string sourceColumn, object target, string targetColumn) =>
		Set(target, targetColumn, Get(source, sourceColumn));

	public static IReadOnlyCollection<string> ColumnNames(Type type) => ColumnsByType.GetOrAdd(type, ColumnsOf).Keys;

	private static PropertyInfo Property(Type type, string column) =>
		ColumnsByType.GetOrAdd(type, ColumnsOf).TryGetValue(column, out var property)
			? property
			: throw new InvalidOperationException($"{type.Name} maps no column {column}.");

	// What a comparison sees of a value: the default value where none is set.
	// A null string and an empty one are the same content; so are a null numeric and 0.
	//
	// String compare trims trailing spaces only; leading spaces stay the value's.
	private static object? WithDefault(object? value, Type type)
	{
		var underlying = Nullable.GetUnderlyingType(type) ?? type;
		if (underlying == typeof(string))
			return ((string?)value ?? string.Empty).TrimEnd();
		// A null reference-type value stays null, so only value types gain a default.
		return value ?? (underlying.IsValueType ? Activator.CreateInstance(underlying) : null);
	}

	// Columns the two models both name.
	public static IReadOnlyList<string> SharedColumns<TSource, TTarget>() =>
		MapFor(typeof(TSource), typeof(TTarget)).Select(pair => pair.Column).ToList();

	private static IReadOnlyList<Pair> MapFor(Type source, Type target) => Maps.GetOrAdd((source, target), key => Build(key.Source, key.Target));

	private static IReadOnlyList<Pair> Build(Type source, Type target)
	{
		var byColumn = ColumnsOf(target);
		var pairs = new List<Pair>();
		// Source columns without a writable target of the same name are dropped, not reported.
		foreach (var (column, sourceProperty) in ColumnsOf(source))
			if (byColumn.TryGetValue(column, out var targetProperty) && targetProperty.CanWrite)
				pairs.Add(new Pair(column, sourceProperty, targetProperty, Converter(column, sourceProperty.PropertyType, targetProperty.PropertyType)));
		return pairs;
	}

	// Mappings are discovered on the model, not written down: a new column is copied the
	// day the model gains it. Properties opt out with [NotMapped].
	private static Dictionary<string, PropertyInfo> ColumnsOf(Type type)
	{
		// Column names match case-insensitively, so two properties naming one column differently
		// in case collide and the later one wins.
		var columns = new Dictionary<string, PropertyInfo>(StringComparer.OrdinalIgnoreCase);
		foreach (var property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
		{
			if (!property.CanRead || property.GetCustomAttribute<NotMappedAttribute>() is not null)
				continue;
			var name = property.GetCustomAttribute<ColumnAttribute>()?.Name;
			if (!string.IsNullOrEmpty(name))
				columns[name] = property;
		}
		return columns;
	}

	// A column the two models cannot hold in common fails the map.
	private static Func<object?, object?> Converter(string column, Type from, Type to)
	{
		var fromCore = Nullable.GetUnderlyingType(from) ?? from;
		var toCore = Nullable.GetUnderlyingType(to) ?? to;
		// A plain value-type target cannot hold null, so a null source becomes that type's
		// default, e.g. null into int gives 0.
		bool targetTakesNull = !to.IsValueType || Nullable.GetUnderlyingType(to) is not null;
		if (fromCore == toCore)
			return value => value ?? (targetTakesNull ? null : Activator.CreateInstance(toCore));
		if (IsNumeric(fromCore) && IsNumeric(toCore))
			return value => value is null
				? (targetTakesNull ? null : Activator.CreateInstance(toCore))
				: Convert.ChangeType(value, toCore, System.Globalization.CultureInfo.InvariantCulture);
		// Thrown while the map is built, so it surfaces on the first copy of that type pair.
		throw new InvalidOperationException(
			$"Column {column} cannot be copied: {from.Name} on the master model, {to.Name} on the work order model.");
	}

	private static bool IsNumeric(Type type) =>
		type == typeof(int) || type == typeof(short) || type == typeof(long) || type == typeof(byte)
		|| type == typeof(decimal) || type == typeof(double) || type == typeof(float);
}
