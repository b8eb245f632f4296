namespace BeasBusiness.Models.ItemStructure;

/// <summary>
/// Repräsentiert einen Knoten im erweiterten CPP-Strukturbaum
/// </summary>
public class ItemStructureNodeDto
{
    /// <summary>
    /// Knotentyp
    /// </summary>
    public ItemStructureNodeType NodeType { get; set; }

    /// <summary>
    /// Eindeutige ID des Knotens
    /// </summary>
    public string Id { get; set; } = string.Empty;

    /// <summary>
    /// Code/Artikelnummer
    /// </summary>
    public string Code { get; set; } = string.Empty;

    /// <summary>
    /// Beschreibung/Bezeichnung
    /// </summary>
    public string? Description { get; set; }

    /// <summary>
    /// Menge (für Bill of Material Einträge)
    /// </summary>
    public decimal? Quantity { get; set; }

    /// <summary>
    /// Maßeinheit
    /// </summary>
    public string? Unit { get; set; }

    /// <summary>
    /// Ressource/Arbeitsplatzgruppe
    /// </summary>
    public string? ResourceCode { get; set; }

    /// <summary>
    /// Rüstzeit in Sekunden
    /// </summary>
    public decimal? SetupTime { get; set; }

    /// <summary>
    /// Bearbeitungszeit in Sekunden
    /// </summary>
    public decimal? ProcessTime { get; set; }

    /// <summary>
    /// Verknüpfte Operation (für Material-Operation-Zuordnung)
    /// </summary>
    public int? LinkedOperation { get; set; }

    /// <summary>
    /// Kindknoten im Baum
    /// </summary>
    public List<ItemStructureNodeDto> Children { get; set; } = [];

    /// <summary>
    /// Baumtiefe (0 = Root)
    /// </summary>
    public int Level { get; set; }
}

/// <summary>
/// Repräsentiert das Ergebnis einer ItemStructure-Abfrage
/// </summary>
public class ItemStructureResultDto
{
    /// <summary>
    /// Artikelcode des Hauptartikels
    /// </summary>
    public string ItemCode { get; set; } = string.Empty;

    /// <summary>
    /// Artikelbezeichnung
    /// </summary>
    public string? ItemName { get; set; }

    /// <summary>
    /// Wurzelknoten des Strukturbaums
    /// </summary>
    public ItemStructureNodeDto RootNode { get; set; } = new();

    /// <summary>
    /// Gesamtanzahl der Knoten im Baum
    /// </summary>
    public int TotalNodes { get; set; }

    /// <summary>
    /// Maximale Tiefe des Baums
    /// </summary>
    public int MaxDepth { get; set; }
}
