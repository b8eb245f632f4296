/*
 * Turns a flat sequence of typed log lines into titled sections, translating German section
 * titles, field labels and selected field values into English through fixed ordinal lookup tables.
 * ToSections walks the lines once and treats the most recently opened section as current. Section
 * and footer lines open a new section, field lines add label/value pairs, and row lines add value
 * rows to the current section. If no section is open yet, an untitled one is opened first. Text
 * that has no table entry passes through unchanged.
 */
using BeasBusiness.Models.BeasJournal;

namespace BeasBusiness.Mappings.Entities.BeasJournal;

internal static class LegacyProtokollMapper
{
    /// <summary>
    /// Line type codes are matched exactly and case-sensitively against ProtokollLineDto.Type.
    /// Lines of any other type are ignored.
    /// </summary>
    private const string SectionLine = "UB";
    private const string FieldLine = "T2";
    private const string RowLine = "CA";
    private const string FooterLine = "L";

    /// <summary>
    /// Ordinal comparison means a title is translated only on an exact match of case and spacing;
    /// unmatched titles are kept as they are.
    /// </summary>
    private static readonly Dictionary<string, string> SectionTitles = new(StringComparer.Ordinal)
    {
        ["Nachkalkulation"] = "Post calculation",
        ["Preisfindung"] = "Pricing",
        ["Baugruppe Einbuchen"] = "Assembly receipt",
        ["Einbuchen"] = "receipt"
    };

    /// <summary>
    /// Keys keep the leading dashes and double spaces of the raw field text, so a label matches
    /// only when that text is reproduced exactly.
    /// </summary>
    private static readonly Dictionary<string, string> FieldLabels = new(StringComparer.Ordinal)
    {
        ["Aufgerufen von"] = "Called by",
        ["Bewertungstyp"] = "valuation type",
        ["Bewertung Istpreis"] = "Valuation Actual Price",
        ["Umrechnung aufgelaufene Kosten auf"] = "Conversion Accumulated Cost on",
        ["Kalkulationsschema"] = "Calculation schema",
        ["Bewertung"] = "Valuation",
        ["Preisfindung"] = "Pricing",
        ["Materialpreisfindung Istkosten"] = "Material pricing actual costs",
        ["Umrechnung auf Buchungsmenge"] = "Conversion on Quantity to post in",
        ["Preisfindung bei Bewertung"] = "Pricing at Valuation",
        ["Hochrechnung auf Buchungsmenge"] = "Projection on Quantity to post in",
        ["Material zu Realkosten"] = "Material to Real Cost",
        ["Material zu Plankosten"] = "Material to Planned costs",
        ["Fertigungskosten zu Realkosten"] = "L+M costs to Real Cost",
        ["Fertigungskosten zu Plankosten"] = "L+M costs to Planned costs",
        ["Zuschlag Herstellungskosten zu Realkosten"] = "surcharge Costs of goods sold to Real Cost",
        ["Zuschlag Herstellungskosten zu Plankosten"] = "surcharge Costs of goods sold to Planned costs",
        ["Zuschlag Selbstkosten zu Realkosten"] = "surcharge Cost of Sales to Real Cost",
        ["Zuschlag Selbstkosten zu Plankosten"] = "surcharge Cost of Sales to Planned costs",
        ["bisher gebucht"] = "as yet booked",
        ["-  Material bereits gebucht"] = "-  Material already booked",
        ["-  Fertigung bereits gebucht"] = "-  Production already booked",
        ["-  Zuschlag bereits gebucht"] = "-  surcharge already booked",
        ["Berechnete Materialkosten"] = "calculated Material Costs",
        ["Berechnete Fertigungskosten"] = "calculated L+M costs",
        ["Berechnete Zuschlag"] = "calculated surcharge ",
        ["Gesamtpreis (Material + Fertigung + Zuschlag)"] = "Total Price (Material + Production + surcharge)",
        ["Einzelpreis (Material + Fertigung + Zuschlag)"] = "Price (Material + Production + surcharge)",
        ["Artikel"] = "Item",
        ["Bewertungsmethode"] = "Valuation method",
        ["Einzelpreis"] = "Price",
        ["Währung"] = "Currency",
        ["Menge"] = "Quantity",
        ["Lager"] = "Warehouse",
        ["Konto"] = "Account",
        ["Charge"] = "Batch",
        ["Einbuchung Beleg (docentry)"] = "Receipt document (docentry)",
        ["Anwender"] = "User",
        ["Station"] = "Work station",
        ["beas Version"] = "beas Version",
        ["Datum / Zeit"] = "Date / Time"
    };

