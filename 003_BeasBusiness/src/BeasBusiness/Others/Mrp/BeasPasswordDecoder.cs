using System.Globalization;
using System.Text;

namespace BeasBusiness.Others.Mrp;

/// <summary>
/// Decodes a stored password. Two encodings are recognized by their prefix: a
/// space-separated list of ordinals, each raised by its position, and a legacy text whose
/// characters are each shifted up by their position.
/// </summary>
internal static class BeasPasswordDecoder
{
	/// <summary>Prefix of the space-separated ordinal encoding.</summary>
	private const string CodeListPrefix = "$?";

	/// <summary>Prefix of the legacy shifted encoding.</summary>
	private const string ShiftedTextPrefix = "$!";

	/// <summary>
	/// The stored password as typed, or a blank string when nothing is stored.
	/// A value without a known prefix is passed through unchanged.
	/// </summary>
	/// <param name="stored">The stored value.</param>
	public static string Decode(string? stored)
	{
		// Null and empty both decode to an empty string.
		if (string.IsNullOrEmpty(stored))
		{
			return string.Empty;
		}

		// The code-list prefix is checked before the shifted prefix; each is removed before
		// decoding.
		if (stored.StartsWith(CodeListPrefix, StringComparison.Ordinal))
		{
			return DecodeCodeList(stored[CodeListPrefix.Length..]);
		}

		if (stored.StartsWith(ShiftedTextPrefix, StringComparison.Ordinal))
		{
			return DecodeShiftedText(stored[ShiftedTextPrefix.Length..]);
		}

		return stored;
	}

	/// <summary>Space-separated ordinals: each ordinal minus its 1-based position.</summary>
	private static string DecodeCodeList(string codes)
	{
		// Repeated or surrounding spaces are ignored; a token that is not an integer makes
		// int.Parse throw.
		string[] ordinals = codes.Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
		StringBuilder builder = new(ordinals.Length);

		for (int position = 1; position <= ordinals.Length; position++)
		{
			// Positions start at 1: "66 67" gives 65 and 65, two equal characters.
			int code = int.Parse(ordinals[position - 1], NumberStyles.Integer, CultureInfo.InvariantCulture);
			builder.Append((char)(code - position));
		}

		return builder.ToString();
	}

	/// <summary>Legacy shifted text: every ordinal minus its 1-based position.</summary>
	private static string DecodeShiftedText(string shifted)
	{
		StringBuilder builder = new(shifted.Length);

		for (int position = 1; position <= shifted.Length; position++)
		{
			// The shift follows character index only, so the n-th character loses n, e.g. a stored
			// 'B' in position 1 becomes 'A'.
			builder.Append((char)(shifted[position - 1] - position));
		}

		return builder.ToString();
	}
}
