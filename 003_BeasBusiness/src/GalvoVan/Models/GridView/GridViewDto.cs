/*
 * Defines two API shapes for grid views. GridViewDto is the read shape and adds CanEdit and
 * CanManage flags that have no column in GridViewDB. GridViewWriteDto is the write shape and
 * leaves out Id and OwnerCode, so neither can be supplied through it.
 */
namespace BeasBusiness.Models.GridView;

public class GridViewDto
{
    public required string Id { get; set; }
    public required string TableId { get; set; }
    public required string Name { get; set; }
    public required string OwnerCode { get; set; }
    public required string Visibility { get; set; }
    public string StateJson { get; set; } = "";
    public bool CanEdit { get; set; }
    public bool CanManage { get; set; }
    public DateTime? ModifiedTimestamp { get; set; }
}

public class GridViewWriteDto
{
    public string? TableId { get; set; }
    public string? Name { get; set; }
    public string? Visibility { get; set; }
    public string? StateJson { get; set; }
}
