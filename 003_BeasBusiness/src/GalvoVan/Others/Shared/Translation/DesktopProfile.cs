/*
 * Translates desktop interface text through a dictionary looked up by lowercased text. The whole
 * cleaned text is tried first, then a spelling with "ss" replaced by "ß", and only then each word
 * on its own, with an '&' accelerator marker carried into the translation where its letter can be
 * found. Results are cached per instance, keyed by the raw input.
 */
namespace BeasBusiness.Others.Shared.Translation;

internal sealed record DesktopDictionaryEntry(string Target, string UserText);

internal sealed class DesktopTextTranslator
{
    private const string Delimiters = " \t,!\"#$%'()*+./:;<=>?[\\]_{}~";

    private readonly IReadOnlyDictionary<string, DesktopDictionaryEntry> dictionary;
    private readonly Dictionary<string, string> translated = new(StringComparer.Ordinal);

    public DesktopTextTranslator(IReadOnlyDictionary<string, DesktopDictionaryEntry> dictionary)
    {
        this.dictionary = dictionary;
    }

    public string Translate(string text)
    {
        // Text starting with '<' or ':' comes back untouched, and null comes back null.
        if (text is null || text.StartsWith('<') || text.StartsWith(':'))
        {
            return text;
        }

        if (text.Trim().Length == 0)
        {
            return "";
        }

        // The cache is checked before cleaning, so "'Save'" and "Save" are cached as separate
        // entries.
        if (translated.TryGetValue(text, out var cached))
        {
            return cached;
        }

        var result = TranslateText(Clean(text));
        translated[text] = result;

        return result;
    }

    private static string Clean(string text)
    {
        // Everything from "%%" on is cut, then one leading quote and one trailing quote or colon.
        // For example, "'Save:%% note" becomes "'Save:", then "Save:", then "Save".
        var comment = text.IndexOf("%%", StringComparison.Ordinal);
        if (comment >= 0)
        {
            text = text[..comment];
        }

        if (text.StartsWith('\'') || text.StartsWith('"'))
        {
            text = text[1..];
        }

        if (text.EndsWith('\'') || text.EndsWith('"') || text.EndsWith(':'))
        {
            text = text[..^1];
        }

        return text;
    }

    private string TranslateText(string text)
    {
        if (dictionary.TryGetValue(text.ToLowerInvariant(), out var found))
        {
            // A found entry whose wordings are both blank returns the cleaned text as it is,
            // without a word-by-word attempt.
            return Wording(found) ?? text;
        }

        // Every "ss" is replaced at once. If the "ß" entry has no wording, the text falls through
        // to the word-by-word pass.
        if (text.Contains("ss", StringComparison.Ordinal)
            && dictionary.TryGetValue(
                text.Replace("ss", "ß", StringComparison.Ordinal).ToLowerInvariant(),
                out var sharp)
            && Wording(sharp) is { } sharpTranslation)
        {
            return sharpTranslation;
        }

        return WordByWord(text);
    }

    private static string? Wording(DesktopDictionaryEntry entry)
    {
        // A user's own wording wins over the dictionary target.
        if (!string.IsNullOrWhiteSpace(entry.UserText))
        {
            return entry.UserText;
        }

        return string.IsNullOrWhiteSpace(entry.Target) ? null : entry.Target;
    }

    private string WordByWord(string text)
    {
        // Each word is translated and then followed by its delimiter unchanged. Adjacent
        // delimiters produce empty words, which come back as they are: "Save, Close" splits into
        // "Save" with ",", "" with " ", and "Close".
        var result = new System.Text.StringBuilder();
        var index = 0;

        while (index < text.Length)
        {
            var word = new System.Text.StringBuilder();
            var delimiter = "";
            // The accelerator ends up at the index of the last '&' in the word, while the letter
            // is the character right after the first '&'.
            var accelerator = -1;
            var acceleratorLetter = "";

            while (index < text.Length)
            {
                var character = text[index];
                if (Delimiters.Contains(character))
                {
                    delimiter = character.ToString();
                    index++;
                    break;
                }

                if (accelerator >= 0 && acceleratorLetter.Length == 0)
                {
                    acceleratorLetter = character.ToString();
                }

                if (character == '&')
                {
                    accelerator = word.Length;
                }

                word.Append(character);
                index++;
            }

            result.Append(TranslateWord(word.ToString(), accelerator, acceleratorLetter)).Append(delimiter);
        }

        return result.ToString();
    }

    private string TranslateWord(string word, int accelerator, string acceleratorLetter)
    {
        var key = word.ToLowerInvariant();
        // Single characters and empty words are never looked up.
        if (key.Length <= 1)
        {
            return word;
        }

        DesktopDictionaryEntry? entry = null;

        if (accelerator >= 0)
        {
            // The spelling with the '&' removed is tried first, so "&save" looks up "save".
            dictionary.TryGetValue(key.Remove(accelerator, 1), out entry);
        }

        entry ??= dictionary.GetValueOrDefault(key);

        if (entry is null
            && key.Contains("ss", StringComparison.Ordinal)
            && dictionary.TryGetValue(key.Replace("ss", "ß", StringComparison.Ordinal), out var sharp)
            && !string.IsNullOrEmpty(sharp.Target))
        {
            entry = sharp;
        }

        // Word-by-word uses only Target, never UserText.
        if (entry is null)
        {
            return word;
        }

        // The translation drops the accelerator, so the marker follows the letter it used to stand at.
        var translation = entry.Target ?? "";
        if (translation.Length == 0)
        {
            return word;
        }

        // "&Save" translated as "Speichern" finds "S" at 0 and becomes "&Speichern". If the letter
        // is not in the translation, no marker is added.
        if (acceleratorLetter.Length > 0 && !translation.Contains('&'))
        {
            var position = translation.IndexOf(acceleratorLetter, StringComparison.OrdinalIgnoreCase);
            if (position >= 0)
            {
                translation = translation.Insert(position, "&");
            }
        }

        return translation;
    }
}
