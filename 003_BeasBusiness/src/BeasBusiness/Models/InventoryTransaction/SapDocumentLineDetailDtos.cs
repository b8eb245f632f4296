namespace BeasBusiness.Models.InventoryTransaction;

/// <summary>
/// A batch on a document line. The Service Layer spells the admission date "AddmisionDate".
/// </summary>
public class SapDocumentBatchNumberDto
{
    public string BatchNumber { get; set; } = "";
    public decimal Quantity { get; set; }
    public string? ExpiryDate { get; set; }
    public string? AddmisionDate { get; set; }
    public string? ManufacturingDate { get; set; }
    public string? ManufacturerSerialNumber { get; set; }
    public string? InternalSerialNumber { get; set; }
    public string? U_beas_ver { get; set; }
}

/// <summary>
/// A serial on a document line: a new serial by its number, an existing one by SystemSerialNumber.
/// </summary>
public class SapDocumentSerialNumberDto
{
    public int? SystemSerialNumber { get; set; }
    public string? InternalSerialNumber { get; set; }
    public string? ManufacturerSerialNumber { get; set; }
    public string? BatchID { get; set; }
    public decimal Quantity { get; set; }
    public string? ExpiryDate { get; set; }
    public string? ManufactureDate { get; set; }
    public string? ReceptionDate { get; set; }
    public string? U_beas_ver { get; set; }
}

public class SapDocumentBinAllocationDto
{
    public int BinAbsEntry { get; set; }
    public decimal Quantity { get; set; }
    public int BaseLineNumber { get; set; }
    public int SerialAndBatchNumbersBaseLine { get; set; }
}
