namespace BeasBusiness.Others.Shared.Translation;

/// <summary>
/// Translation dictionary of the desktop client.
/// </summary>
public interface IDesktopDictionaryProvider
{
  /// <summary>
  /// Translator for a language over the whole dictionary.
  /// </summary>
  Task<Func<string, string>> TranslatorAsync(
    string languageId, CancellationToken ct = default);

  /// <summary>
  /// Translator for the user interface.
  /// </summary>
  Task<Func<string, string>> ForUserInterfaceAsync(
    CancellationToken ct = default);

  /// <summary>
  /// Whole-text translator for a language.
  /// </summary>
  Task<Func<string, string>> WholeTextAsync(
    string languageId, CancellationToken ct = default);

  /// <summary>
  /// The language setup text, or null when there is none.
  /// </summary>
  Task<string?> SetupLanguageAsync(CancellationToken ct = default);
}
