namespace BeasBusiness.Services.Implementations.Entities.Personnel;

/// <summary>
/// Compares codes trimmed, with blank treated as no code: yields the trimmed incoming
/// code when it differs from the stored one, otherwise null.
/// </summary>
internal static class ChangedCode
{
	public static string? Of(string? incoming, string? stored)
	{
		var trimmedIncoming = Trimmed(incoming);
		// Example: incoming " A1 " against stored "A1" yields null; incoming "  " against stored
		// "A1" also yields null, so a code can never be cleared through this.
		return trimmedIncoming == Trimmed(stored) ? null : trimmedIncoming;
	}

	private static string? Trimmed(string? value)
		=> string.IsNullOrWhiteSpace(value) ? null : value.Trim();
}
