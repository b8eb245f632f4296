using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;

namespace BeasBusiness.Mappings.Entities.WorkOrder.WorkOrderPosition;

/// <summary>
/// Parses and serialises the Documents grid payload of a work order
/// position to/from a list of WorkOrderPositionDocumentEntryDto.
/// Wire format is 5 tab-separated fields per row, rows terminated by
/// CRLF; serialising is limited to a 200-row cap.
///
/// Fields:
///   Info, Version, CrossRef, EntryBy, EntryOn (yyyy/MM/dd)
/// </summary>
public static class WorkOrderPositionDocumentsCodec
{
    private const string CrLf = "\r\n";
    private const string CrLfEscape = "<cr_lf>";
    private const string DateFormat = "yyyy/MM/dd";

    /// <summary>
    /// Cap on the number of rows accepted in one serialised Documents payload.
    /// </summary>
    private const int MaxRows = 200;

    public static List<WorkOrderPositionDocumentEntryDto> Parse(string raw)
    {
        var entries = new List<WorkOrderPositionDocumentEntryDto>();
        if (string.IsNullOrEmpty(raw)) return entries;

        // CRLF is the only row separator. A lone CR or LF stays inside a row.
        var lines = raw.Split(CrLf, StringSplitOptions.None);

        for (int i = 0; i < lines.Length; i++)
        {
            string line = lines[i];
            // The terminating CRLF naturally produces one trailing empty
            // segment after split. Skip that last empty entry.
            if (i == lines.Length - 1 && line.Length == 0)
                break;

            // Rows with fewer than five columns leave the missing fields null. Columns after the
            // fifth are ignored.
            string[] cols = line.Split('\t');

            // Only Info is unescaped. Empty strings become null, so an empty cell and a null field
            // read back the same.
            entries.Add(new WorkOrderPositionDocumentEntryDto
            {
                Info     = cols.Length > 0 ? Unescape(cols[0]) : null,
                Version  = cols.Length > 1 ? NullIfEmpty(cols[1]) : null,
                CrossRef = cols.Length > 2 ? NullIfEmpty(cols[2]) : null,
                EntryBy  = cols.Length > 3 ? NullIfEmpty(cols[3]) : null,
                EntryOn  = cols.Length > 4 ? ParseDate(cols[4]) : null,
            });
        }

        return entries;
    }

    public static string? Serialize(List<WorkOrderPositionDocumentEntryDto>? entries)
    {
        // Null and empty lists both serialise to null. Parse turns null back into an empty list.
        if (entries == null || entries.Count == 0)
            return null;

        if (entries.Count > MaxRows)
            throw new InvalidOperationException(
                $"Documents list exceeds the {MaxRows}-row cap (got {entries.Count}).");

        var sb = new StringBuilder();

        foreach (var e in entries)
        {
            // Tabs are removed before escaping so no value can add a column. Line breaks are
            // escaped only in Info.
            sb.Append(Escape(StripTabs(e.Info)));
            sb.Append('\t');
            sb.Append(StripTabs(e.Version));
            sb.Append('\t');
            sb.Append(StripTabs(e.CrossRef));
            sb.Append('\t');
            sb.Append(StripTabs(e.EntryBy));
            sb.Append('\t');
            // The invariant culture keeps "/" literal, because in a custom format "/" means the
            // culture's date separator. ParseDate reads the same fixed form.
            sb.Append(e.EntryOn?.ToString(DateFormat, CultureInfo.InvariantCulture) ?? "");
            sb.Append(CrLf);
        }

        return sb.ToString();
    }

    private static string? NullIfEmpty(string s) => string.IsNullOrEmpty(s) ? null : s;

    /// <summary>
    /// Decodes the literal CRLF escape tokens used in the Info column
    /// back into real CRLF characters.
    /// </summary>
    private static string? Unescape(string s)
        => string.IsNullOrEmpty(s) ? null : s.Replace(CrLfEscape, CrLf);

    /// <summary>
    /// Encodes line breaks (CRLF, CR or LF) inside a cell value into the
    /// <c>&lt;cr_lf&gt;</c> escape token.
    /// </summary>
    private static string Escape(string? s)
    {
        if (string.IsNullOrEmpty(s))
            return "";

        // CRLF must be replaced first so the pair becomes one token instead of two. A lone CR or
        // LF is also read back as CRLF.
        return s.Replace(CrLf, CrLfEscape)
                .Replace("\r", CrLfEscape)
                .Replace("\n", CrLfEscape);
    }

    private static string StripTabs(string? s) => s?.Replace("\t", "") ?? "";

    private static DateTime? ParseDate(string s)
    {
        if (string.IsNullOrEmpty(s)) return null;
        // A date that does not match exactly yields null rather than an error.
        return DateTime.TryParseExact(s, DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out var dt)
            ? dt
            : null;
    }
}
