namespace BeasBusiness.Others.Configurator;

/// <summary>
/// The column subset of one item master record needed to project a configurator on an article.
/// </summary>
/// <remarks>
/// The dimensions are optional because an article does not always carry them.
/// </remarks>
internal record CaftItemSnapshot
{
    /// <summary>The item's code, the item master primary key.</summary>
    public required string ItemCode { get; init; }

    /// <summary>The item's description.</summary>
    public string? ItemName { get; init; }

    /// <summary>The inventory unit of measure.</summary>
    public string? InventoryUoM { get; init; }

    /// <summary>The production unit of measure.</summary>
    public string? ProductionUoM { get; init; }

    /// <summary>The identifier of the raw material record.</summary>
    public string? RawMaterialCode { get; init; }

    /// <summary>The drawing carrying the item's dimensions.</summary>
    public string? DrawingNumber { get; init; }

    /// <summary>The version of the item.</summary>
    public string? VersionCode { get; init; }

    /// <summary>The length, when the article carries one.</summary>
    public decimal? Length { get; init; }

    /// <summary>The width, when the article carries one.</summary>
    public decimal? Width { get; init; }

    /// <summary>The height, when the article carries one.</summary>
    public decimal? Height { get; init; }
}
