/*
 * Converts between a list of document entries and one text blob in which each entry is a
 * CRLF-terminated row of five tab-separated fields: info, version, cross-reference, entry-by and
 * entry date. Serialize strips tabs from every text field and replaces line breaks in the info
 * field with a marker, so rows and columns cannot be confused. Parse splits on CRLF and then on
 * tabs, and turns the marker back into CRLF. Empty fields come back as null, and dates use one
 * fixed invariant year/month/day format in both directions.
 */
using BeasBusiness.Models.Resource;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace BeasBusiness.Mappings.Entities.Resource
{
    internal static class ResourceDocumentsCodec
    {
        private const string CrLf = "\r\n";
        private const string CrLfEscape = "<cr_lf>";
        private const string DateFormat = "yyyy/MM/dd";
        private const int MaxRows = 200;

        public static List<ResourceDocumentEntryDto> Parse(string? raw)
        {
            var list = new List<ResourceDocumentEntryDto>();
            if (string.IsNullOrEmpty(raw))
                return list;
            var lines = raw.Split(CrLf, StringSplitOptions.None);
            for (int i = 0; i < lines.Length; i++)
            {
                var line = lines[i];
                // Every serialized row ends in CRLF, so the split leaves an empty last element.
                // For example, "a\t\t\t\t\r\n" splits into ["a\t\t\t\t", ""] and yields one entry.
                // Empty lines before the end still become all-null entries.
                if (i == lines.Length - 1 && line.Length == 0)
                    break;
                // Rows with fewer than five columns leave the missing trailing fields null instead
                // of failing.
                var parts = line.Split('\t', StringSplitOptions.None);
                list.Add(new ResourceDocumentEntryDto
                {
                    Info = parts.Length > 0 ? Unescape(parts[0]) : null,
                    Version = parts.Length > 1 ? NullIfEmpty(parts[1]) : null,
                    CrossRef = parts.Length > 2 ? NullIfEmpty(parts[2]) : null,
                    EntryBy = parts.Length > 3 ? NullIfEmpty(parts[3]) : null,
                    EntryOn = parts.Length > 4 ? ParseDate(parts[4]) : null,
                });
            }
            return list;
        }

        public static string? Serialize(List<ResourceDocumentEntryDto>? entries)
        {
            // A null or empty list becomes null rather than an empty string, and Parse turns null
            // back into an empty list.
            if (entries == null || entries.Count == 0)
                return null;
            // A list longer than the cap throws instead of being truncated, so nothing is written.
            if (entries.Count > MaxRows)
                throw new InvalidOperationException($"Documents list exceeds the {MaxRows}-row cap (got {entries.Count}).");
            var sb = new StringBuilder();
            foreach (var e in entries)
            {
                sb.Append(Escape(StripTabs(e.Info)));
                sb.Append('\t');
                sb.Append(StripTabs(e.Version));
                sb.Append('\t');
                sb.Append(StripTabs(e.CrossRef));
                sb.Append('\t');
                sb.Append(StripTabs(e.EntryBy));
                sb.Append('\t');
                // A missing date writes an empty field, which ParseDate reads back as null.
                sb.Append(e.EntryOn?.ToString(DateFormat, CultureInfo.InvariantCulture) ?? "");
                sb.Append(CrLf);
            }
            return sb.ToString();
        }

        private static string? NullIfEmpty(string? s)
        {
            return string.IsNullOrEmpty(s) ? null : s;
        }

        private static string? Unescape(string? s)
        {
            return string.IsNullOrEmpty(s) ? null : s.Replace(CrLfEscape, CrLf);
        }

        private static string Escape(string? s)
        {
            if (s == null)
                return "";
            // CRLF is replaced first so that the pair becomes one marker, not two. A lone \r or \n
            // also becomes the marker and so comes back from Parse as CRLF.
            return s.Replace(CrLf, CrLfEscape).Replace("\r", CrLfEscape).Replace("\n", CrLfEscape);
        }

        private static string StripTabs(string? s)
        {
            return s == null ? "" : s.Replace("\t", "");
        }

        private static DateTime? ParseDate(string? s)
        {
            if (string.IsNullOrEmpty(s))
                return null;
            // Text that does not match the format exactly yields null rather than throwing.
            if (DateTime.TryParseExact(s, DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
                return date;
            return null;
        }
    }
}
