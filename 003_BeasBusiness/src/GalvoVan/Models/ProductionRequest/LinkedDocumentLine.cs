namespace BeasBusiness.Models.ProductionRequest;

/// <summary>Document number and line of a linked document. Internal server-side
/// projection.</summary>
internal sealed record LinkedDocumentLine(int DocNum, int Line);