    /// <summary>
    /// Keyed by the English label that FieldLabels produces, not the raw German label, so a value
    /// is looked up only after its label has been translated. Labels without an entry keep their
    /// raw value.
    /// </summary>
    private static readonly Dictionary<string, Dictionary<string, string>> FieldValues = new(StringComparer.Ordinal)
    {
        ["Valuation"] = new Dictionary<string, string>(StringComparer.Ordinal)
        {
            ["Fertigungsplankosten"] = "Production planned costs",
            ["Fertigungsplankosten, Istmaterialkosten"] = "L+M Cost (Plan) + Material Cost (Actual)",
            ["Nachkalkulationspreis (Istmaterialkosten bei Teillieferung)"]
                = "production costs (actual material costs at partial receiving)",
            ["Nachkalkulationspreis (Sollmaterialkosten bei Teillieferung)"]
                = "production costs (planned material costs at partial receiving)",
            ["Nachkalkulationspreis (Teillieferung zu Material / Fertigungsplankosten)"]
                = "Post calculation  (Partial delivery to Material / Production planned costs)"
        },
        ["Pricing at Valuation"] = new Dictionary<string, string>(StringComparer.Ordinal)
        {
            ["Herstellungskosten zu Grenzkosten"] = "Costs of goods sold to Marginal Cost",
            ["Herstellungskosten zu Vollkosten"] = "Costs of goods sold to Full Cost",
            ["Selbstkosten zu Grenzkosten"] = "Cost of Sales to Marginal Cost",
            ["Selbstkosten zu Vollkosten"] = "Cost of Sales to Full Cost",
            ["Material- und Fertigung Grenzkosten"] = "Material and Production to Marginal Cost",
            ["Material- und Fertigung Vollkosten"] = "Material and Production to Full Cost"
        },
        ["Valuation Actual Price"] = new Dictionary<string, string>(StringComparer.Ordinal)
        {
            ["Buchungspreis"] = "Price from receipt",
            ["Artikel-Bewertungsmethode"] = "Item valuation method"
        },
        ["valuation type"] = new Dictionary<string, string>(StringComparer.Ordinal)
        {
            ["Einstufig"] = "One step"
        }
    };

    /// <summary>
    /// Returns sections in the order they were opened and enumerates the input once. Empty input
    /// yields an empty list.
    /// </summary>
    public static List<ProtokollSectionDto> ToSections(
        IEnumerable<ProtokollLineDto> lines)
    {
        var sections = new List<ProtokollSectionDto>();
        // Field and row lines attach to the section held here; Open replaces it.
        ProtokollSectionDto? current = null;

        // Captures current and sections, and returns the new section so callers can open and use
        // it in one expression.
        ProtokollSectionDto Open(string title)
        {
            current = new ProtokollSectionDto
            {
                Title = title
            };
            sections.Add(current);
            return current;
        }

        foreach (var line in lines)
        {
            switch (line.Type)
            {
                case SectionLine:
                    // A section line without fields gets an empty title rather than failing.
                    var headerTitle = line.Fields.FirstOrDefault() ?? string.Empty;
                    Open(SectionTitles.GetValueOrDefault(
                        headerTitle,
                        headerTitle));
                    break;

                // A footer opens a fresh untitled section, so fields after it do not land in the
                // preceding titled section.
                case FooterLine:
                    Open(string.Empty);
                    break;

                case FieldLine:
                    // A field line without a label carries nothing to store and is skipped.
                    if (line.Fields.Length == 0)
                    {
                        break;
                    }

                    var label = FieldLabels.GetValueOrDefault(
                        line.Fields[0],
                        line.Fields[0]);
                    // A label without a second field is stored with an empty value.
                    var rawValue = line.Fields.Length > 1
                        ? line.Fields[1]
                        : string.Empty;

                    // Example: raw fields "Bewertung" and "Fertigungsplankosten" give label
                    // "Valuation", which has a value map, so the value becomes "Production planned
                    // costs". TryAdd keeps the first value when a label repeats within one
                    // section.
                    var value = FieldValues.TryGetValue(label, out var map)
                        ? map.GetValueOrDefault(rawValue, rawValue)
                        : rawValue;

                    (current ?? Open(string.Empty)).Fields
                        .TryAdd(label, value);
                    break;

                // Lines without fields are skipped by the guard. The first field becomes the row
                // name and the rest become its values, so a one-field line gives a row with an
                // empty value list.
                case RowLine when line.Fields.Length != 0:
                    (current ?? Open(string.Empty)).Rows.Add(new ProtokollRowDto
                    {
                        Name = line.Fields[0],
                        Values = line.Fields.Skip(1).ToList()
                    });
                    break;
            }
        }

        // A footer at the very end leaves a trailing untitled section in the result, even when it
        // holds no fields or rows.
        return sections;
    }
}
